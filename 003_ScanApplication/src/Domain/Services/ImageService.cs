using Kim.Common.Infrastructure.Enums;
using Scan.Domain.Shared.Contracts.BarcodeReader;
using Scan.Domain.Shared.Contracts.ProcessImage;

namespace Scan.Domain.Services;

public class ImageService : IImageService
{
    public string GetContentType(string fileName) => throw new NotImplementedException();

    public Task<bool> IsEmpty(byte[] image) => throw new NotImplementedException();

    public Task<BadFormatType> CheckImageFormatAsync(byte[] image) => throw new NotImplementedException();

    public Task<byte[]> AutoRotateImageAsync(byte[] image, string contentType, List<BarcodeInfo> barcodes, BlankBarcodeType blankType, BlankSubType blankSubType) => throw new NotImplementedException();
}
