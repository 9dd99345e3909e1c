/*
 * Holds what BlankTypeService reads from a page's barcodes. Qr and Ean13 hold the raw texts, empty
 * when absent; Type, SubType and the page fields come from the EAN-13 when one is valid.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Contracts.BarcodeReader;

namespace Scan.Domain.Shared.Contracts.BlankTypeDetector;

public class BlankInfo
{
    public BlankBarcodeType Type { get; set; }
    public BlankSubType SubType { get; set; }
    public string Qr { get; set; }
    public string Ean13 { get; set; }
    public int PageNo { get; set; }
    public int PageCount { get; set; }
}

public interface IBlankTypeService
{
    BlankInfo Parse(List<BarcodeInfo> barcodes);
}
