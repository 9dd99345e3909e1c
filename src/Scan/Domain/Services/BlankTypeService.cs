/*
 * Derives blank type, subtype and page numbering from the barcodes found on a page. The first
 * valid EAN-13 is preferred, and the first valid QR is the fallback; invalid codes are ignored.
 * With neither kind valid, Type, SubType and the page fields keep their defaults.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Contracts.BarcodeReader;
using Scan.Domain.Shared.Contracts.BlankTypeDetector;
using Scan.Domain.Shared.Enums;

namespace Scan.Domain.Services;

public class BlankTypeService : IBlankTypeService
{
    public BlankInfo Parse(List<BarcodeInfo> barcodes)
    {
        var ean = barcodes.FirstOrDefault(b => b is { Type: BarcodeType.BarcodeBririro, Status: BarcodeStatus.Ok });
        var qr = barcodes.FirstOrDefault(b => b is { Type: BarcodeType.QrBririro, Status: BarcodeStatus.Ok });
        var info = new BlankInfo { Qr = qr?.Text ?? "", Ean13 = ean?.Text ?? "" };
        if (ean != null)
        {
            var digits = ean.Text;
            // Digits 0–1 give the type's bit index, digit 2 the subtype, 3–4 the page number and
            // 5–6 the page count. Example: "0310203…" gives Type 1 << 3 = 8, SubType 1, page 2 of
            // 3.
            info.Type = (BlankBarcodeType)(1 << int.Parse(digits[..2]));
            info.SubType = (BlankSubType)(digits[2] - '0');
            info.PageNo = int.Parse(digits[3..5]);
            info.PageCount = int.Parse(digits[5..7]);
        }
        else if (qr != null)
        {
            // A QR-only page counts as centred when both coordinates lie within 0.2 of the middle.
            // X 0.6 and Y 0.45 give QrCentered, while X 0.75 gives Qr. Either way the page is
            // taken as page 1 of 1.
            info.Type = Math.Abs(qr.X - 0.5) < 0.2 && Math.Abs(qr.Y - 0.5) < 0.2 ? BlankBarcodeType.QrCentered : BlankBarcodeType.Qr;
            info.PageNo = info.PageCount = 1;
        }

        return info;
    }
}
