/*
 * Runs a scanner check with a test page. It reads and writes the scanner's equipment record, puts
 * the test page PDF on disk, and turns a scanned image file into a stored TestScan row. A scanned
 * file is read whole into memory and rejected if it is empty or badly formatted. It is then
 * searched for barcodes, rotated for blank types other than Attendance and Misc, and saved with
 * flags for the barcode kinds that were read. The caller then records the outcome through
 * SaveTestPageScanAsync, and GetTestScanResultAsync returns only rows marked successful. All
 * database work goes through ExecuteAsync of the base class.
 */
using System.IO;
using AutoMapper;
using Kim.Common.Infrastructure.Enums;
using Kim.Extension;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Domain.Shared.Contracts.BarcodeReader;
using Scan.Domain.Shared.Contracts.BlankTypeDetector;
using ExamManagement.Application.Contracts.Services;
using Scan.Domain.Shared.Contracts.ProcessImage;
using Scan.Domain.Shared.Contracts.TestPage;
using Scan.Domain.Shared.Entities;
using Scan.Ef;
using Scan.Ef.EfEntities;
using Shared.Application.Services;
using FileInfo = Scan.Application.Contracts.Models.FileInfo;
using ExamManagement.Application.Contracts.Enums;
using System.Linq;
using ExamManagement.Application.Contracts.Models;

namespace Scan.Application.Services;

internal class TestPageScanService : ApplicationService<ScanDbContext>, ITestPageScanService
{
    private readonly IBarcodeReaderService _barcodeReaderService;
    private readonly IEquipmentService _equipmentService;
    private readonly ITestPageSource _testPageSource;
    private readonly IBlankTypeService _blankTypeService;
    private readonly IImageService _imgService;
    private readonly ILogger<TestPageScanService> _logger;
    private readonly IMapper _mapper;
    
    public TestPageScanService(
        IBlankTypeService blankTypeService,
        IImageService imgService,
        IBarcodeReaderService barcodeReaderService,
        IEquipmentService equipmentService,
        ITestPageSource testPageSource,
        ILogger<TestPageScanService> logger,
        IMapper mapper,
        IDbContextFactory<ScanDbContext> dbContextFactory) : base(dbContextFactory)
    {
        _blankTypeService = blankTypeService;
        _imgService = imgService;
        _logger = logger;
        _mapper = mapper;
        _barcodeReaderService = barcodeReaderService;
        _equipmentService = equipmentService;
        _testPageSource = testPageSource;
    }

    public async Task<Scanner> GetScannerAsync()
    {
        // The scanner is kept as an equipment entry of type ScannerExam, and AutoMapper converts
        // it to the Scanner model in both directions.
        var scannerEquipment = await _equipmentService.GetEquipmentAsync(EquipmentType.ScannerExam);
        return _mapper.Map<Equipment, Scanner>(scannerEquipment);
    }

    public async Task SaveScannerAsync(Scanner scanner)
    {
        var equipment = _mapper.Map<Scanner, Equipment>(scanner);
        await _equipmentService.SaveEquipmentAsync(equipment);
    }

    public async Task<TestScanResult> GetTestScanResultAsync(string scannerName)
    {
        return await ExecuteAsync(async ctx =>
        {
            // Returns the newest successful scan for this scanner, or null when none is marked
            // successful, so a new unconfirmed scan does not replace the last confirmed one.
            var entityQuery = ctx.TestScans
                .Where(s => s.ScannerName == scannerName)
                .Where(s => s.Success)
                .OrderByDescending(s => s.ScanDate);
            
            return await _mapper.ProjectTo<TestScanResult>(entityQuery).FirstOrDefaultAsync();
        });
    }

