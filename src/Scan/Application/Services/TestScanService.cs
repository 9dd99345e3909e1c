/*
 * Manages the test-scanning record of an exam module and exports its scans. A TestScanning row is
 * tied to a scan auditorium exam. SetTestScanState creates or updates it, ResetTestScan clears its
 * Completed flag, and GetTestScanningInfoAsync reads it. The last two find the row through the
 * auditorium with Code 10000 in the given module. SaveScansAsync gathers station, module,
 * auditorium, statistics and scans from other services and passes them to the export package
 * builder, which writes to the given path. Test forms are checked and copied through the forms
 * repository.
 */
using AutoMapper;
using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Scan.Application.Contracts.Models;
using Scan.Application.Contracts.Services;
using Scan.Domain.Shared.Contracts;
using Scan.Domain.Shared.Contracts.Export;
using Scan.Domain.Shared.Contracts.TestForms;
using Scan.Domain.Shared.Entities;
using Scan.Domain.Shared.Models;
using Scan.Domain.Shared.Models.Export;
using Scan.Domain.Shared.Models.ScanStatistic;
using Scan.Ef;
using Scan.Ef.EfEntities.Ex;
using Shared.Application.Contracts.Services;
using Shared.Application.Services;
using System.IO;
using ExamManagement.Domain.Shared.Enums;
using FileInfo = Scan.Application.Contracts.Models.FileInfo;
using Auditorium = Scan.Domain.Shared.Models.Export.Auditorium;
using ModuleType = ExamManagement.Domain.Shared.Enums.ModuleType;

namespace Scan.Application.Services;

internal class TestScanService : ApplicationService<ScanDbContext>, ITestScanService
{
    private readonly IAuditoriumService _auditoriumService;
    private readonly IConfigurationService _configService;
    private readonly IExamModulesService _examModulesService;
    private readonly IExportTestPackageBuilder _exportTestPackageBuilder;
    private readonly ILogger<TestScanService> _logger;
    private readonly IMapper _mapper;
    private readonly IScanAuditoriumService _scanAuditoriumService;
    private readonly IScanService _scanService;
    private readonly IScanStatsService _scanStatsService;
    private readonly ISettingsService _settingsService;
    private readonly ITestFormsRepository _testFormsRepository;

    public TestScanService(
        IConfigurationService configService,
        ISettingsService settingsService,
        IExamModulesService examModulesService,
        IAuditoriumService auditoriumService,
        IScanAuditoriumService scanAuditoriumService,
        IScanService scanService,
        IScanStatsService scanStatsService,
        IExportTestPackageBuilder exportTestPackageBuilder,
        ITestFormsRepository testFormsRepository,
        IMapper mapper,
        ILogger<TestScanService> logger,
        IDbContextFactory<ScanDbContext> dbContextFactory) : base(dbContextFactory)
    {
        _configService = configService;
        _settingsService = settingsService;
        _examModulesService = examModulesService;
        _auditoriumService = auditoriumService;
        _scanAuditoriumService = scanAuditoriumService;
        _scanService = scanService;
        _scanStatsService = scanStatsService;
        _exportTestPackageBuilder = exportTestPackageBuilder;
        _testFormsRepository = testFormsRepository;
        _mapper = mapper;
        _logger = logger;
    }

    public async Task<TestScanningInfo> GetTestScanningInfoAsync(int examModuleId)
    {
        return await ExecuteAsync(async ctx =>
        {
            // Filters on the auditorium with Code 10000 in the module, the same filter
            // ResetTestScan uses. The result is null if no such row exists.
            var entityQuery = ctx.TestScannings
                .Where(ts => ts.ScanAuditoriumExam.Auditorium.Code == 10000)
                .Where(ts => ts.ScanAuditoriumExam.Auditorium.ExamModuleId == examModuleId);
            return await _mapper.ProjectTo<TestScanningInfo>(entityQuery)
                .FirstOrDefaultAsync();
        });
    }

