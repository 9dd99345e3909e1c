/*
 * Produces PDF protocols and acts for one exam module on a print station, and either sends them to
 * the configured printer or writes them under a folder built from station and exam data. Protocols
 * 0101, 23 and 2301 each gather data from the exam-module, station-settings, auditorium,
 * print-queue and key services. They fill a report model, render it with IReportBuilder and a
 * protocol-specific source, then stamp a QR string from GetQrData through IPdfBuilder. The
 * tech-ready act and the journal skip that pipeline: they fill models from IPrintProtocolFactory,
 * which save themselves. Print paths resolve the printer with GetPrinterAsync; save paths combine
 * GetReportFolder with a per-protocol file name.
 */
using AutoMapper;

using Audio.Application.Contracts.Services;

using ExamManagement.Application.Contracts.Enums;
using ExamManagement.Application.Contracts.Extensions;
using ExamManagement.Application.Contracts.Models;
using ExamManagement.Application.Contracts.Services;

using Kim.Common.Infrastructure.Enums;
using Kim.Extension;
using Kim.ProtocolEntities.Acts;
using Kim.ProtocolEntities.Items;
using Kim.ProtocolEntities.Protocols;

using Microsoft.Extensions.Logging;

using Print.Application.Contracts.Enums;
using Print.Application.Contracts.Models;
using Print.Application.Contracts.Services;
using Print.Domain.Shared.Enums;
using Print.Domain.Shared.Reports;
using Print.Domain.Shared.ReportModels;

using Reports.Domain.Contracts.Services;
using Reports.Application.Services.PrintProtocol;
using Reports.Application.Services.ReportModel;

using Scheduler.Core.Async;
using Scheduler.Core.Entities;
using Scheduler.Core.Enums;

using Shared.Application.Contracts.Enums;
using Shared.Application.Contracts.Models;
using Shared.Application.Contracts.Services;

using Shared.Domain.Contracts.Pdf;

using SymmetricKeys.Application.Contracts.Services;

using EndExamReason = Shared.Application.Contracts.Enums.EndExamReason;

namespace Print.Application.Services
{
    /// <summary>
    /// Holds no mutable state of its own: every method re-reads what it needs from the injected
    /// services, so consecutive calls can see different station, auditorium or queue data.
    /// </summary>
    public class ReportService : IReportService
    {
        private readonly IAudioService _audioService;

        private readonly IEquipmentService _equipmentService;
        private readonly IFinishExamService _finishExamService;

        private readonly IInternetPackageService _internetPackageService;
        private readonly ILogger<ReportService> _logger;
        private readonly IPrintProtocolFactory _printProtocolFactory;
        private readonly IPrintQueueService _printQueueService;
        private readonly IProtocol0101Source _protocol0101Source;
        private readonly IProtocol2301Source _protocol2301Source;
        private readonly IProtocol23Source _protocol23Source;
        private readonly IReportBuilder _reportBuilder;
        private readonly IReportModelFactory _reportModelFactory;
        private readonly ISymmetricKeyService _symmetricKeyService;

        private readonly ITestPrintInfoService _testPrintInfoService;
        private readonly ITokenCertificateService _tokenCertificateService;
        /// <summary>
        /// These fields are protected so that derived types overriding PrintProtocol23Async,
        /// SaveProtocol23Async or GetReportFolder can reach the same services.
        /// </summary>
        protected readonly IAuditoriumService AuditoriumService;

        protected readonly IConfigurationService ConfigService;
        protected readonly IExamModulesService ExamModulesService;

        protected readonly IMapper Mapper;
        protected readonly IPdfBuilder PdfBuilder;
        protected readonly IPrintingService PrintingService;
        protected readonly ISettingsService SettingsService;
        protected readonly ISubjectSource SubjectSource;

