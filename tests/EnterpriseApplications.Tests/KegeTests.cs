/*
 * Checks the KEGE export service on a TestHost seeded with module 1, an optional auditorium and
 * three answer sets, two of them started. The tests cover which modules count as used, the export
 * list and its hash, the encrypted files and their contents, the save data written back, and the
 * fallbacks for a missing auditorium or module.
 */
using System.Text;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Ef;
using Kege.Application.Contracts.Services;
using Kege.Domain.Shared.Entities;
using Kege.Domain.Shared.Extensions;
using Kege.Domain.Shared.Models.Export;
using Kege.Ef;
using Kim.Serializer;
using Kim.Serializer.SimpleDecrypt;

namespace EnterpriseApplications.Tests;

public class KegeTests
{
    /// <summary>
    /// Groups answers into tasks in first-seen order, each task with a 2 by 2 grid; only started
    /// sets get a start time.
    /// </summary>
    private static KegeKim Kim(string number, bool started, params (int Task, int Row, int Column, string Value)[] answers) => new()
    {
        ExamModuleId = 1,
        BrNumber = "BR" + number,
        KimNumber = number,
        StartExamDate = started ? new DateTime(2025, 6, 19, 10, 0, 0) : null,
        KegeTasks = answers.GroupBy(a => a.Task).Select(g => new KegeTask
        {
            Number = g.Key,
            AnswerStructure = new AnswerStructure { Rows = 2, Columns = 2 },
            KegeAnswers = g.Select(a => new KegeAnswer { Row = a.Row, Column = a.Column, Value = a.Value }).ToList()
        }).ToList()
    };

    /// <summary>
    /// A null auditoriumCode seeds no Auditorium row, leaving only the module's own AuditoriumCode
    /// 7.
    /// </summary>
    private static async Task<TestHost> HostAsync(int? auditoriumCode = 5)
    {
        var host = new TestHost();
        await host.SeedAsync<ExamManagementDbContext>(new ExamModule { Id = 1, SubjectCode = 27, ExamDate = new DateTime(2025, 6, 19), AuditoriumCode = 7 });
        if (auditoriumCode != null)
        {
            await host.SeedAsync<ExamManagementDbContext>(new Auditorium { ExamModuleId = 1, Code = auditoriumCode });
        }

        // Set 1001 is seeded out of order, with task 2 first and its cells shuffled; the hash and
        // export order checks below rely on this.
        await host.SeedAsync<KegeDbContext>(
            Kim("1001", true, (2, 2, 1, "c"), (2, 1, 2, "b"), (1, 1, 1, "x"), (2, 1, 1, "a")),
            Kim("1002", true, (1, 1, 1, "y")),
            Kim("1003", false, (1, 1, 1, "z")));
        return host;
    }

    [Fact]
    public async Task Used_is_true_only_for_a_module_with_a_started_set()
    {
        using var host = await HostAsync();
        var service = host.Get<IExportService>();
        Assert.True(await service.IsUsedAsync(1));
        Assert.False(await service.IsUsedAsync(2));
    }

    [Fact]
    public async Task List_shows_only_started_sets_with_answer_count_and_hash()
    {
        using var host = await HostAsync();
        var list = await host.Get<IExportService>().GetListAsync(1);
        Assert.Equal(["1001", "1002"], list.Select(i => i.KimNumber).Order());
        var first = list.Single(i => i.KimNumber == "1001");
        // AnswerCount 2 matches 1001's two tasks, not its four answers.
        Assert.Equal(("BR1001", 2), (first.BrNumber, first.AnswerCount));
        // The same answers in sorted order must hash alike. same[1] is task 2, and turning its "a"
        // into "A" must change the hash.
        var same = Kim("1001", true, (1, 1, 1, "x"), (2, 1, 1, "a"), (2, 1, 2, "b"), (2, 2, 1, "c")).KegeTasks;
        Assert.Equal(same.GetAnswersHash("1001"), first.HashSum);
        same[1].KegeAnswers[0].Value = "A";
        Assert.NotEqual(same.GetAnswersHash("1001"), first.HashSum);
    }

    [Fact]
    public async Task Export_writes_one_encrypted_file_per_started_set_and_stores_name_size_time()
    {
        using var host = await HostAsync();
        await host.Get<IExportService>().SaveToEncryptFile(1, host.PathOf("drive"));

        // 27, 20250619 and 0005 are the subject code, the exam date and auditorium 5 padded to
        // four digits.
        var folder = host.PathOf("drive", "KEGE_exam", "77-27-20250619-1234-0005");
        Assert.Equal(["0005_001_1001", "0005_001_1002"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        var bytes = await File.ReadAllBytesAsync(Path.Combine(folder, "0005_001_1001"));
        var exam = Serializer.XSerializer.Deserialize<WorkstationExam>(new MemoryStream(bytes.Decrypt()));
        Assert.Equal(5, exam.ExamInfo.AuditoriumCode);
        Assert.Equal("1001", exam.Kim.KimNumber);
        // Answers come out as x a b c, sorted by task, row and column, though they were seeded as
        // c b x a.
        Assert.Equal("x a b c", string.Join(" ", exam.Kim.KegeTasks.SelectMany(t => t.KegeAnswers).Select(a => a.Value)));

        await using var ctx = host.NewContext<KegeDbContext>();
        var kims = ctx.KegeKims.OrderBy(k => k.KimNumber).ToList();
        Assert.Equal("0005_001_1001", kims[0].SaveFileName);
        // The size is the byte count divided by 1024 and rounded to nearest, so 1700 bytes gives
        // 2.
        Assert.Equal((int)Math.Round(bytes.Length / 1024d), kims[0].SaveFileSize);
        Assert.NotNull(kims[0].SaveDateTime);
        // Both exported sets share one save time; the unstarted set 1003 gets no file name.
        Assert.Equal(kims[0].SaveDateTime, kims[1].SaveDateTime);
        Assert.Null(kims[2].SaveFileName);
    }

    [Fact]
    public async Task Export_without_auditorium_takes_the_module_code_and_missing_module_throws_writing_nothing()
    {
        using var host = await HostAsync(auditoriumCode: null);
        var service = host.Get<IExportService>();
        await service.SaveToEncryptFile(1, host.PathOf("drive"));
        // Without an Auditorium row the folder ends in 0007, the module's own code.
        Assert.True(Directory.Exists(host.PathOf("drive", "KEGE_exam", "77-27-20250619-1234-0007")));

        // Module 2 is missing: the message must contain its id, and no target folder may be
        // created.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => service.SaveToEncryptFile(2, host.PathOf("other")));
        Assert.Contains("2", error.Message);
        Assert.False(Directory.Exists(host.PathOf("other")));
    }
}
