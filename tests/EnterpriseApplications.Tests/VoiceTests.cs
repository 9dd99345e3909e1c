/*
 * Exercises the voice export service against seeded answers and uses the external ffmpeg tool to
 * make and check audio. SeedAsync stores one module with auditorium 105 and three KIMs: 1000001
 * with two Ogg answers, 1000002 with one WebM answer, and tech_kim with one Ogg answer. Each
 * answer is a separate record lasting 12.7 seconds. Exports go under the Drive folder, and Exam is
 * the directory the tests expect inside its exam subfolder.
 */
using System.Diagnostics;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Ef;
using Microsoft.EntityFrameworkCore;
using Shared.Domain.Extensions;
using Voice.Application.Contracts.Services;
using Voice.Domain.Shared.Entities;
using Voice.Domain.Shared.Services;
using Voice.Ef;

namespace EnterpriseApplications.Tests;

public sealed class VoiceTests : IDisposable
{
    private readonly TestHost _host = new();
    private IVoiceExportService Service => _host.Get<IVoiceExportService>();
    private string Drive => _host.PathOf("drive");
    private string Exam => Path.Combine(Drive, "exam", "77-29-20250610-1234-0105-001");

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Standard output is read to the end before waiting, so ffmpeg cannot stall on a full pipe.
    /// The exit-code assert makes a missing codec or a bad input fail the test here.
    /// </summary>
    private static byte[] Ffmpeg(string args)
    {
        using var p = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -v error " + args) { RedirectStandardOutput = true })!;
        var output = new MemoryStream();
        p.StandardOutput.BaseStream.CopyTo(output);
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output.ToArray();
    }

    /// <summary>
    /// Produces one second of sine tone with the given codec. The codec string also carries the -f
    /// container option, and the output is written to stdout.
    /// </summary>
    private static byte[] Sine(string codec) => Ffmpeg($"-f lavfi -i sine=duration=1 -c:a {codec} pipe:1");

    private async Task<byte[]> SeedAsync()
    {
        await _host.SeedAsync<ExamManagementDbContext>(new ExamModule { Id = 1, SubjectCode = 29, ExamDate = new DateTime(2025, 6, 10) },
            new Auditorium { ExamModuleId = 1, Code = 105 });
        // The Ogg bytes go through the app's own encoder. Export is expected to write exactly
        // these stored bytes back out.
        var ogg = _host.Get<IAudioEncoder>().Encode(Sine("libvorbis -f ogg"));
        var start = new DateTime(2025, 6, 10, 10, 0, 0);
        // Each file becomes its own record, numbered from 1, ending 12.7 s after the shared start.
        VoiceKim Kim(string number, params VoiceFile[] files) => new()
        {
            ExamModuleId = 1, KimNumber = number, BrNumber = "", VariantNumber = "1",
            VoiceRecords = files.Select((f, i) => new VoiceRecord { TaskNumber = i + 1, StartTime = start, EndTime = start.AddMilliseconds(12700), Files = [f] }).ToList()
        };
        await _host.SeedAsync<VoiceDbContext>(Kim("1000001", new OggFile { Data = ogg }, new OggFile { Data = ogg }),
            Kim("1000002", new WebmFile { Data = Sine("libopus -f webm") }), Kim("tech_kim", new OggFile { Data = ogg }));
        return ogg;
    }

    private List<VoiceKim> Kims() => _host.NewContext<VoiceDbContext>().VoiceKims.ToList();

    [Fact]
    public async Task UsedAndList()
    {
        Assert.False(await Service.IsUsedAsync(1));
        await SeedAsync();
        Assert.True(await Service.IsUsedAsync(1));
        // tech_kim is not listed. Worked example for 1000001: two records of 12.7 s sum to 25.4 s,
        // reported as 25, and the end time is start plus 12.7 s.
        var list = (await Service.GetListAsync(1)).OrderBy(i => i.KimNumber).ToList();
        Assert.Equal(2, list.Count);
        Assert.Equal((2, 25, new DateTime(2025, 6, 10, 10, 0, 12, 700)), (list[0].AnswerCount, list[0].TotalAnswerDuration, list[0].EndExamDateTime));
    }

