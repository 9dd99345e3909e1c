/*
 * A fluent contract for export packages: each Add call returns the builder, and Build writes the
 * result into the given folder.
 */
using Scan.Domain.Shared.Models;
using Scan.Domain.Shared.Models.Export;

namespace Scan.Domain.Shared.Contracts.Export;

public interface IExportTestPackageBuilder
{
    IExportTestPackageBuilder AddExamInfo(ExamInfo examInfo);
    IExportTestPackageBuilder AddAuditoriumInfo(Auditorium auditorium);
    IExportTestPackageBuilder AddAuditoriumName(string auditoriumName);
    IExportTestPackageBuilder AddScans(List<ScannedImage> scans);
    void Build(string path);
}
