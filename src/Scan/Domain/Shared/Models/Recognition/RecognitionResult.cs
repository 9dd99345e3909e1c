/*
 * Holds the result of recognising a page. JsonIgnore keeps ProcessedImage out of JSON reading and
 * writing.
 */
using System.Text.Json.Serialization;

namespace Scan.Domain.Shared.Models.Recognition;

public class RecognitionResult
{
    public string? TemplateName { get; set; }
    public bool Success { get; set; }
    [JsonIgnore]
    public byte[]? ProcessedImage { get; set; }
}
