using System.Text;
using Kege.Domain.Shared.Entities;
using Shared.Domain.Extensions;

namespace Kege.Domain.Shared.Extensions;

public static class KegeTaskExtensions
{
    public static string GetAnswersHash(this List<KegeTask> tasks, string kimNumber)
    {
        var json = new
        {
            kimNumber,
            tasks = tasks.Select(t => new
            {
                t.Number,
                answers = t.KegeAnswers.OrderBy(a => a.Row).ThenBy(a => a.Column).Select(a => new { a.Row, a.Column, a.Value })
            })
        }.ToJson();
        return Encoding.UTF8.GetBytes(json).GetSHA256Hash()!;
    }
}
