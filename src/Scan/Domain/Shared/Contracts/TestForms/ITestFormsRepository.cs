/*
 * A contract to check for and copy stored test forms.
 */
namespace Scan.Domain.Shared.Contracts.TestForms;

public interface ITestFormsRepository
{
    bool HasTestForms(ExamManagement.Domain.Shared.Enums.ModuleType moduleType);
    Task CopyToAsync(string path);
}