        /// <summary>
        /// Only stores the injected dependencies; no lookups or validation happen until a public
        /// method is called.
        /// </summary>
        public ReportService(IPrintingService printingService, IConfigurationService configService,
            ISettingsService settingsService, ITestPrintInfoService testPrintInfoService,
            ITokenCertificateService tokenCertificateService, IExamModulesService examModulesService,
            ISymmetricKeyService symmetricKeyService, IAuditoriumService auditoriumService, IAudioService audioService,
            IEquipmentService equipmentService, IInternetPackageService internetPackageService,
            IPrintQueueService printQueueService, IFinishExamService finishExamService, IReportBuilder reportBuilder,
            IProtocol0101Source protocol0101Source, IProtocol23Source protocol23Source,
            IProtocol2301Source protocol2301Source, ISubjectSource subjectSource, IPdfBuilder pdfBuilder,
            IReportModelFactory reportModelFactory, IPrintProtocolFactory printProtocolFactory,
            IMapper mapper, ILogger<ReportService> logger)
        {
            PrintingService = printingService;
            ConfigService = configService;
            SettingsService = settingsService;
            _testPrintInfoService = testPrintInfoService;
            _tokenCertificateService = tokenCertificateService;
            ExamModulesService = examModulesService;
            _symmetricKeyService = symmetricKeyService;

            AuditoriumService = auditoriumService;
            _audioService = audioService;
            _equipmentService = equipmentService;
            _internetPackageService = internetPackageService;
            _printQueueService = printQueueService;
            _finishExamService = finishExamService;
            _reportBuilder = reportBuilder;
            _protocol0101Source = protocol0101Source;
            _protocol23Source = protocol23Source;
            _protocol2301Source = protocol2301Source;

            Mapper = mapper;
            SubjectSource = subjectSource;
            PdfBuilder = pdfBuilder;
            _reportModelFactory = reportModelFactory;
            _printProtocolFactory = printProtocolFactory;
            _logger = logger;
        }

        /// <summary>
        /// Checks the printer before any report work, so a station without a printer fails fast
        /// with no auditorium, test-print or rendering calls made. The PDF comes from
        /// GenerateProtocol0101Async, which is also public and callable on its own.
        /// </summary>
        public async Task PrintProtocol0101Async(int examModuleId)
        {
            var printerDto = await this.GetPrinterAsync();
            if (printerDto == null)
            {
                throw new InvalidOperationException("Принтер не настроен");
            }

            // Fixed print settings: colour, high quality, one-sided, a single copy, portrait. The
            // protocol 23 and 2301 print paths use the same values.
            var printingOptionsDto = new PrintingOptionsDto
            {
                Color = ColorType.Color,
                Quality = QualityType.High,
                Sides = SidesType.OneSided,
                NumberOfCopies = 1,
                Orientation = OrientationType.Portrait
            };

            var examInfo = await this.ExamModulesService.GetExamModuleAsync(examModuleId);
            var stationInfo = await this.SettingsService.GetStationAsync();
            var pdf = await this.GenerateProtocol0101Async(examInfo, stationInfo);
            this.PrintingService.Print(printerDto, printingOptionsDto, "Протокол технической готовности", pdf);
        }

        /// <summary>
        /// The station is read before the null check, and the exam module is required before
        /// generation starts. The folder is created on demand, and an existing file with the same
        /// name is overwritten by WriteAllBytesAsync.
        /// </summary>
        public async Task SaveProtocol0101Async(int examModuleId, string path)
        {
            var examInfo = await this.ExamModulesService.GetExamModuleAsync(examModuleId);
            var stationInfo = await this.SettingsService.GetStationAsync();
            if (examInfo == null)
            {
                throw new InvalidOperationException($"Exam module not found. Id = {examModuleId}");
            }

            var pdf = await this.GenerateProtocol0101Async(examInfo, stationInfo);
            var folder = Path.Combine(path, this.GetReportFolder(stationInfo, examInfo));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var fileName = this.GetProtocol0101FileName(stationInfo, examInfo);
            await File.WriteAllBytesAsync(Path.Combine(folder, fileName), pdf);
        }

        /// <summary>
        /// Virtual, so a derived service can replace how protocol 23 is printed. All data
        /// collection and validation happen inside GenerateProtocol23Async.
        /// </summary>
        public virtual async Task PrintProtocol23Async(int examModuleId)
        {
            var printerDto = await this.GetPrinterAsync();
            var printingOptionsDto = new PrintingOptionsDto
            {
                Color = ColorType.Color,
                Quality = QualityType.High,
                Sides = SidesType.OneSided,
                NumberOfCopies = 1,
                Orientation = OrientationType.Portrait
            };

            var pdf = await this.GenerateProtocol23Async(examModuleId);
            this.PrintingService.Print(printerDto, printingOptionsDto, "Протокол 23", pdf);
        }

