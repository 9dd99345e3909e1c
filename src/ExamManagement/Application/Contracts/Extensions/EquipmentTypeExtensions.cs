using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;

namespace ExamManagement.Application.Contracts.Extensions;

public static class EquipmentTypeExtensions
{
    public static void ThrowIfNull(this EquipmentType equipmentType, List<Equipment> equipments)
    {
        if (!equipments.Any(e => e.Type == equipmentType))
        {
            throw new InvalidOperationException($"Оборудование не настроено: {equipmentType}");
        }
    }
}
