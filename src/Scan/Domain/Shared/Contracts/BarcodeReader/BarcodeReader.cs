/*
 * Describes one decoded barcode: its kind, its validity, an angle of 0, 90, 180 or 270, and its
 * centre as fractions of page width and height. It also declares the interface that finds such
 * barcodes.
 */
using Scan.Domain.Shared.Enums;

namespace Scan.Domain.Shared.Contracts.BarcodeReader;

public class BarcodeInfo
{
    public BarcodeType Type { get; set; }
    public BarcodeStatus Status { get; set; }
    public string Text { get; set; }
    public int Angle { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
}

public interface IBarcodeReaderService
{
    Task<List<BarcodeInfo>> FindBarcodeAsync(byte[] image);
}
