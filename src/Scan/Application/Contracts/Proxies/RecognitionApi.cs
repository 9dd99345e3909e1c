/*
 * Client for a recognition HTTP service. Each call posts its argument as JSON to api/recognition/
 * plus the action name, relative to the base URL, and reads the JSON reply as the result type; a
 * non-success status throws HttpRequestException. The actions are init, template lookup,
 * recognition, re-recognition and binarization of a scanned image.
 */
using System.Net.Http.Json;

namespace Scan.Application.Contracts.Proxies;

public static class RecognitionApi
{
    /// <summary>
    /// Blank description sent to the template action to get a template name.
    /// </summary>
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
        private readonly Uri _baseAddress;
        private readonly HttpClient _httpClient;

        public RecognitionService(string baseUrl, HttpClient httpClient)
        {
            _httpClient = httpClient;
            // Relative resolution drops the last path segment of a base without a trailing slash,
            // so a base ending in /svc loses svc in every request address while /svc/ keeps it.
            _baseAddress = new Uri(baseUrl);
        }

        /// <summary>
        /// Posts an empty JSON object as the body.
        /// </summary>
        public Task InitAsync() => PostAsync<object>("init", new { });

        public Task<TemplateInfo> GetTemplateNameAsync(RecognitionArgs args) => PostAsync<TemplateInfo>("template", args);

        public Task<RecognitionResponse> RecognizeAsync(RecognitionInput input) => PostAsync<RecognitionResponse>("recognize", input);

        public Task<RecognitionResponse> ReRecognizeAsync(RecognitionInput input) => PostAsync<RecognitionResponse>("rerecognize", input);

        /// <summary>
        /// The reply is read as a JSON byte array, which System.Text.Json expects as a base64
        /// string.
        /// </summary>
        public Task<byte[]> BinarizeAsync(RecognitionInput input) => PostAsync<byte[]>("binarize", input);

        // The HttpClient is handed in and shared by every proxy, so it stays open for their requests.
        public void Dispose() { }

        private async Task<T> PostAsync<T>(string action, object body)
        {
            // The response is disposed at method end, after its content has been read.
            using var response = await _httpClient.PostAsJsonAsync(new Uri(_baseAddress, "api/recognition/" + action), body);
            response.EnsureSuccessStatusCode();
            // A literal JSON null reply passes through the ! operator as null.
            return (await response.Content.ReadFromJsonAsync<T>())!;
        }
    }
}
