/*
 * A contract for checks and rotation of scanned images. The rotation takes the barcodes found on
 * that same image to choose the turn.
 */
using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Contracts.BarcodeReader;

namespace Scan.Domain.Shared.Contracts.ProcessImage;

public interface IImageService
{
    string GetContentType(string fileName);
    Task<bool> IsEmpty(byte[] image);
    Task<BadFormatType> CheckImageFormatAsync(byte[] image);
    Task<byte[]> AutoRotateImageAsync(byte[] image, string contentType, List<BarcodeInfo> barcodes, BlankBarcodeType blankType, BlankSubType blankSubType);
}
