/*
 * Checks and adjusts scanned page images with ImageSharp. It maps file names to MIME types,
 * detects nearly blank pages, classifies unreadable or small images, and turns a page upright from
 * a barcode's angle. The work is synchronous and returned as completed tasks.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Contracts.BarcodeReader;
using Scan.Domain.Shared.Contracts.ProcessImage;
using Scan.Domain.Shared.Enums;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace Scan.Domain.Services;

public class ImageService : IImageService
{
    /// <summary>
    /// The extension is looked up without its dot among ImageSharp's registered formats. An unknown
    /// or missing extension gives application/octet-stream.
    /// </summary>
    public string GetContentType(string fileName) =>
        Configuration.Default.ImageFormatsManager.FindFormatByFileExtension(Path.GetExtension(fileName).TrimStart('.'))?.DefaultMimeType ?? "application/octet-stream";

    public Task<bool> IsEmpty(byte[] image)
    {
        try
        {
            using var page = Image.Load<L8>(image);
            long dark = 0;
            page.ProcessPixelRows(rows =>
            {
                for (var y = 0; y < rows.Height; y++)
                {
                    foreach (var pixel in rows.GetRowSpan(y))
                    {
                        // In grayscale, a pixel counts as dark below 128 of 255.
                        if (pixel.PackedValue < 128)
                        {
                            dark++;
                        }
                    }
                }
            });
            // A page is blank with fewer than one dark pixel per thousand. At 2000×3000 the limit
            // is 6,000,000/1000 = 6000, so 5999 dark pixels is empty and 6000 is not. The long
            // cast keeps the product from overflowing int.
            return Task.FromResult(dark < (long)page.Width * page.Height / 1000);
        }
        catch (ImageFormatException)
        {
            // Data that cannot be decoded counts as not empty.
            return Task.FromResult(false);
        }
    }

    public Task<BadFormatType> CheckImageFormatAsync(byte[] image)
    {
        try
        {
            using var page = Image.Load(image);
            // The shorter side decides: 1200×900 gives LowResolution, while 1000×1400 passes.
            return Task.FromResult(Math.Min(page.Width, page.Height) < 1000 ? BadFormatType.LowResolution : BadFormatType.None);
        }
        catch (ImageFormatException)
        {
            return Task.FromResult(BadFormatType.UnknownFormat);
        }
    }

    public Task<byte[]> AutoRotateImageAsync(byte[] image, string contentType, List<BarcodeInfo> barcodes, BlankBarcodeType blankType, BlankSubType blankSubType)
    {
        // A valid EAN-13 is preferred; otherwise the first valid code of any kind supplies the
        // angle.
        var code = barcodes.FirstOrDefault(b => b is { Type: BarcodeType.BarcodeBririro, Status: BarcodeStatus.Ok })
                   ?? barcodes.FirstOrDefault(b => b.Status == BarcodeStatus.Ok);
        // With no usable code, or an upright one, the input array itself is returned without
        // re-encoding.
        if (code == null || code.Angle == 0)
        {
            return Task.FromResult(image);
        }

        using var page = Image.Load(image, out var format);
        // Rotating by 360 minus the detected angle undoes it; a code read at 90 turns the page
        // 270.
        page.Mutate(x => x.Rotate(360 - code.Angle));
        using var ms = new MemoryStream();
        // The image is saved in the format named by contentType when ImageSharp knows it, and
        // otherwise in the format detected on load.
        page.Save(ms, Configuration.Default.ImageFormatsManager.FindFormatByMimeType(contentType) ?? format);
        return Task.FromResult(ms.ToArray());
    }
}