        /// <summary>
        /// Same flow as PrintProtocol0101Async, except that the caller supplies the reason.
        /// GenerateProtocol2301Async maps that reason into the report's enum.
        /// </summary>
        public async Task PrintProtocol2301Async(int examModuleId, EndExamReason endExamReason)
        {
            var printerDto = await this.GetPrinterAsync();
            if (printerDto == null)
            {
                throw new InvalidOperationException("Принтер не настроен");
            }

            var printingOptionsDto = new PrintingOptionsDto
            {
                Color = ColorType.Color,
                Quality = QualityType.High,
                Sides = SidesType.OneSided,
                NumberOfCopies = 1,
                Orientation = OrientationType.Portrait
            };

            var pdf = await this.GenerateProtocol2301Async(examModuleId, endExamReason);
            this.PrintingService.Print(printerDto, printingOptionsDto, "Протокол 2301", pdf);
        }

        /// <summary>
        /// Virtual, paired with PrintProtocol23Async. The exam module is looked up here only to
        /// build the folder and file name; GenerateProtocol23Async loads it again for the report
        /// body.
        /// </summary>
        public virtual async Task SaveProtocol23Async(int examModuleId, string path)
        {
            var stationInfo = await this.SettingsService.GetStationAsync();
            var examInfo = await this.ExamModulesService.GetExamModuleAsync(examModuleId);
            if (examInfo == null)
            {
                throw new InvalidOperationException($"Exam Module not found by Id {examModuleId}");
            }

            var pdf = await this.GenerateProtocol23Async(examModuleId);
            var folder = Path.Combine(path, GetReportFolder(stationInfo, examInfo));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var fileName = GetProtocol23FileName(stationInfo, examInfo);
            await File.WriteAllBytesAsync(Path.Combine(folder, fileName), pdf);
        }

        /// <summary>
        /// Validates the exam module before rendering, then writes into the same per-station,
        /// per-date folder as the other protocols.
        /// </summary>
        public async Task SaveProtocol2301Async(int examModuleId, EndExamReason endExamReason, string path)
        {
            var stationInfo = await this.SettingsService.GetStationAsync();
            var examInfo = await this.ExamModulesService.GetExamModuleAsync(examModuleId);
            if (examInfo == null)
            {
                throw new InvalidOperationException($"Exam Module not found by Id {examModuleId}");
            }

            var pdf = await this.GenerateProtocol2301Async(examModuleId, endExamReason);
            var folder = Path.Combine(path, this.GetReportFolder(stationInfo, examInfo));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var fileName = this.GetProtocol23FileName(stationInfo, examInfo);
            await File.WriteAllBytesAsync(Path.Combine(folder, fileName), pdf);
        }

        /// <summary>
        /// True when the equipment lookup maps to a non-null PrinterDto. This is the same test the
        /// 0101 and 2301 print paths use before throwing.
        /// </summary>
        public async Task<bool> CanPrintAsync()
        {
            return await GetPrinterAsync() != null;
        }

        /// <summary>
        /// All four lookups run before the exam-module null check. A missing module therefore still
        /// costs the token, station and auditorium calls before the exception.
        /// </summary>
        public async Task SaveTechReadyActAsync(int examModuleId, string path)
        {
            var tokenCert = await _tokenCertificateService.GetTokenCertificateAsync(examModuleId);
            var examModule = await ExamModulesService.GetExamModuleAsync(examModuleId);
            var station = await SettingsService.GetStationAsync();
            var auditorium = await AuditoriumService.GetSingleAuditoriumAsync(examModuleId);

            if (examModule == null)
            {
                throw new InvalidOperationException($"Exam module not found. Id = {examModuleId}");
            }

            var internetPackage = await _internetPackageService.GetByExamModuleAsync(examModuleId);
            // The act model is filled through chained Set calls, with the token certificate mapped
            // to CertificateInfo first. The model then writes its own output under path, so no
            // folder or file name is built here.
            var reportModel = (await _printProtocolFactory.CreateModel<ActPrintReport>())
                .Set(examModule)
                .Set(station)
                .Set(internetPackage)
                .Set(auditorium)
                .Set(Mapper.Map<CertificateInfo>(tokenCert));

            await reportModel.SaveToFileAsync(path);
        }

