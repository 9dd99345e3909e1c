namespace Scan.Application.Contracts.Proxies;

public static class RecognitionApi
{
    public class RecognitionArgs
    {
        public string ExamType { get; set; }
        public int SubjectCode { get; set; }
        public string BlankType { get; set; }
        public int BlankSubType { get; set; }
        public int PageNumber { get; set; }
    }

    public class RecognitionInput
    {
        public Guid ScanId { get; set; }
        public byte[] File { get; set; }
        public string TemplateName { get; set; }
    }

    public class RecognitionResponse
    {
        public bool Success { get; set; }
        public byte[]? ProcessedImage { get; set; }
    }

    public class TemplateInfo
    {
        public string? Name { get; set; }
    }

    public class RecognitionService : IDisposable
    {
        public RecognitionService(string baseUrl, HttpClient httpClient) => throw new NotImplementedException();

        public Task InitAsync() => throw new NotImplementedException();

        public Task<TemplateInfo> GetTemplateNameAsync(RecognitionArgs args) => throw new NotImplementedException();

        public Task<RecognitionResponse> RecognizeAsync(RecognitionInput input) => throw new NotImplementedException();

        public Task<RecognitionResponse> ReRecognizeAsync(RecognitionInput input) => throw new NotImplementedException();

        public Task<byte[]> BinarizeAsync(RecognitionInput input) => throw new NotImplementedException();

        public void Dispose() => throw new NotImplementedException();
    }
}
