/*
 * Finds EAN-13 and QR codes on a page image with ZXing, after ImageSharp converts the page to
 * 8-bit grayscale. The page is decoded twice, first as it is and then turned 90 degrees. Each
 * distinct text is reported once, with its validity, a quarter-turn angle and a centre given as
 * fractions of page size. BlankTypeService and ImageService take the resulting list.
 */
using System.Text.RegularExpressions;
using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Contracts.BarcodeReader;
using Scan.Domain.Shared.Enums;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using ZXing;
using ZXing.Common;

namespace Scan.Domain.Services;

public class BarcodeReaderService : IBarcodeReaderService
{
    public Task<List<BarcodeInfo>> FindBarcodeAsync(byte[] image)
    {
        // Data that is not an image makes Load throw, and nothing here catches it.
        using var page = Image.Load<L8>(image);
        var found = new List<BarcodeInfo>();
        var reader = new BarcodeReaderGeneric { Options = new DecodingOptions { TryHarder = true, PossibleFormats = [BarcodeFormat.EAN_13, BarcodeFormat.QR_CODE] } };
        foreach (var turn in new[] { 0, 90 })
        {
            using var copy = page.Clone(x => x.Rotate(turn));
            // L8 holds one byte per pixel, so Width*Height bytes hold the whole copy in the Gray8
            // layout the luminance source expects.
            var pixels = new byte[copy.Width * copy.Height];
            copy.CopyPixelDataTo(pixels);
            var results = reader.DecodeMultiple(new RGBLuminanceSource(pixels, copy.Width, copy.Height, RGBLuminanceSource.BitmapFormat.Gray8)) ?? [];
            // Texts already found, including those from the first pass, are skipped, so a code
            // readable in both orientations is kept from the unrotated pass.
            foreach (var result in results.Where(r => found.All(b => b.Text != r.Text)))
            {
                // Points from the turned copy are mapped back to page coordinates. After a
                // 90-degree turn, copy.Width equals the page height.
                var points = result.ResultPoints.Select(p => turn == 0 ? new PointF(p.X, p.Y) : new PointF(p.Y, copy.Width - 1 - p.X)).ToArray();
                var qr = result.BarcodeFormat == BarcodeFormat.QR_CODE;
                // For QR the vector runs from ZXing's top-left to its top-right finder point. For
                // EAN-13 it runs between the two ends of the decoded row.
                var (from, to) = qr ? (points[1], points[2]) : (points[0], points[1]);
                // Atan2 gives radians, and multiplying by 2/π gives quarter turns, which are
                // rounded and scaled to degrees. A vector pointing down (0,1) gives π/2 → 1 → 90,
                // and pointing left gives π → 2 → 180. Pointing up gives -π/2 → -1 → -90, which
                // the +360 % 360 below turns into 270.
                var angle = (int)Math.Round(Math.Atan2(to.Y - from.Y, to.X - from.X) * 2 / Math.PI) * 90;
                found.Add(new BarcodeInfo
                {
                    Type = qr ? BarcodeType.QrBririro : BarcodeType.BarcodeBririro,
                    Status = IsValid(result.Text, qr) ? BarcodeStatus.Ok : BarcodeStatus.Invalid,
                    Text = result.Text,
                    Angle = (angle + 360) % 360,
                    X = points.Average(p => p.X) / page.Width,
                    Y = points.Average(p => p.Y) / page.Height
                });
            }
        }

        return Task.FromResult(found);
    }

    /// <summary>
    /// A QR is valid when it starts with digits followed by ';'. For EAN-13 the first two digits
    /// are a bit index: "05…" gives 1 &lt;&lt; 5 = 32, and it is valid only if BlankBarcodeType
    /// defines that value. Indexes of 31 and above fail before any shift.
    /// </summary>
    private static bool IsValid(string text, bool qr) =>
        qr ? Regex.IsMatch(text, @"^\d+;") : int.Parse(text[..2]) is var t and < 31 && Enum.IsDefined((BlankBarcodeType)(1 << t));
}