        /// <summary>
        /// Builds the print journal from the recorded finish of the Print module, the print queue,
        /// audio playback, the symmetric key and required equipment. The result is saved by the
        /// protocol model itself.
        /// </summary>
        public async Task SaveJournalAsync(int examModuleId, string path)
        {
            var finishExamInfo = await _finishExamService.GetExamProtocolAsync(examModuleId, ModuleType.Print);
            // The finish record carries the shared EndExamReason. The journal model expects the
            // Kim.Common enum, so AutoMapper converts between the two.
            var endExamReason = Mapper.Map<Kim.Common.Infrastructure.Enums.EndExamReason>(finishExamInfo.EndExamReason);

            var examModule = await ExamModulesService.GetExamModuleAsync(examModuleId);
            var station = await SettingsService.GetStationAsync();
            var auditorium = await AuditoriumService.GetSingleAuditoriumAsync(examModuleId);

            if (examModule == null)
            {
                throw new InvalidOperationException($"Exam module not found. Id = {examModuleId}");
            }

            var tokenCert = await _tokenCertificateService.GetTokenCertificateAsync(examModuleId);
            var playbackInfo = await _audioService.GetPlaybackInfoAsync(examModuleId);
            var printRequests = await _printQueueService.GetPrintKimRequestsAsync(examModuleId);
            var key = await _symmetricKeyService.GetSymmetricKeyAsync(examModuleId);

            // Only foreign-language subjects need equipment here, namely a loudspeaker. For any
            // other subject the list stays empty, and both the lookup and the check loop run over
            // no types.
            var equipmentTypes = new List<ExamManagement.Application.Contracts.Enums.EquipmentType>();
            if (examModule.SubjectType == SubjectType.Foreign)
            {
                equipmentTypes.Add(ExamManagement.Application.Contracts.Enums.EquipmentType.Loudspeaker);
            }

            var equipments = await _equipmentService.GetEquipmentAsync(equipmentTypes);
            // Each required type is checked against the returned equipment with ThrowIfNull, so a
            // foreign-subject journal cannot be saved without its loudspeaker.
            foreach (var equipmentType in equipmentTypes)
            {
                equipmentType.ThrowIfNull(equipments);
            }

            // Flattens every request's used KIMs into journal rows. Rows from non-main requests
            // count as additional prints, a missing PageCount becomes 0, and end and status dates
            // fall back to the print date when no status change was recorded. Printed maps to
            // Print, PrintError to PrintError and every other status to Other. The certificate
            // fields stay null when there is no token certificate.
            var printedKims = printRequests
                .SelectMany(i => i.UsedKims.Select(k => new StationPrintEndPrintedKims
                {
                    Name = k.KimNumber,
                    PagesCount = k.PageCount ?? 0,
                    IsAdditionalPrint = i.IsMain == false,
                    PrinterName = k.PrinterName,
                    StartPrint = k.PrintDate,
                    EndPrint = k.ChangeStatusDate ?? k.PrintDate,
                    PrintStatus = k.Status == PrintKimStatus.Printed
                        ? PrintDocumentStatus.Print
                        : k.Status == PrintKimStatus.PrintError
                            ? PrintDocumentStatus.PrintError
                            : PrintDocumentStatus.Other,
                    ContainerSerialNumber = tokenCert?.SerialNumber,
                    CertificateSubject = tokenCert?.RegNumber,
                    ContainerName = tokenCert?.ContainerName,
                    PrintStatusDate = k.ChangeStatusDate ?? k.PrintDate,
                    StatusMessage = k.Status.GetDescription()
                })).ToArray();
            var reportModel = (await _printProtocolFactory.CreateModel<PrintProtocol>())
                .Set(examModule)
                .Set(station)
                .Set(endExamReason)
                .Set(playbackInfo)
                .Set(printedKims)
                .Set(key)
                .Set(auditorium)
                .Set(equipments)
                .Set(Mapper.Map<CertificateInfo>(tokenCert));

            await reportModel.SaveToFileAsync(path);
        }

