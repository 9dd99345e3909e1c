using Shared.Application.Contracts.Models;
using Shared.Application.Contracts.Services;

namespace Shared.Application.Services;

public class SubjectSource : ISubjectSource
{
    public Task<List<Subject>> GetSubjectsAsync() => throw new NotImplementedException();
}
