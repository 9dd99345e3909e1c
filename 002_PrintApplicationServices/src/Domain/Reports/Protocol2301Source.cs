using Print.Domain.Shared.Reports;

namespace Print.Domain.Reports;

public class Protocol2301Source : IProtocol2301Source
{
    public string Template => throw new NotImplementedException();
}
