/*
 * An EF entity for one test scan: image bytes, content type and whether a barcode and a QR were
 * detected.
 */
namespace Scan.Ef.EfEntities;

public class TestScan
{
    public int Id { get; set; }
    public DateTime ScanDate { get; set; }
    public bool Success { get; set; }
    public bool BarcodeDetected { get; set; }
    public bool QrDetected { get; set; }
    public string ScannerName { get; set; }
    public string ScannerDisplayName { get; set; }
    public byte[] Data { get; set; }
    public string ContentType { get; set; }
}
