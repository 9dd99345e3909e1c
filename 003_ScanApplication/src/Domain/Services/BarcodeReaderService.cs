using Scan.Domain.Shared.Contracts.BarcodeReader;

namespace Scan.Domain.Services;

public class BarcodeReaderService : IBarcodeReaderService
{
    public Task<List<BarcodeInfo>> FindBarcodeAsync(byte[] image) => throw new NotImplementedException();
}
