using Kege.Domain.Shared.Entities;

namespace Kege.Domain.Shared.Extensions;

public static class KegeTaskExtensions
{
    public static string GetAnswersHash(this List<KegeTask> tasks, string kimNumber) => throw new NotImplementedException();
}
