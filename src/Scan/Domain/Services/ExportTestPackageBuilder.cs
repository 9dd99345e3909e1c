/*
 * Writes one auditorium's zip package into a folder: exam.xml and auditorium.xml serialised with
 * XSerializer, plus each scan's Data bytes under scans/. The Add methods only store references and
 * return the builder for chaining. Build reads all four stored values, so every Add must run
 * before Build. Nothing is reset after building.
 */
using System.IO.Compression;
using System.Xml;
using Kim.Serializer;
using Scan.Domain.Shared.Contracts.Export;
using Scan.Domain.Shared.Models;
using Scan.Domain.Shared.Models.Export;

namespace Scan.Domain.Services;

public class ExportTestPackageBuilder : IExportTestPackageBuilder
{
    private ExamInfo _examInfo;
    private Auditorium _auditorium;
    private string _auditoriumName;
    private List<ScannedImage> _scans;

    public IExportTestPackageBuilder AddExamInfo(ExamInfo examInfo)
    {
        _examInfo = examInfo;
        return this;
    }

    public IExportTestPackageBuilder AddAuditoriumInfo(Auditorium auditorium)
    {
        _auditorium = auditorium;
        return this;
    }

    public IExportTestPackageBuilder AddAuditoriumName(string auditoriumName)
    {
        _auditoriumName = auditoriumName;
        return this;
    }

    public IExportTestPackageBuilder AddScans(List<ScannedImage> scans)
    {
        _scans = scans;
        return this;
    }

    public void Build(string path)
    {
        Directory.CreateDirectory(path);
        var e = _examInfo;
        // Codes are zero-padded: region 7, station 123 and subject 2 give _07_0123_<yyyyMMdd>_02_.
        // ExamType prints as its enum name, and the auditorium name goes in unchanged, so it must
        // be valid in a file name.
        var name = $"test_{e.ExamType}_{e.RegionCode:00}_{e.StationCode:0000}_{e.ExamDate:yyyyMMdd}_{e.SubjectCode:00}_{_auditoriumName}.zip";
        // File.Create replaces an existing package of the same name. The archive owns the stream
        // and closes it when it is disposed at the end of Build, which also writes the zip
        // directory.
        using var zip = new ZipArchive(File.Create(Path.Combine(path, name)), ZipArchiveMode.Create);
        Add(zip, "exam.xml", s => Serializer.XSerializer.Serialize(e, new XmlWriterSettings { Indent = true }, s));
        Add(zip, "auditorium.xml", s => Serializer.XSerializer.Serialize(_auditorium, new XmlWriterSettings { Indent = true }, s));
        foreach (var scan in _scans)
        {
            // The extension is the text after the last '/' of ContentType, so image/png becomes
            // scans/<ScanId>.png.
            Add(zip, $"scans/{scan.ScanId}.{scan.ContentType.Split('/')[^1]}", s => s.Write(scan.Data));
        }
    }

    private static void Add(ZipArchive zip, string name, Action<Stream> write)
    {
        // The entry stream is closed before the next CreateEntry call, because Create mode allows
        // only one open entry at a time.
        using var stream = zip.CreateEntry(name).Open();
        write(stream);
    }
}
