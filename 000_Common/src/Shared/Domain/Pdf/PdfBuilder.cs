using Shared.Domain.Contracts.Pdf;

namespace Shared.Domain.Pdf;

public class PdfBuilder : IPdfBuilder
{
    public IPdfBuilder Load(byte[] report) => throw new NotImplementedException();

    public IPdfBuilder AddQr(string data, int size, int left, int top) => throw new NotImplementedException();

    public byte[] ToByteArray() => throw new NotImplementedException();
}
