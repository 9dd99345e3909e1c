/*
 * Checks the report service for print protocols on a TestHost seeded with station settings, module
 * 1 in auditorium 45, a printer, a test print, a key, a certificate, a finish record and two print
 * requests over six sets. Tests save or print a report, then read the PDF text via pdftotext, the
 * QR code via pdftoppm and ZXing, the spool folder or the saved XML. Other tests edit or delete
 * rows to reach each error.
 */
using System.Diagnostics;
using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Print.Application.Contracts.Models;
using Print.Application.Contracts.Services;
using Shared.Application.Contracts.Models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SymmetricKeys.Application.Contracts.Models;
using ZXing;
using static Print.Domain.Shared.Enums.PrintKimStatus;
using EndExamReason = Shared.Application.Contracts.Enums.EndExamReason;

namespace EnterpriseApplications.Tests;

public class PrintTests
{
    /// <summary>
    /// 07, 0012 and 20250603 are region 7 and station 12, padded, and then the exam date.
    /// </summary>
    private const string Folder = "PPE_Export_PPE/07_0012_20250603";
    /// <summary>
    /// Protocol 23's name adds subject 01 with its short name, auditorium 0045 and computer 003.
    /// </summary>
    private const string End = "PROTOCOL_PRINT_END_PPE_07_0012_20250603_01-РУС_0045_003.pdf";

    private static async Task<TestHost> SeedAsync(Action<ExamModule, Auditorium>? change = null)
    {
        var host = new TestHost(new() { ["Station:RegionCode"] = "7", ["Station:StationCode"] = "12", ["Station:ComputerNumber"] = "3" });
        var module = new ExamModule { Id = 1, SubjectCode = 1, SubjectName = "Русский язык", ExamDate = new(2025, 6, 3), AuditoriumCode = 45 };
        var auditorium = new Auditorium { ExamModuleId = 1, Code = 45 };
        change?.Invoke(module, auditorium);
        var day = new DateTime(2025, 6, 3);
        // m counts minutes from midnight of the exam day, so 581 is 09:41. changed is the
        // status-change minute and defaults to the print minute; K4 changes at 590, which is
        // 09:50.
        KimPrintInfo Kim(string n, Print.Domain.Shared.Enums.PrintKimStatus s, int m, int? changed = null) =>
            new() { KimNumber = n, PrinterName = "P1", Status = s, PrintDate = day.AddMinutes(m), ChangeStatusDate = day.AddMinutes(changed ?? m) };
        // The main request (09:40) holds K1, K2 and K4 printed and K3 damaged; the other request
        // (10:05) holds K5 printed and K6 rejected. That makes six sets, four of them printed,
        // against a key for three participants.
        await host.SeedAsync<ExamManagementDbContext>(module, auditorium,
            new Equipment { Type = EquipmentType.Printer, Name = "P1" },
            new TestPrintInfo { ExamModuleId = 1, PrintDate = day.AddHours(8), PrinterName = "P1", Success = true },
            new InternetPackage { ExamModuleId = 1, Name = "pack-1" },
            new SymmetricKey { ExamModuleId = 1, ParticipantCount = 3 },
            new TokenCertificate { ExamModuleId = 1, SerialNumber = "SN-1", RegNumber = "REG-1" },
            new FinishExamInfo { ExamModuleId = 1, ModuleType = ModuleType.Print, EndExamReason = EndExamReason.Illness },
            new PrintKimRequest
            {
                ExamModuleId = 1, IsMain = true, RequestDate = day.AddMinutes(580),
                UsedKims = [Kim("K1", Printed, 581), Kim("K2", Printed, 582), Kim("K3", Damaged, 583, 584), Kim("K4", Printed, 585, 590)]
            },
            new PrintKimRequest
            {
                ExamModuleId = 1, RequestDate = day.AddMinutes(605), UsedKims = [Kim("K5", Printed, 606), Kim("K6", Rejected, 607, 609)]
            });
        return host;
    }

    private static async Task Db(TestHost host, Func<ExamManagementDbContext, Task> action)
    {
        await using var ctx = host.NewContext<ExamManagementDbContext>();
        await action(ctx);
    }