    [Fact]
    public async Task Export()
    {
        var ogg = await SeedAsync();
        await Service.ExportAsync(1, Drive);
        // Answer files are named by KIM number and task number.
        var files = new[] { "1000001_1.audio", "1000001_2.audio", "1000002_1.audio" }.Select(f => File.ReadAllBytes(Path.Combine(Exam, f))).ToList();
        Assert.Equal(ogg, files[0]);
        // The exported WebM answer decrypts to data that begins with the Ogg capture pattern.
        Assert.Equal("OggS"u8.ToArray(), _host.Get<IAudioEncoder>().Decrypt(files[2])[..4]);

        var exam = await _host.Get<IHeaderCryptoService>().DecryptAsync(Path.Combine(Exam, "header.xd"));
        Assert.Equal(("0105", 6), (exam.AuditoirumCode, exam.Log.Count));
        var records = exam.Persons.OrderBy(p => p.KimNumber).SelectMany(p => p.Records).ToList();
        // The header hashes must equal the SHA-256 of the written files, in KIM then task order.
        Assert.Equal(files.Select(f => f.GetSHA256Hash()), records.Select(r => r.Hash));

        // Only the two exported KIMs get a save time; tech_kim keeps null.
        Assert.Equal(2, Kims().Count(k => k.SaveDateTime != null));
    }

    [Fact]
    public async Task Export_HashMismatch()
    {
        await SeedAsync();
        Directory.CreateDirectory(Exam);
        // Anything written through this link to /dev/null is discarded, so the first answer reads
        // back empty and fails its hash check.
        File.CreateSymbolicLink(Path.Combine(Exam, "1000001_1.audio"), "/dev/null");
        await Assert.ThrowsAsync<InvalidOperationException>(() => Service.ExportAsync(1, Drive));
        // After the failure, all answer files plus header.xd are expected under the matching
        // "broken" path, and no KIM is marked saved.
        var broken = Directory.GetFiles(Exam.Replace("/exam/", "/broken/")).Select(Path.GetFileName).Order();
        Assert.Equal(["1000001_1.audio", "1000001_2.audio", "1000002_1.audio", "header.xd"], broken);
        Assert.All(Kims(), k => Assert.Null(k.SaveDateTime));
    }

    [Fact]
    public async Task Check()
    {
        await SeedAsync();
        Assert.Equal("NOT_FOUND", (await Service.CheckExistingAnswers(1, Drive)).ErrorMessage);
        Directory.CreateDirectory(Exam);
        Assert.Equal("EXISTS", (await Service.CheckExistingAnswers(1, Drive)).ErrorMessage);
        // Module 2 was never seeded, so export is expected to be refused.
        Assert.False((await Service.CheckExistingAnswers(2, Drive)).CanExport);
    }

    [Fact]
    public async Task Verify()
    {
        var ogg = await SeedAsync();
        await Service.ExportAsync(1, Drive);
        Assert.False((await Service.VerifyAnswersIntegrity(1, Drive)).HasWarnings);

        await using var ctx = _host.NewContext<VoiceDbContext>();
        var kim = ctx.VoiceKims.Include(k => k.VoiceRecords).ThenInclude(r => r.Files).First(k => k.KimNumber == "1000001");
        // Appending one byte makes the stored answer differ from the exported file's hash.
        kim.VoiceRecords.Single(r => r.TaskNumber == 1).Files[0].Data = [.. ogg, 1];
        await ctx.SaveChangesAsync();
        var changed = await Service.VerifyAnswersIntegrity(1, Drive);
        Assert.Equal((false, true), (changed.CanExport, changed.ErrorMessage!.Contains("уже имеются")));

        var header = File.ReadAllBytes(Path.Combine(Exam, "header.xd"));
        // With the header replaced by 64 zero bytes, verification is expected to allow export
        // again.
        File.WriteAllBytes(Path.Combine(Exam, "header.xd"), new byte[64]);
        Assert.True((await Service.VerifyAnswersIntegrity(1, Drive)).CanExport);

        // A new record with only a WebM file is expected to raise a warning while export stays
        // allowed.
        kim.VoiceRecords.Add(new VoiceRecord { TaskNumber = 9, Files = [new WebmFile { Data = [1, 2, 3] }] });
        await ctx.SaveChangesAsync();
        var webm = await Service.VerifyAnswersIntegrity(1, Drive);
        Assert.Equal((true, true), (webm.CanExport, webm.HasWarnings));
        File.WriteAllBytes(Path.Combine(Exam, "header.xd"), header);
        Assert.False((await Service.VerifyAnswersIntegrity(1, Drive)).CanExport); // the changed answer is still compared
    }

    [Fact]
    public async Task TechExport()
    {
        await SeedAsync();
        await Service.TechExportAsync(1, _host.PathOf("tech"));
        var file = Assert.Single(Directory.GetFiles(_host.PathOf("tech")));
        Assert.Equal("TechKimVoice_77_1234_29_20250610_001_1.ogg", Path.GetFileName(file));
        // ffmpeg decodes the whole file to the null muxer. A non-zero exit fails the test through
        // the assert in Ffmpeg.
        Ffmpeg($"-i {file} -f null -");
    }
}
