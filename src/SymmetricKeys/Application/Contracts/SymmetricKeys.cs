/*
 * Contracts for loaded symmetric keys: a record per exam module with its participant count and
 * load date, and a service that returns it by module id.
 */
namespace SymmetricKeys.Application.Contracts.Models
{
    public class SymmetricKey
    {
        public int Id { get; set; }
        public int ExamModuleId { get; set; }
        public int ParticipantCount { get; set; }
        public DateTime LoadDate { get; set; }
    }
}

namespace SymmetricKeys.Application.Contracts.Services
{
    using SymmetricKeys.Application.Contracts.Models;

    public interface ISymmetricKeyService
    {
        Task<SymmetricKey> GetSymmetricKeyAsync(int examModuleId);
    }
}