        /// <summary>
        /// Protocol 0101 needs an auditorium code unless the auditorium is a reserve one, and it
        /// needs a completed test print; either gap throws before rendering. The loudspeaker is
        /// fetched for every subject, and its model comes from IReportModelFactory rather than
        /// being built inline.
        /// </summary>
        public async Task<byte[]> GenerateProtocol0101Async(ExamModule examModule, Station station)
        {
            var auditorium = await this.AuditoriumService.GetSingleAuditoriumAsync(examModule.Id);
            if (!auditorium.Code.HasValue && !auditorium.IsReserve)
            {
                throw new InvalidOperationException("Не задан код аудитории.");
            }

            var internetPackage = await _internetPackageService.GetByExamModuleAsync(examModule.Id);
            var testPrint = await _testPrintInfoService.GetAsync(examModule.Id);
            if (testPrint == null)
            {
                throw new InvalidOperationException("Не выполена тестовая печать.");
            }

            var loudspeaker = await _equipmentService.GetEquipmentAsync(ExamManagement.Application.Contracts.Enums.EquipmentType.Loudspeaker);
            var reportModel = _reportModelFactory.CreateModel<Protocol0101ReportModel>()
                .Set(examModule)
                .Set(station)
                .Set(auditorium)
                .Set(testPrint)
                .Set(loudspeaker)
                .Set(internetPackage);

            // The model's CreateDate is also passed to GetQrData, so the timestamp printed in the
            // report and the one encoded in the QR come from the same value.
            var report = await _reportBuilder.BuildAsync(reportModel.GetModel(), _protocol0101Source);
            var qr = await GetQrData("0101", station, examModule, auditorium, reportModel.CreateDate);

            // The QR is placed with the same AddQr arguments as protocol 23; protocol 2301 uses a
            // different last argument.
            return PdfBuilder.Load(report).AddQr(qr, 3, 25, 665).ToByteArray();
        }