    public async Task SaveScansAsync(int examModuleId, int scanAuditoriumExamId, string path)
    {
        try
        {
            var station = await _settingsService.GetStationAsync();
            var examModule = await _examModulesService.GetExamModuleAsync(examModuleId);
            // The station is mapped into a new ExamInfo, and the module is then mapped onto that
            // same object. Members the module maps overwrite the station's values.
            var examInfo = _mapper.Map<ExamInfo>(station);
            examInfo = _mapper.Map(examModule, examInfo);
            // ExamType is set after both mappings, so neither mapping can overwrite it.
            examInfo!.ExamType = _configService.ExamType;

            var scanAuditorium = await _scanAuditoriumService.GetAsync(scanAuditoriumExamId);
            var scans = await _scanService.GetDomainScansAsync(scanAuditoriumExamId, false);
            var statItems = await _scanStatsService.GetStatItemsAsync(scanAuditoriumExamId);
            var auditorium = _mapper.Map<Auditorium>(scanAuditorium);
            // The statistics are mapped onto the auditorium object taken from the scan auditorium,
            // combining both sources in one export model.
            auditorium = _mapper.Map(statItems, auditorium);
            var auditoriumName = string.Empty;
            if (examModule.ModuleType == ExamManagement.Application.Contracts.Enums.ModuleType.ScanMode)
            {
                var moduleAuditorium = await _auditoriumService.GetSingleAuditoriumAsync(examModuleId, false);
                // The "0000" format pads to at least four digits: code 7 becomes "0007", a missing
                // auditorium gives "0000", and 12345 stays "12345".
                auditoriumName = $"{moduleAuditorium?.Code ?? 0:0000}";
            }
            else
            {
                // Modules other than ScanMode use this fixed label in place of an auditorium code.
                auditoriumName = "Штаб";
            }

            // Each Add call returns the builder for chaining, and Build writes the package to the
            // given path only after all parts have been added.
            _exportTestPackageBuilder.AddExamInfo(examInfo)
                .AddAuditoriumInfo(auditorium)
                .AddAuditoriumName(auditoriumName)
                .AddScans(scans)
                .Build(path);
        }
        catch(Exception e)
        {
            _logger.LogError(e, "TestScanService.SaveScansAsync error");
            // Any failure, from the lookups or from Build, is logged with its details and then
            // rethrown as one generic user message. Callers therefore see only
            // InvalidOperationException.
            throw new InvalidOperationException("Некорректное сохранение файла, повторите действие.");
        }
    }

    public async Task<TestScanningInfo> SetTestScanState(int scanAuditoriumExamId, bool isCompleted)
    {
        return await ExecuteAsync(async ctx =>
        {
            // The scanner details come from the session with the latest Start for this auditorium
            // exam. Without a session they become empty strings.
            var scanSession = await ctx.ScanSessions
                .Where(ss => ss.AuditoriumExamId == scanAuditoriumExamId)
                .OrderByDescending(ss => ss.Start)
                .FirstOrDefaultAsync();

            var testScanning = await ctx.TestScannings.FirstOrDefaultAsync(i => i.ScanAuditoriumExamId == scanAuditoriumExamId);

            // A missing row is created with the current state. An existing row is changed only
            // when Completed actually flips, so calling again with the same state keeps its
            // scanner details unchanged.
            if (testScanning == null)
            {
                testScanning = new TestScanning
                {    
                    ScanAuditoriumExamId = scanAuditoriumExamId,
                    ScannerName = scanSession?.ScannerName ?? string.Empty, 
                    ScannerVendor = scanSession?.ScannerVendor ?? string.Empty, 
                    ScannerModel = scanSession?.ScannerModel ?? string.Empty,
                    Completed = isCompleted
                };

                await ctx.TestScannings.AddAsync(testScanning);
            }
            else if (testScanning.Completed != isCompleted)
            {
                testScanning.ScannerName = scanSession?.ScannerName ?? string.Empty; 
                testScanning.ScannerVendor = scanSession?.ScannerVendor ?? string.Empty; 
                testScanning.ScannerModel = scanSession?.ScannerModel ?? string.Empty;
                testScanning.Completed = isCompleted;
            }

            await ctx.SaveChangesAsync();
            // The tracked entity is mapped after saving, so the result holds the stored values,
            // including those of a newly added row.
            return _mapper.Map<TestScanningInfo>(testScanning);
        });
    }

    public async Task ResetTestScan(int examModuleId)
    {
        await ExecuteAsync(async ctx =>
        {
            var testScanning = await ctx.TestScannings
                        .Where(ts => ts.ScanAuditoriumExam.Auditorium.Code == 10000)
                        .Where(ts => ts.ScanAuditoriumExam.Auditorium.ExamModuleId == examModuleId)
                        .FirstOrDefaultAsync();
            // Only a row that is Completed is changed. A missing row or one already not completed
            // leaves the database untouched.
            if (testScanning?.Completed == true)
            {
                testScanning.Completed = false;
                await ctx.SaveChangesAsync();
            }
        });
    }

    public async Task<bool> HasTestFormsAsync(int examModuleId)
    {

        var examModule = await _examModulesService.GetExamModuleAsync(examModuleId);
            
        // The module type from the exam module contract is converted by AutoMapper to the domain
        // ModuleType that the forms repository expects.
        var moduleType = _mapper.Map<ModuleType>(examModule.ModuleType);
        return _testFormsRepository.HasTestForms(moduleType);
    }

    public async Task<FileInfo> CopyTestFormsAsync()
    {
        // Forms are copied into a fixed folder under the user's Documents, and that folder is
        // returned so the caller can open it.
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Тестовые формы");
        await _testFormsRepository.CopyToAsync(path);
        return new FileInfo
        {
            Path = path
        };
    }
}