    public async Task<TestScanResult> ProcessImageAsync(TestScanProcessImageInput input)
    {
        // The file is opened after a one-second pause, with FileShare.None, which throws
        // IOException if another process still has it open.
        await Task.Delay(1000);
        _logger.LogInformation("start processing file {FileName}", input.FileName);
        // DeleteOnClose removes the scanned file once the stream is disposed at the end of the
        // method, on the exception paths too.
        await using var fs = new FileStream(input.FileName, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);
        var contentType = _imgService.GetContentType(input.FileName);
        var buffer = new byte[fs.Length];
        await fs.ReadAsync(buffer, 0, (int)fs.Length).ConfigureAwait(false);
        if (await _imgService.IsEmpty(buffer))
        {
            _logger.LogInformation("Empty image detected.");
            // The user-facing message goes into the exception, and the file is still deleted when
            // the stream is disposed.
            throw new InvalidOperationException("Отсканировано пустое изображение.");
        }

        var badFormatType = await _imgService.CheckImageFormatAsync(buffer);
        if (badFormatType != BadFormatType.None)
        {
            _logger.LogError("Image is {BadFormatType}.", badFormatType);
            // The message is the description of the BadFormatType value, so a new enum member
            // needs a description to show useful text.
            throw new InvalidOperationException(badFormatType.GetDescription());
        }

        _logger.LogInformation("detecting barcodes");
        var barcodes = await _barcodeReaderService.FindBarcodeAsync(buffer);
        // The blank type parsed from the barcodes decides whether rotation applies, and the
        // barcodes and subtype are passed on to the rotation.
        var blankInfo = _blankTypeService.Parse(barcodes);
        if (blankInfo.Type != BlankBarcodeType.Attendance && blankInfo.Type != BlankBarcodeType.Misc)
        {
            _logger.LogInformation("auto rotate image");
            // The rotated buffer replaces the original, so the stored Data is the rotated image
            // while ContentType stays the one taken from the file name.
            buffer = await _imgService.AutoRotateImageAsync(buffer, contentType, barcodes, blankInfo.Type,
                blankInfo.SubType);
        }

        return await ExecuteAsync(async ctx =>
        {
            var entity = new TestScan
            {
                ScanDate = DateTime.Now,
                BarcodeDetected = barcodes.Any(b => b is { Type: Scan.Domain.Shared.Enums.BarcodeType.BarcodeBririro, Status: Scan.Domain.Shared.Enums.BarcodeStatus.Ok }),
                QrDetected =barcodes.Any(b => b is { Type: Scan.Domain.Shared.Enums.BarcodeType.QrBririro, Status: Scan.Domain.Shared.Enums.BarcodeStatus.Ok }),
                ScannerDisplayName = input.ScannerDisplayName,
                ScannerName = input.ScannerName,
                Data = buffer,
                ContentType = contentType
            };
            await ctx.TestScans.AddAsync(entity);
            await ctx.SaveChangesAsync();
            // The result is mapped after SaveChangesAsync so that the Id filled in by the database
            // is part of it. The caller later passes that Id to SaveTestPageScanAsync.
            return _mapper.Map<TestScanResult>(entity);
        });
    }

    public async Task<ScanFile> GetImageAsync(string scannerName)
    {
        return await ExecuteAsync(async ctx =>
        {
            // Unlike GetTestScanResultAsync, this ignores Success and returns the newest scan
            // image of any outcome, or null if the scanner has none.
            var entityQuery = ctx.TestScans
                .Where(x => x.ScannerName == scannerName)
                .OrderByDescending(x => x.ScanDate);
            return await _mapper.ProjectTo<ScanFile>(entityQuery).FirstOrDefaultAsync();
        });
    }

    public async Task<FileInfo> GetTestPagePathAsync()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Тестовая печать");
        var filePath = Path.Combine(path, "Тестовая_страница.pdf");
        // The PDF is written only when the file is missing, so a file already in place is kept as
        // it is.
        if (!File.Exists(filePath))
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            var testPageBuffer = await _testPageSource.GetTestPage();
            await File.WriteAllBytesAsync(filePath , testPageBuffer);
        }
        // Only the folder is returned, not the full path to the PDF.
        return new FileInfo
        {
            Path = path
        };
    }

    public async Task<TestScanResult> SaveTestPageScanAsync(TestScanResult testScan)
    {
        return await ExecuteAsync(async ctx =>
        {
            // FirstAsync throws InvalidOperationException when no row has this Id.
            var entity = await ctx.TestScans.FirstAsync(s => s.Id == testScan.Id);
            // Only Success is copied from the input, and any other changed fields in testScan are
            // ignored.
            entity.Success = testScan.Success;
            await ctx.SaveChangesAsync();
            return _mapper.Map<TestScanResult>(entity);
        });
    }
}
