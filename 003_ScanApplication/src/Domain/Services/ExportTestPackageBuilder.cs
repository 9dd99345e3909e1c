using Scan.Domain.Shared.Contracts.Export;
using Scan.Domain.Shared.Models;
using Scan.Domain.Shared.Models.Export;

namespace Scan.Domain.Services;

public class ExportTestPackageBuilder : IExportTestPackageBuilder
{
    public IExportTestPackageBuilder AddExamInfo(ExamInfo examInfo) => throw new NotImplementedException();

    public IExportTestPackageBuilder AddAuditoriumInfo(Auditorium auditorium) => throw new NotImplementedException();

    public IExportTestPackageBuilder AddAuditoriumName(string auditoriumName) => throw new NotImplementedException();

    public IExportTestPackageBuilder AddScans(List<ScannedImage> scans) => throw new NotImplementedException();

    public void Build(string path) => throw new NotImplementedException();
}