        /// <summary>
        /// Takes a single DateTime.Now up front so that CreateDate and the QR timestamp match.
        /// Unlike protocol 0101, a reserve auditorium without a code is rejected here too.
        /// </summary>
        protected async Task<byte[]> GenerateProtocol23Async(int examModuleId)
        {
            var now = DateTime.Now;

            var examModule = await ExamModulesService.GetExamModuleAsync(examModuleId);
            var station = await this.SettingsService.GetStationAsync();
            var auditorium = await this.AuditoriumService.GetSingleAuditoriumAsync(examModuleId);
            if (examModule == null)
            {
                throw new InvalidOperationException($"Exam module not found. Id = {examModuleId}");
            }
            if (auditorium?.Code == null)
            {
                throw new InvalidOperationException($"Не задана аудитория");
            }

            var symmetricOption = await _symmetricKeyService.GetSymmetricKeyAsync(examModuleId);

            var subjects = await SubjectSource.GetSubjectsAsync();
            // First throws when no subject matches the module's SubjectCode, so an unknown subject
            // aborts the protocol.
            var subject = subjects.First(s => s.SubjectCode == examModule.SubjectCode);

            var prints = await this._printQueueService.GetPrintKimRequestsAsync(examModuleId);
            // Lists every printer used across all requests once, sorted, joined by commas; for
            // example, KIMs printed on B, A and B give "A, B".
            var printerNames = string.Join(", ", prints
                .SelectMany(r => r.UsedKims.Select(k=>k.PrinterName))
                .Distinct()
                .OrderBy(n => n));

            // At most one main request is used: the first with IsMain set. Every other request
            // counts as an additional print.
            var mainPrint = prints.FirstOrDefault(r => r.IsMain);
            var extraPrints = prints.Where(r => r.IsMain == false).ToList();

            var mainInterval = GetInterval(mainPrint);
            var extraInterval = GetInterval(extraPrints);

            var allKims = prints.SelectMany(r => r.UsedKims).ToList();
            // Counts printed KIMs above the registered participant count, floored at zero. For
            // example, 27 printed with 25 participants gives 2, and 20 printed gives 0.
            var participantDiff = allKims.Count(p => p.Status == PrintKimStatus.Printed) - symmetricOption.ParticipantCount;
            var hightParticipants = participantDiff > 0 ? participantDiff : 0;

            // Codes are zero-padded to fixed widths: region 5 becomes "05", and station 123
            // becomes "0123". Counts use at least two digits, so 5 becomes "05" and 120 stays
            // "120".
            var reportModel = new Protocol23ReportModel
            {
                ModuleType = examModule.ModuleType.ToString(),
                ModuleName = examModule.ModuleName,
                RegionCode = $"{station.RegionCode:00}",
                MsuCode = $"{station.MsuCode:000}",
                StationCode = $"{station.StationCode:0000}",
                PositionNumber = $"{station.ComputerNumber:000}",
                AuditoriumCode = $"{auditorium.Code:0000}",
                IsReserve = examModule.IsReserve,                
                SubjectCode = $"{subject.SubjectCode:00}",
                SubjectName = subject.SubjectName.ToUpper(),
                ExamDate = $"{examModule.ExamDate:ddMMyyyy}",
                Reason = Kim.Common.Infrastructure.Enums.EndExamReason.Usual,
                ParticipantCount = $"{symmetricOption.ParticipantCount:00}",
                KeyUploadTime = $"{symmetricOption.LoadDate:HH:mm}",
                IsScanAllowed = false,
                PrintersNames = printerNames,
                StartPrintTime = $"{mainInterval.StartTime:hh\\:mm}",
                EndPrintTime = $"{mainInterval.EndTime:hh\\:mm}",
                StartAdditionalPrintTime = extraInterval.StartTime != null ? $"{extraInterval.StartTime:hh\\:mm}" : new string(' ', 5),
                EndAdditionalPrintTime = extraInterval.EndTime != null ? $"{extraInterval.EndTime:hh\\:mm}" : new string(' ', 5),
                ShowReservePacks = false,
                ProcessedKimsCount = $"{allKims.Count:00}",
                UsedCount = $"{allKims.Count(k => k.Status == PrintKimStatus.Printed):00}",
                KimsDefectedCount = $"{allKims.Count(k => k.Status == PrintKimStatus.Damaged):00}",
                KimsDamagedCount = $"{allKims.Count(k => k.Status == PrintKimStatus.NotMatch):00}",
                KimsOtherCount = $"{allKims.Count(k => k.Status == PrintKimStatus.Other):00}",
                NotPrintedKimsCount = $"{allKims.Count(k => k.Status == PrintKimStatus.Rejected):00}",
                HightParticipantCount = $"{hightParticipants:00}",
                AllKims = ToReportItems(allKims),
                IsEge = ConfigService.ExamType == ExamType.Ege,
                CreateDate = $"{now:dd.MM.yyyy HH:mm:ss}"
            };

            // QR form code is "2300", stamped with the same now as CreateDate.
            var report = await _reportBuilder.BuildAsync(reportModel, _protocol23Source);
            var qr = await GetQrData("2300", station, examModule, auditorium, now);


            return PdfBuilder.Load(report).AddQr(qr, 3, 25, 665).ToByteArray();
        }

        /// <summary>
        /// Protocol 2301 reads the subject code and name straight from the exam module, although
        /// GetQrData still resolves the subject through SubjectSource. A missing auditorium code
        /// becomes four spaces instead of an error.
        /// </summary>
        private async Task<byte[]> GenerateProtocol2301Async(int examModuleId, EndExamReason endExamReason)
        {
            var now = DateTime.Now;
            var examModule = await ExamModulesService.GetExamModuleAsync(examModuleId);
            var station = await SettingsService.GetStationAsync();
            var auditorium = await this.AuditoriumService.GetSingleAuditoriumAsync(examModuleId);
            if (examModule == null)
            {
                throw new InvalidOperationException($"Exam module not found. Id = {examModuleId}");
            }

            var reason = Mapper.Map<Kim.Common.Infrastructure.Enums.EndExamReason>(endExamReason);
            var auditoriumCode = auditorium.Code != null ? $"{auditorium.Code:0000}" : new string(' ', 4);
            var reportModel = new Protocol2301ReportModel
            {
                ModuleType = $"{examModule.ModuleType}",
                ModuleName = examModule.ModuleName,
                RegionCode = $"{station.RegionCode:00}",
                MsuCode = $"{station.MsuCode:000}",
                StationCode = $"{station.StationCode:0000}",
                PositionNumber = $"{station.ComputerNumber:000}",
                AuditoriumCode = auditoriumCode,
                IsReserve = examModule.IsReserve,
                SubjectCode = $"{examModule.SubjectCode:00}",
                SubjectName = examModule.SubjectName.ToUpper(),
                ExamDate = $"{examModule.ExamDate:ddMMyyyy}",
                IsEge = ConfigService.ExamType == ExamType.Ege,
                Reason = reason,
                CreateDate = $"{now:dd.MM.yyyy HH:mm:ss}"
            };

            var report = await _reportBuilder.BuildAsync(reportModel, _protocol2301Source);
            var qr = await GetQrData("2301", station, examModule, auditorium, now);

            return PdfBuilder.Load(report).AddQr(qr, 3, 25, 680).ToByteArray();
        }

