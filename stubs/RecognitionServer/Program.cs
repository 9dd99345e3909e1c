// Stand-in for the recognition server (an outside server): answers RecognitionApi.RecognitionService on the URL given with --urls.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

var templates = new Dictionary<string, string>
{
    ["Registration"] = "R", ["BlankOne"] = "A1", ["A2Sh1"] = "A2L1", ["A2Sh2"] = "A2L2",
    ["A2Attach"] = "A2D", ["B2CommonScan"] = "B2", ["Qr"] = "Q", ["QrCentered"] = "QC"
};

var app = WebApplication.CreateBuilder(args).Build();
var api = app.MapGroup("/api/recognition");

api.MapPost("/init", () => new { });
api.MapPost("/template", (Args a) => new
{
    Name = a.SubjectCode > 0 && templates.TryGetValue(a.BlankType, out var t) ? $"{a.ExamType}-{t}-{a.SubjectCode:00}-{a.PageNumber}" : ""
});
api.MapPost("/recognize", (Input i) => Recognize(i));
api.MapPost("/rerecognize", (Input i) => Recognize(i));
api.MapPost("/binarize", (Input i) => Binarize(i.File));

app.Run();

static object Recognize(Input i)
{
    var image = string.IsNullOrEmpty(i.TemplateName) ? null : Binarize(i.File);
    return new { Success = image != null, ProcessedImage = image };
}

static byte[]? Binarize(byte[] file)
{
    try
    {
        using var image = Image.Load(file, out var format);
        image.Mutate(x => x.BinaryThreshold(0.5f));
        using var ms = new MemoryStream();
        image.Save(ms, format);
        return ms.ToArray();
    }
    catch (UnknownImageFormatException)
    {
        return null;
    }
}

record Args(string ExamType, int SubjectCode, string BlankType, int BlankSubType, int PageNumber);

record Input(Guid ScanId, byte[] File, string TemplateName);
