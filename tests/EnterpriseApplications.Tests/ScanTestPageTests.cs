/*
 * Exercises the scan-side services through TestHost over a fresh temporary root for each test. The
 * constructor points HOME at that root so folders derived from the user's Documents land inside
 * it, and Dispose puts the old value back before the host deletes the root. Exam, SeedModules and
 * SeedScans build and save entities. SeedScans always appends one ScanSession that points at
 * auditorium exam 1 after the given rows. The scanner test needs the external pdftoppm tool to
 * turn the generated test page into a PNG.
 */
using System.Diagnostics;
using System.IO.Compression;
using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Ef;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Domain.Shared.Entities;
using Scan.Domain.Shared.Enums;
using static Scan.Domain.Shared.Enums.ScanStats;
using Scan.Domain.Shared.Models;
using Scan.Ef;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Blank = Kim.Common.Infrastructure.Enums.BlankBarcodeType;

namespace EnterpriseApplications.Tests;

/// <summary>
/// Disabling parallelization keeps this collection's tests from running alongside other tests while
/// HOME, which is shared by the whole process, is replaced.
/// </summary>
[CollectionDefinition("HOME", DisableParallelization = true)]
public class HomeCollection;

[Collection("HOME")]
public class ScanTestPageTests : IDisposable
{
    private readonly TestHost _host = new();
    /// <summary>
    /// A field initializer runs before the constructor body, so this captures HOME before it is
    /// overwritten, including null when it was unset.
    /// </summary>
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");

    public ScanTestPageTests()
    {
        // MyDocuments is $HOME/Documents ("" while missing); HOME is process-wide, hence the collection.
        Environment.SetEnvironmentVariable("HOME", _host.Root);
        // GetTestPagePathAsync is expected to return a folder inside this Documents directory, as
        // the first test asserts.
        Directory.CreateDirectory(_host.PathOf("Documents"));
    }

    public void Dispose()
    {
        // This runs before the host deletes its root, so HOME never points at a removed folder.
        // Passing null removes the variable again if it was absent at the start.
        Environment.SetEnvironmentVariable("HOME", _home);
        _host.Dispose();
    }

    /// <summary>
    /// Every exam belongs to module 1. Allowed blank types default to Registration only, and each
    /// (stat, count) pair becomes one stat item with that actual count.
    /// </summary>
    private static ScanAuditoriumExam Exam(int code, Blank allowed = Blank.Registration, params (ScanStats, int)[] stats) => new()
    {
        Auditorium = new() { Code = code, ExamModuleId = 1 }, AllowedBlankTypes = allowed,
        StatItems = [.. stats.Select(x => new ScanStatItem { StatType = x.Item1, ActualCount = x.Item2 })]
    };

    /// <summary>
    /// Every module gets subject code 2. The tests below address the modules as ids 1, 2, 3 in
    /// argument order.
    /// </summary>
    private Task SeedModules(params ModuleType[] types) =>
        _host.SeedAsync<ExamManagementDbContext>([.. types.Select(t => new ExamModule { ModuleType = t, SubjectCode = 2 })]);

    /// <summary>
    /// The session is added after the given rows and references auditorium exam 1. Its scanner name
    /// is the one GetTestScanningInfo-related assertions expect back.
    /// </summary>
    private Task SeedScans(params object[] rows) => _host.SeedAsync<ScanDbContext>(
        [.. rows, new ScanSession { AuditoriumExamId = 1, ScannerName = "DR", ScannerVendor = "C", ScannerModel = "M" }]);

    [Fact]
    public async Task ScannerAndPrintedTestPageScan()
    {
        var svc = _host.Get<ITestPageScanService>();
        await svc.SaveScannerAsync(new() { Name = "DR", Vendor = "C", Model = "M1" });
        Assert.Equal("M1", (await svc.GetScannerAsync()).Model);
        var folder = (await svc.GetTestPagePathAsync()).Path;
        Assert.Equal(_host.PathOf("Documents", "Тестовая печать"), folder);
        // Renders the PDF the service placed in that folder at 150 dpi. With -singlefile, pdftoppm
        // writes page.png with no page-number suffix, which is the file the next call reads.
        Process.Start("pdftoppm", ["-r", "150", "-png", "-singlefile", Path.Combine(folder, "Тестовая_страница.pdf"), _host.PathOf("page")])!.WaitForExit();

        // The lowercase "dr" is the key that the later result and image lookups use.
        var scan = await svc.ProcessImageAsync(new() { FileName = _host.PathOf("page.png"), ScannerName = "dr", ScannerDisplayName = "DR" });
        Assert.True(scan.BarcodeDetected && scan.QrDetected);
        // Processing stores the image but not a result. The result stays null until
        // SaveTestPageScanAsync is called with Success set.
        Assert.Null(await svc.GetTestScanResultAsync("dr"));
        Assert.Equal("image/png", (await svc.GetImageAsync("dr")).ContentType);
        scan.Success = true;
        await svc.SaveTestPageScanAsync(scan);
        Assert.True((await svc.GetTestScanResultAsync("dr")).Success);

        // A 1240x1754 grayscale page filled with 255 is expected to be rejected with an exception,
        // not returned as a result with no codes.
        await new Image<L8>(1240, 1754, new L8(255)).SaveAsPngAsync(_host.PathOf("empty.png"));
        Assert.Equal("Отсканировано пустое изображение.",
            (await Assert.ThrowsAsync<InvalidOperationException>(() => svc.ProcessImageAsync(new() { FileName = _host.PathOf("empty.png") }))).Message);
    }

