using Scan.Domain.Shared.Contracts.TestForms;

namespace Scan.Domain.Services;

public class TestFormsRepository : ITestFormsRepository
{
    public bool HasTestForms(ExamManagement.Domain.Shared.Enums.ModuleType moduleType) => throw new NotImplementedException();

    public Task CopyToAsync(string path) => throw new NotImplementedException();
}
