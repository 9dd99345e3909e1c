/*
 * Reads the subject list from PrintData/subjects.csv under the application folder each time it is
 * called.
 */
using Kim.Common.Infrastructure.Enums;
using Shared.Application.Contracts.Models;
using Shared.Application.Contracts.Services;

namespace Shared.Application.Services;

public class SubjectSource : ISubjectSource
{
    public async Task<List<Subject>> GetSubjectsAsync()
    {
        var lines = await File.ReadAllLinesAsync(Path.Combine(AppContext.BaseDirectory, "PrintData", "subjects.csv"));
        // Each line is split on ';': field 0 is the code, 1 the name, and 2 the BlankSetType by
        // member name or number. Empty lines are skipped, and a bad number or a short line throws.
        return lines.Where(l => l.Length > 0).Select(l => l.Split(';')).Select(f => new Subject
        {
            SubjectCode = int.Parse(f[0]),
            SubjectName = f[1],
            BlankSetType = Enum.Parse<BlankSetType>(f[2])
        }).ToList();
    }
}