    [Fact]
    public async Task TestScanningIsCreatedOnceAndResetFor10000()
    {
        // The exam with code 10000 is treated as id 1 and the one with 105 as id 2.
        await SeedScans(Exam(10000), Exam(105));
        var svc = _host.Get<ITestScanService>();
        Assert.Null(await svc.GetTestScanningInfoAsync(1));
        Assert.True(await svc.SetTestScanState(1, true) is { ScannerName: "DR", Completed: true });
        // The repeated call for exam 1 must not add a row, so exams 1 and 2 together leave exactly
        // two rows.
        await svc.SetTestScanState(1, true);
        await svc.SetTestScanState(2, true);
        Assert.Equal(2, _host.NewContext<ScanDbContext>().TestScannings.Count());

        // The reset only clears exam 1's completion; exam 2's row stays completed.
        await svc.ResetTestScan(1);
        Assert.False((await svc.GetTestScanningInfoAsync(1)).Completed);
        Assert.True(_host.NewContext<ScanDbContext>().TestScannings.Find(2).Completed);
    }

    [Fact]
    public async Task TestFormsExistForScanModeAndAreCopied()
    {
        // Module 1 is scan mode and module 2 is print, so only id 1 is expected to report test
        // forms.
        await SeedModules(ModuleType.ScanMode, ModuleType.Print);
        var svc = _host.Get<ITestScanService>();
        Assert.Equal((true, false), (await svc.HasTestFormsAsync(1), await svc.HasTestFormsAsync(2)));
        Assert.NotEmpty(Directory.GetFiles((await svc.CopyTestFormsAsync()).Path, "*.pdf"));
    }

    [Fact]
    public async Task ScanAuditoriumListRules()
    {
        var regular = Exam(105, Blank.Registration | Blank.A2Attach, (NotFullWorkCount, 1), (OverCount, 2), (BorderCount, 40),
            (AlienInvalidBlanksCount, 2), (A3CombinedCount, 3), (ScansCount, 9));
        // The second exam's allowed types come from a raw integer cast to the flags type. The log
        // row references the first exam object, so it is attached to auditorium 105.
        await SeedScans(regular, Exam(7777, (Blank)31, (NotFullWorkCount, 40), (BorderCount, 1), (A2BlankMissingCount, 2)),
            new ScanAuditoriumExamLog { ScanAuditoriumExam = regular });
        var svc = _host.Get<IScanAuditoriumService>();
        var list = await svc.GetListAsync(1);
        // Each tuple is code, staff flag, warning count and whether scans exist. Only 7777 is
        // expected to count as staff.
        Assert.Equal([(105, false, 3, true), (7777, true, 3, false)], list.Select(a => (a.Code, a.IsStaff, a.Warnings, a.HasScans)));
        Assert.Equal(["БР", "ДБО2", "В", "Ф"], list[0].BlankStats.Select(s => s.Name));
        Assert.Equal(5, list[0].BlankStats.Single(s => s.Name == "Ф").Count);

        var auditorium = await svc.GetAsync(1);
        // With Registration and A2Attach allowed, RegRequired and DopRequired are expected true
        // and A1Required false.
        Assert.True(auditorium is { Code: 105, RegRequired: true, DopRequired: true, A1Required: false });
        auditorium.Printed = 21;
        // Round trip: the changed Printed value must survive save and reload.
        await svc.SaveAsync(1, auditorium);
        Assert.Equal(21, (await svc.GetAsync(1)).Printed);
        Assert.Equal(105, Assert.Single(await svc.GetLogAsync(1)).Code);
    }

    [Fact]
    public async Task TestPackageNameAndFailure()
    {
        // Modules 1 and 2 are scan mode and module 3 is print. Only module 1 gets auditorium 105
        // in the exam-management database.
        await SeedModules(ModuleType.ScanMode, ModuleType.ScanMode, ModuleType.Print);
        await _host.SeedAsync<ExamManagementDbContext>(new ExamManagement.Application.Contracts.Models.Auditorium { ExamModuleId = 1, Code = 105 });
        var scanId = Guid.NewGuid();
        // The image belongs to session 1, so it is expected inside every package built for
        // auditorium exam 1.
        await SeedScans(Exam(105), new ScannedImage { ScanId = scanId, ScanSessionId = 1, ContentType = "image/png", Data = [1], OriginalData = [1], QrCode = "", Ean13 = "" });
        var svc = _host.Get<ITestScanService>();
        // Worked cases: module 1 has auditorium 105, giving "0105". Module 2 has no auditorium,
        // giving "0000". Print module 3 gets the staff name. The "_02_" part matches the subject
        // code 2 set in SeedModules.
        foreach (var (module, name) in new[] { (1, "0105"), (2, "0000"), (3, "Штаб") })
        {
            var dir = _host.PathOf($"out{module}");
            await svc.SaveScansAsync(module, 1, dir);
            var file = Assert.Single(Directory.GetFiles(dir));
            Assert.EndsWith($"_02_{name}.zip", file);
            using var zip = ZipFile.OpenRead(file);
            // Entries must appear in exactly this order, with the image named by its ScanId.
            Assert.Equal(["exam.xml", "auditorium.xml", $"scans/{scanId}.png"], zip.Entries.Select(e => e.FullName));
        }

        // Auditorium exam 99 was never seeded, so saving is expected to fail with this message.
        Assert.Equal("Некорректное сохранение файла, повторите действие.",
            (await Assert.ThrowsAsync<InvalidOperationException>(() => svc.SaveScansAsync(1, 99, _host.PathOf("x")))).Message);
    }
}
