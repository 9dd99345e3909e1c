using Scan.Domain.Shared.Contracts.BarcodeReader;
using Scan.Domain.Shared.Contracts.BlankTypeDetector;

namespace Scan.Domain.Services;

public class BlankTypeService : IBlankTypeService
{
    public BlankInfo Parse(List<BarcodeInfo> barcodes) => throw new NotImplementedException();
}