    private static string Run(string tool, params string[] args)
    {
        var info = new ProcessStartInfo(tool) { RedirectStandardOutput = true };
        args.ToList().ForEach(info.ArgumentList.Add);
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private static void Has(string text, params string[] parts) => parts.ToList().ForEach(p => Assert.Contains(p, text));

    private static async Task<string> Fails(Func<Task> job) => (await Assert.ThrowsAsync<InvalidOperationException>(job)).Message;

    private static string Text(string pdf) => Run("pdftotext", "-layout", pdf, "-");

    private static string Qr(string pdf)
    {
        // Renders the page at 100 dpi to pdf + ".png" (-singlefile drops the page-number suffix),
        // then decodes a barcode from its RGB pixels.
        Run("pdftoppm", "-r", "100", "-png", "-singlefile", pdf, pdf);
        using var image = Image.Load<Rgb24>(pdf + ".png");
        var pixels = new byte[image.Width * image.Height * 3];
        image.CopyPixelDataTo(pixels);
        return new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGB24)).Text;
    }

    /// <summary>
    /// Each row gives the form, the saved file name, the QR prefix, a line the text must contain
    /// and the title in the spool file name.
    /// </summary>
    [Theory]
    [InlineData("0101", "PROTOCOL_PRINT_PPE_07_0012_20250603_01-РУС_0045_003.pdf", "01010", "08:00, принтер P1, успешно", "технической готовности")]
    [InlineData("23", End, "23000", "Напечатано: 04", "23")]
    [InlineData("2301", End, "23010", "завершения: Illness", "2301")]
    public async Task SaveAndPrintGivePdfWithFieldsAndQr(string form, string file, string qrStart, string line, string title)
    {
        using var host = await SeedAsync();
        var s = host.Get<IReportService>();
        await (form == "0101" ? s.SaveProtocol0101Async(1, host.Root) : form == "23" ? s.SaveProtocol23Async(1, host.Root) : s.SaveProtocol2301Async(1, EndExamReason.Illness, host.Root));
        await (form == "0101" ? s.PrintProtocol0101Async(1) : form == "23" ? s.PrintProtocol23Async(1) : s.PrintProtocol2301Async(1, EndExamReason.Illness));

        var pdf = host.PathOf(Folder, file);
        Assert.Contains(line, Text(pdf));
        // [..^2] drops the last two characters, so the comparison covers only the form prefix, the
        // fixed fields and today's month and day.
        Assert.Equal($"{qrStart}010106030107001200450{DateTime.Now:MMdd}", Qr(pdf)[..^2]);
        // Exactly one file must be in the spool, and its name must end with the protocol title.
        Assert.EndsWith($"_Протокол {title}.pdf", Assert.Single(Directory.GetFiles(host.PathOf("spool"))));
    }

    [Fact]
    public async Task ForeignReserveModuleWithoutAuditoriumCode()
    {
        // Turns module 1 into a reserve module of subject 9 whose reserve auditorium has no code.
        using var host = await SeedAsync((m, a) => (m.SubjectCode, m.SubjectName, m.IsReserve, a.Code, a.IsReserve) = (9, "Английский язык", true, null, true));
        var service = host.Get<IReportService>();
        await service.SaveProtocol0101Async(1, host.Root);

        // The reserve 0101 file name carries no auditorium part and ends with the reserve suffix.
        Assert.StartsWith("01011010106030907001200000", Qr(host.PathOf(Folder, "PROTOCOL_PRINT_PPE_07_0012_20250603_09-АНГ_003_Резерв.pdf")));

        // Gives the auditorium code 45 and clears its reserve flag. The 0101 text then shows 0045
        // marked as reserve, and protocol 23's name includes 0045 and the reserve suffix.
        await Db(host, ctx => ctx.Auditoriums.ExecuteUpdateAsync(s => s.SetProperty(a => a.Code, 45).SetProperty(a => a.IsReserve, false)));
        await service.SaveProtocol0101Async(1, host.Root);
        Assert.Contains("Аудитория: 0045 (резерв)", Text(host.PathOf(Folder, "PROTOCOL_PRINT_PPE_07_0012_20250603_09-АНГ_003_Резерв.pdf")));
        await service.SaveProtocol23Async(1, host.Root);
        Assert.True(File.Exists(host.PathOf(Folder, "PROTOCOL_PRINT_END_PPE_07_0012_20250603_09-АНГ_0045_003_Резерв.pdf")));
    }

    [Fact]
    public async Task PrinterAuditoriumCodeAndTestPrintAreNeeded()
    {
        // Only the auditorium code is cleared, so printing is available but saving 0101 must fail
        // on the missing code.
        using var host = await SeedAsync((m, a) => a.Code = null);
        var service = host.Get<IReportService>();
        Assert.True(await service.CanPrintAsync());
        Assert.Equal("Не задан код аудитории.", await Fails(() => service.SaveProtocol0101Async(1, host.Root)));

        await Db(host, ctx => ctx.Auditoriums.ExecuteUpdateAsync(s => s.SetProperty(a => a.Code, 45)));
        // With the code back and every test print record deleted, saving fails on the missing test
        // print instead.
        await Db(host, ctx => ctx.TestPrintInfos.ExecuteDeleteAsync());
        Assert.Equal("Не выполена тестовая печать.", await Fails(() => service.SaveProtocol0101Async(1, host.Root)));

        // Without printer equipment, CanPrintAsync is false and both print calls fail with the
        // printer error, including the call with EndExamReason.Usual.
        await Db(host, ctx => ctx.Equipments.ExecuteDeleteAsync());
        Assert.False(await service.CanPrintAsync());
        Assert.Equal("Принтер не настроен", await Fails(() => service.PrintProtocol0101Async(1)));
        Assert.Equal("Принтер не настроен", await Fails(() => service.PrintProtocol2301Async(1, EndExamReason.Usual)));
    }

    [Fact]
    public async Task UnknownModuleThrows()
    {
        using var host = await SeedAsync();
        var service = host.Get<IReportService>();
        Assert.Equal("Exam module not found. Id = 2", await Fails(() => service.SaveProtocol0101Async(2, host.Root)));
        await Fails(() => service.SaveTechReadyActAsync(2, host.Root));
        await Fails(() => service.SaveJournalAsync(2, host.Root));
    }

    [Fact]
    public async Task Protocol23CountsAndIntervals()
    {
        using var host = await SeedAsync();
        var service = host.Get<IReportService>();
        await service.SaveProtocol23Async(1, host.Root);
        // The counts follow the seed: six sets, four printed, one damaged and one not printed. The
        // intervals start at the requests' 09:40 and 10:05, and K3's line starts with its
        // 583-minute print time, 09:43.
        Has(Text(host.PathOf(Folder, End)), "Обработано КИМ: 06", "Напечатано: 04", "Брак печати: 01", "Не напечатано: 01", "Сверх числа участников: 01",
            "Основная печать: 09:40 - 09:50", "Дополнительная печать: 10:05 - 10:07", "K3 09:43:00 -");

        // Removing the main request empties the main interval, shown as 00:00 - 00:00, and the
        // over count falls to 00.
        await Db(host, ctx => ctx.PrintKimRequests.Where(r => r.IsMain).ExecuteDeleteAsync());
        await service.SaveProtocol23Async(1, host.Root);
        Has(Text(host.PathOf(Folder, End)), "Сверх числа участников: 00", "Основная печать: 00:00 - 00:00");
    }

    [Fact]
    public async Task SaveActHoldsModuleStationAndCertificate()
    {
        using var host = await SeedAsync();
        await host.Get<IReportService>().SaveTechReadyActAsync(1, host.Root);

        Has(await File.ReadAllTextAsync(host.PathOf("ActPrintReport_07_0012_20250603_01.xml")),
            "<RegionCode>7<", "<AuditoriumCode>45<", "<SerialNumber>SN-1<", "<InternetPackageName>pack-1<");
    }

    [Fact]
    public async Task SaveJournalHoldsKimsAndCertificate()
    {
        using var host = await SeedAsync();
        await host.Get<IReportService>().SaveJournalAsync(1, host.Root);

        var xml = await File.ReadAllTextAsync(host.PathOf("PrintProtocol_07_0012_20250603_01.xml"));
        // Counts one StationPrintEndPrintedKims element per seeded set, six in all.
        Assert.Equal(6, xml.Split("<StationPrintEndPrintedKims>").Length - 1);
        // At least one set must be written with PrintStatus Other and the damage message, and the
        // certificate subject is the seeded RegNumber.
        Has(xml, "<EndExamReason>Illness<", "<PrintStatus>Other<", "<StatusMessage>Брак печати<",
            "<IsAdditionalPrint>true<", "<EndPrint>2025-06-03T09:50:00<", "<CertificateSubject>REG-1<");
    }

    [Fact]
    public async Task JournalOfForeignModuleNeedsLoudspeaker()
    {
        // Marks the subject as foreign with no loudspeaker seeded, so saving the journal fails
        // before the xml folder is made.
        using var host = await SeedAsync((m, a) => m.SubjectType = SubjectType.Foreign);

        await Fails(() => host.Get<IReportService>().SaveJournalAsync(1, host.PathOf("xml")));
        Assert.False(Directory.Exists(host.PathOf("xml")));
    }
}