        /// <summary>
        /// Builds a digit string. It starts with the form code, then 1 for Foreign or ForeignOral
        /// blank sets (else 0), then literal 0101 and the exam date as MMdd. Next come the subject
        /// (2 digits), region (2), station (4), auditorium (4, 0 when unset), a literal 0, and the
        /// time as MMddHH. For example, form 2300, non-foreign subject 2, region 5, station 123 and
        /// auditorium 45 give 23000 0101 MMdd 02 05 0123 0045 0 MMddHH, without spaces.
        /// </summary>
        private async Task<string> GetQrData(string formCode, Station station, ExamModule examModule, Auditorium auditorium, DateTime now)
        {
            var subject = (await SubjectSource.GetSubjectsAsync()).First(s => s.SubjectCode == examModule.SubjectCode);
            var lang = subject.BlankSetType == BlankSetType.Foreign || subject.BlankSetType == BlankSetType.ForeignOral ? "1" : "0";
            return $"{formCode}{lang}0101{examModule.ExamDate:MMdd}{examModule.SubjectCode:00}{station.RegionCode:00}{station.StationCode:0000}{auditorium.Code.GetValueOrDefault():0000}0{now:MMddHH}";
        }

        /// <summary>
        /// Maps the printer equipment record to a PrinterDto. CanPrintAsync and the 0101 and 2301
        /// print paths treat a null result as no printer configured.
        /// </summary>
        protected async Task<PrinterDto> GetPrinterAsync()
        {
            var printer = await _equipmentService.GetEquipmentAsync(ExamManagement.Application.Contracts.Enums.EquipmentType.Printer);
            return Mapper.Map<PrinterDto>(printer);
        }

        /// <summary>
        /// Start and end of a print run as times of day. A null value tells GetInterval callers to
        /// render blanks instead of a time.
        /// </summary>
        private class Interval
        {
            public TimeSpan? StartTime { get; set; }
            public TimeSpan? EndTime { get; set; }
        }

        /// <summary>
        /// For the main request. Both ends default to zero, so a missing main request yields 00:00.
        /// Otherwise the start is the request time and the end is the completion time. Without a
        /// completion time, the end is the status change (or print time) of the latest-printed KIM;
        /// First then requires at least one used KIM.
        /// </summary>
        private Interval GetInterval(PrintKimRequest request)
        {
            var interval = new Interval
            {
                StartTime = TimeSpan.Zero,
                EndTime = TimeSpan.Zero,
            };

            if (request != null)
            {
                interval.StartTime = request.RequestDate.TimeOfDay;
                if (request.CompleteDate != null)
                {
                    interval.EndTime = request.CompleteDate.Value.TimeOfDay;
                }
                else
                {
                    var last = request.UsedKims.OrderByDescending(k => k.PrintDate).First();
                    interval.EndTime = (last.ChangeStatusDate ?? last.PrintDate).TimeOfDay;
                }
            }

            return interval;
        }

        /// <summary>
        /// For additional requests. With none, both ends stay null. Otherwise the start is the
        /// earliest request time. The end comes from the latest request by RequestDate that has a
        /// completion time or any KIM: its completion time, else the latest KIM print time, without
        /// the status-change fallback of the single-request overload.
        /// </summary>
        private Interval GetInterval(IReadOnlyCollection<PrintKimRequest> requests)
        {
            var interval = new Interval
            {
                StartTime = default,
                EndTime = default,
            };

            if (requests.Any())
            {
                interval.StartTime = requests.OrderBy(r => r.RequestDate).First().RequestDate.TimeOfDay;
                var lastRequest = requests.OrderBy(r => r.RequestDate)
                    .LastOrDefault(r => r.CompleteDate.HasValue || r.UsedKims.Any());

                if (lastRequest != null)
                {
                    interval.EndTime = lastRequest.CompleteDate?.TimeOfDay
                        ?? lastRequest.UsedKims.OrderByDescending(k => k.PrintDate).First().PrintDate.TimeOfDay;
                }
                else
                {
                    // No request has a completion time or a used KIM, so the run is shown as zero
                    // length, ending at its start.
                    interval.EndTime = interval.StartTime;
                }
            }

            return interval;
        }

