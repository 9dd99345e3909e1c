using Scan.Domain.Shared.Contracts.TestPage;

namespace Scan.Domain.Services;

public class TestPageSource : ITestPageSource
{
    public Task<byte[]> GetTestPage() => throw new NotImplementedException();
}
