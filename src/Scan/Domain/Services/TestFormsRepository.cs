/*
 * Works with the TestForms folder beside the application binaries. It checks whether a module type
 * has its own subfolder and copies the stored files out.
 */
using Scan.Domain.Shared.Contracts.TestForms;

namespace Scan.Domain.Services;

public class TestFormsRepository : ITestFormsRepository
{
    private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "TestForms");

    public bool HasTestForms(ExamManagement.Domain.Shared.Enums.ModuleType moduleType) =>
        Directory.Exists(Path.Combine(Root, moduleType.ToString()));

    public Task CopyToAsync(string path)
    {
        Directory.CreateDirectory(path);
        // Every file in every subfolder is copied, not only one module's, into a single flat
        // folder. Files with the same name replace each other, so the last copied wins. A missing
        // TestForms folder makes the enumeration throw.
        foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
        {
            File.Copy(file, Path.Combine(path, Path.GetFileName(file)), true);
        }

        return Task.CompletedTask;
    }
}
