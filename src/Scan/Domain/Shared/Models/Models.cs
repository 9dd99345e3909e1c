/*
 * Models for incoming image files and stored scans. ScannedImage is an EF entity whose key,
 * ScanId, is configured in ScanDbContext.
 */
using Kim.Common.Infrastructure.Enums;

namespace Scan.Domain.Shared.Models;

public class ProcessImageArgument
{
    public int ExamModuleId { get; set; }
    public int ScanSessionId { get; set; }
    public string FileName { get; set; }
    public byte[] FileData { get; set; }
    public DateTime LastWriteTime { get; set; }
}

public class ScannedImage
{
    public Guid ScanId { get; set; }
    public int ScanSessionId { get; set; }
    /// <summary>
    /// The text after the last '/' becomes the file extension in export packages.
    /// </summary>
    public string ContentType { get; set; }
    /// <summary>
    /// Data is what export packages contain. OriginalData is what GetScanWithFileAsync returns and
    /// what GetDomainScansAsync can empty.
    /// </summary>
    public byte[] Data { get; set; }
    public byte[] OriginalData { get; set; }
    public BlankBarcodeType BlankType { get; set; }
    public BlankSubType BlankSubType { get; set; }
    public string QrCode { get; set; }
    public string Ean13 { get; set; }
    public int PageNo { get; set; }
    public int PageCount { get; set; }
    public int Rotation { get; set; }
    public string? RecognitionJson { get; set; }
    public DateTime ScanTime { get; set; }
    /// <summary>
    /// UpdateScanAsync sets this with RecognitionJson, and to null whenever that JSON is null.
    /// </summary>
    public DateTime? RecognitionCompletedTime { get; set; }
}
