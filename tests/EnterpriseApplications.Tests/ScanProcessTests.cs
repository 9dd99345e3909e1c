/*
 * Runs the scan processing service against the recognition server project in the stubs folder. The
 * server starts once per test class as a dotnet process on a free local port. Pages are built in
 * memory as 1240 by 1754 grayscale PNGs with a gray block and optional EAN-13 and QR codes, and
 * may be rotated. The tests cover session bookkeeping and errors, module init, which pages are
 * saved and how they are turned, file input, binarization without a template and re-recognition of
 * stored scans.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Domain.Shared.Models;
using Scan.Ef;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using ZXing;
using Blank = Kim.Common.Infrastructure.Enums.BlankBarcodeType;

namespace EnterpriseApplications.Tests;

public sealed class RecognitionServerFixture : IDisposable
{
    private readonly Process _server;

    public RecognitionServerFixture()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped at once so the server can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        var root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            // TrimEnd is needed because GetDirectoryName of a path ending in a slash returns that
            // same folder.
            root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        }

        // Arguments after -- go to the server: its URL and a Warning log level.
        _server = Process.Start("dotnet", ["run", "--project", root + "/stubs/RecognitionServer", "--", "--urls", Url, "--Logging:LogLevel:Default=Warning"]);
        using var http = new HttpClient();
        // Polls init for up to two minutes. A refused connection surfaces as AggregateException
        // from .Result, and the loop then waits half a second.
        SpinWait.SpinUntil(() =>
        {
            try { return http.PostAsync(Url + "api/recognition/init", JsonContent.Create(new { })).Result.IsSuccessStatusCode; }
            catch (AggregateException) { Thread.Sleep(500); return false; }
        }, TimeSpan.FromMinutes(2));
    }

    public string Url { get; }

    /// <summary>
    /// Kill(true) ends the whole process tree, including the app that dotnet run starts as its
    /// child.
    /// </summary>
    public void Dispose() => _server.Kill(true);
}

public class ScanProcessTests(RecognitionServerFixture server) : IClassFixture<RecognitionServerFixture>
{
    private const string BlankOne = "010010100001", Misc = "090010100001", Qr = "02;123456";

    private TestHost Host(string? url = null) => new(new() { ["Api:recognition"] = url ?? server.Url });

    /// <summary>
    /// turn rotates the finished page in degrees; width and background let a test make a narrow
    /// black page.
    /// </summary>
    private static byte[] Page(string? ean, string? qr, int turn = 0, int width = 1240, byte background = 255)
    {
        using var page = new Image<L8>(width, 1754, new L8(background));
        // Draws a gray (200) block covering x 100 to 1100 and y 600 to 1400, which the
        // binarization test samples.
        page.Mutate(c => c.DrawImage(new Image<L8>(1000, 800, new L8(200)), new Point(100, 600), 1f));
        foreach (var (format, text, x) in new[] { (BarcodeFormat.EAN_13, ean, 100), (BarcodeFormat.QR_CODE, qr, 900) }.Where(c => c.Item2 != null))
        {
            var data = new BarcodeWriterPixelData { Format = format, Options = new() { Width = 300, Height = 200 } }.Write(text);
            page.Mutate(c => c.DrawImage(Image.LoadPixelData<Bgra32>(data.Pixels, data.Width, data.Height), new Point(x, 100), 1f));
        }

        page.Mutate(c => c.Rotate(turn));
        using var ms = new MemoryStream();
        page.SaveAsPng(ms);
        return ms.ToArray();
    }

    private static Task<List<ScannedImage>> Scans(TestHost host) => host.NewContext<ScanDbContext>().ScannedImages.ToListAsync();

    [Fact]
    public async Task Session_is_kept_and_close_reports_the_last_bad_format_once()
    {
        using var host = Host();
        var svc = host.Get<IScanProcessService>();
        var id = await svc.CreateScanSessionAsync(new Scanner { Name = "s1", Vendor = "v", Model = "m" }, 5);
        // Feeds three bad inputs in turn: non-image bytes, a PNG cut off at 5000 bytes, and an
        // 800-pixel-wide black page.
        await svc.ProcessImageAsync("a.png", "not an image"u8.ToArray(), 1, id);
        await svc.ProcessImageAsync("cut.png", Page(BlankOne, Qr)[..5000], 1, id);
        await svc.ProcessImageAsync("b.png", Page(null, null, width: 800, background: 0), 1, id);

        var closed = await svc.CloseScanSessionAsync(id);
        // Close reports only the last error, the low resolution of the narrow page.
        Assert.Equal((false, "Разрешение изображения ниже допустимого"), (closed.Success, closed.Error));
        // A second close succeeds, so the error is reported only once.
        Assert.True((await svc.CloseScanSessionAsync(id)).Success);
        var session = await host.NewContext<ScanDbContext>().ScanSessions.SingleAsync();
        Assert.True(session is { ScannerName: "s1", AuditoriumExamId: 5 } && session.End >= session.Start);
        Assert.Empty(await Scans(host));
    }

    [Fact]
    public async Task Init_works_and_an_unreachable_server_gives_the_user_message()
    {
        using var host = Host();
        await host.Get<IScanProcessService>().InitRecognitionModule();
        using var bad = Host("http://127.0.0.1:9/");
        var svc = bad.Get<IScanProcessService>();
        await svc.CloseScanSessionAsync(0); // drops the shared proxy so the next one is made for this host's url
        var e = await Assert.ThrowsAsync<InvalidOperationException>(svc.InitRecognitionModule);
        Assert.StartsWith("Нарушена конфигурация", e.Message);
        await svc.CloseScanSessionAsync(0);
    }

    [Fact]
    public async Task Scan_image_saves_recognized_blanks_rotating_all_but_qr_ones_and_drops_empty_pages()
    {
        using var host = Host();
        var svc = host.Get<IScanProcessService>();
        // A page with no codes is dropped and adds no scan.
        await svc.ProcessImageAsync("e.png", Page(null, null), 1, 1);
        await svc.CloseScanSessionAsync(0);
        // Not awaited, so closes can run while the page is being recognized.
        var scanning = svc.ProcessImageAsync("a.png", Page(BlankOne, Qr, 90), 1, 1);
        while (!scanning.IsCompleted)
        {
            await svc.CloseScanSessionAsync(0); // another session closes while this image is recognized
            await Task.Delay(1);
        }

        await svc.ProcessImageAsync("q.png", Page(null, Qr, 90), 1, 1);

        var scans = (await Scans(host)).OrderBy(s => s.BlankType).ToList();
        Assert.Equal([Blank.BlankOne, Blank.Qr], scans.Select(s => s.BlankType));
        Assert.All(scans, s => Assert.Equal((Qr, 1, "image/png"), (s.QrCode, s.PageNo, s.ContentType)));
        // The template name fits the server's ExamType-A1-subject-page pattern for BlankOne.
        Assert.Contains("\"TemplateName\":\"Ege-A1-02-1\",\"Success\":true", scans[0].RecognitionJson);
        var (upright, turned) = (Image.Identify(scans[0].OriginalData), Image.Identify(scans[1].OriginalData));
        // The BlankOne page, scanned turned by 90 degrees, is stored upright; the Qr page stays
        // landscape.
        Assert.True(upright.Height > upright.Width && turned.Width > turned.Height);
    }

    [Fact]
    public async Task Scan_file_is_consumed_and_saved()
    {
        using var host = Host();
        var file = host.PathOf("scan.png");
        await File.WriteAllBytesAsync(file, Page(BlankOne, Qr));
        // File input: the file is deleted after processing, and the scan keeps session id 3.
        await host.Get<IScanProcessService>().ProcessImageAsync(new ProcessImageInput { FileName = file, ExamModuleId = 1, ScanSessionId = 3 }, default);

        Assert.False(File.Exists(file));
        Assert.Equal(3, (await Scans(host)).Single().ScanSessionId);
    }

    [Fact]
    public async Task Without_template_only_the_binarized_image_is_kept()
    {
        using var host = Host();
        await host.Get<IScanProcessService>().ProcessImageAsync("m.png", Page(Misc, Qr), 1, 1);

        var scan = (await Scans(host)).Single();
        Assert.Equal((Blank.Misc, null, null), (scan.BlankType, scan.RecognitionJson, scan.RecognitionCompletedTime));
        // Pixel x 500, y 1000 lies inside the block. The original keeps gray 200, while the
        // binarized copy turns white, because 200/255 is above the 0.5 threshold.
        Assert.Equal(200, Image.Load<L8>(scan.OriginalData)[500, 1000].PackedValue);
        Assert.Equal(255, Image.Load<L8>(scan.Data)[500, 1000].PackedValue);
    }

    [Fact]
    public async Task Rescan_updates_the_json_and_clears_it_without_template()
    {
        using var host = Host();
        // Data is empty, and OriginalData holds an upright BlankOne page with the usual QR.
        ScannedImage Stored(Blank type, string? json) => new()
            { ScanId = Guid.NewGuid(), ContentType = "", Data = [], OriginalData = Page(BlankOne, Qr), BlankType = type, QrCode = Qr, Ean13 = "", PageNo = 1, RecognitionJson = json };
        var (found, missing) = (Stored(Blank.BlankOne, null), Stored(Blank.Misc, "{}"));
        await host.SeedAsync<ScanDbContext>(found, missing);
        var svc = host.Get<IScanProcessService>();
        // Rescanning by id gives the BlankOne scan JSON with its template and clears the stale
        // JSON of the Misc scan, which has no template.
        await svc.ProcessImageAsync(found.ScanId);
        await svc.ProcessImageAsync(missing.ScanId);

        var scans = await Scans(host);
        Assert.Contains("Ege-A1-02-1", scans.Single(s => s.ScanId == found.ScanId).RecognitionJson);
        Assert.Null(scans.Single(s => s.ScanId == missing.ScanId).RecognitionJson);
    }
}