        /// <summary>
        /// Turns KIMs into report rows in list order. Only Printed KIMs have an empty IsBad; every
        /// other status shows "-". StartTr and EndTr group rows four at a time: with six KIMs,
        /// StartTr is set at positions 0 and 4 and EndTr at position 3. IndexOf returns the first
        /// equal element, so a KIM appearing twice takes the position of its first occurrence.
        /// </summary>
        private List<PrintedKimItemReport> ToReportItems(List<KimPrintInfo> usedKims)
        {
            var result = new List<PrintedKimItemReport>();
            usedKims.ForEach(i =>
            {
                result.Add(new PrintedKimItemReport
                {
                    KimName = i.KimNumber,
                    IsBad = i.Status == PrintKimStatus.Printed ? string.Empty : "-",
                    TimePrint = $"{i.PrintDate:HH:mm:ss}",
                    StartTr = usedKims.IndexOf(i) % 4 == 0,
                    EndTr = usedKims.IndexOf(i) % 4 == 3,
                });
            });

            return result;
        }

        /// <summary>
        /// The auditorium suffix is dropped for reserve modules, which instead get the "_Резерв"
        /// suffix. Substring(0, 3) requires a subject name of at least three characters. For
        /// example, region 5, station 123, subject 2 "Физика", auditorium 45 and computer 1 give
        /// PROTOCOL_PRINT_{prefix}_05_0123_yyyyMMdd_02-ФИЗ_0045_001.pdf.
        /// </summary>
        private string GetProtocol0101FileName(Station station, ExamModule examModule)
        {
            var auditoriumText = examModule.IsReserve ? string.Empty : $"_{examModule.AuditoriumCode:0000}";
            return $"PROTOCOL_PRINT_{this.ConfigService.ReportPrefix}_{station.RegionCode:00}_{station.StationCode:0000}_{examModule.ExamDate:yyyyMMdd}_{examModule.SubjectCode:00}-{examModule.SubjectName.Substring(0, 3).ToUpper()}{auditoriumText}_{station.ComputerNumber:000}{(examModule.IsReserve ? "_Резерв" : "")}.pdf";
        }

        /// <summary>
        /// Same layout with a PROTOCOL_PRINT_END prefix. Here the auditorium suffix depends only on
        /// AuditoriumCode being set, so a reserve module with a code carries both the code and
        /// "_Резерв".
        /// </summary>
        protected string GetProtocol23FileName(Station station, ExamModule examModule)
        {
            var auditoriumText = examModule.AuditoriumCode == null ? string.Empty : $"_{examModule.AuditoriumCode:0000}";
            return $"PROTOCOL_PRINT_END_{this.ConfigService.ReportPrefix}_{station.RegionCode:00}_{station.StationCode:0000}_{examModule.ExamDate:yyyyMMdd}_{examModule.SubjectCode:00}-{examModule.SubjectName.Substring(0, 3).ToUpper()}{auditoriumText}_{station.ComputerNumber:000}{(examModule.IsReserve ? "_Резерв" : "")}.pdf";
        }

        /// <summary>
        /// Virtual, relative to the caller's path: PPE_Export_{prefix} containing
        /// {region}_{station}_{yyyyMMdd}. For example, region 5 and station 123 give
        /// PPE_Export_{prefix}/05_0123_ followed by the exam date. Every protocol of one station
        /// and exam date shares this folder.
        /// </summary>
        protected virtual string GetReportFolder(Station station, ExamModule examModule)
        {
            return Path.Combine("PPE_Export_" + this.ConfigService.ReportPrefix, $"{station.RegionCode:00}_{station.StationCode:0000}_{examModule.ExamDate:yyyyMMdd}");
        }
    }
}
