/*
 * Exports the answer sets of an exam module. It can list started sets with their hash and answer
 * count, or write each started set as an encrypted XML file under a drive path. Exam details from
 * the station, module and auditorium are merged into one ExamInfo, which names both the folder and
 * each file. SaveToEncryptFile builds every encrypted payload in memory first, then writes them
 * through IFileSaver. Only after all writes does it save the file name, size and time to the
 * database, so a failed write leaves those fields unsaved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMapper;
using ExamManagement.Application.Contracts.Services;
using Kege.Application.Contracts.Models;
using Kege.Application.Contracts.Services;
using Kege.Domain.Shared.Entities;
using Kege.Domain.Shared.Extensions;
using Kege.Domain.Shared.Models.Export;
using Kege.Ef;
using Kim.Serializer;
using Kim.Serializer.SimpleDecrypt;
using Microsoft.EntityFrameworkCore;
using Repository.Ef;
using Shared.Application.Contracts.Services;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Kege.Application.Services
{
    internal class KegeExportService : IExportService
    {
        private readonly IRepository<KegeDbContext> _repository;
        private readonly ISettingsService _settingsService;
        private readonly IExamModulesService _examModulesService;
        private readonly IAuditoriumService _auditoriumService;
        private readonly IMapper _mapper;
        private readonly IComputerInfoService _computerInfoService;
        private readonly ISoftwareVersionService _softwareVersionService;

        private readonly IFileSaver _fileSaver;

        public KegeExportService(IRepository<KegeDbContext> repository, ISettingsService settingsService,
            IExamModulesService examModulesService, IAuditoriumService auditoriumService, IMapper mapper,
            IComputerInfoService computerInfoService, ISoftwareVersionService softwareVersionService, IFileSaver fileSaver)
        {
            _repository = repository;
            _settingsService = settingsService;
            _examModulesService = examModulesService;
            _auditoriumService = auditoriumService;
            _mapper = mapper;
            _computerInfoService = computerInfoService;
            _softwareVersionService = softwareVersionService;
            _fileSaver = fileSaver;
        }

        public async Task<List<KegeExamExportItem>> GetListAsync(int examModuleId)
        {
            // Only sets with a StartExamDate are included. Tasks come with their answers and
            // answer structure because the hash and the count below read them.
            var kims = await _repository.ExecuteAsync(async ctx => await ctx.KegeKims
                .Where(k => k.ExamModuleId == examModuleId && k.StartExamDate != null)
                .Include(k => k.KegeTasks)
                .ThenInclude(t => t.KegeAnswers)
                .Include(k => k.KegeTasks)
                .ThenInclude(t => t.AnswerStructure)
                .ToListAsync()
            );

           // The hash is computed over tasks sorted by Number, so the same answers always hash the
           // same way. AnswerCount counts tasks with at least one answer, e.g. 27 tasks with 20
           // answered gives 20.
           return kims
                .Select(i => new KegeExamExportItem
                {
                    BrNumber = i.BrNumber,
                    KimNumber = i.KimNumber,
                    EndExamDateTime = i.FinishExamDate,
                    HashSum = i.KegeTasks.OrderBy(t => t.Number).ToList().GetAnswersHash(i.KimNumber),
                    AnswerCount = i.KegeTasks.Count(task => task.KegeAnswers.Any()),
                    SaveDateTime = i.SaveDateTime
                })
                .ToList();
        }

        public async Task SaveToEncryptFile(int examModuleId, string drivePath)
        {
            // Read once so every set saved in this run gets the same SaveDateTime.
            var now = DateTime.Now;
            var examInfo = await GetExamInfo(examModuleId);
            string examFolder = GetAnswerFolder(examInfo, drivePath);
            var version = _softwareVersionService.Get().Version;

            var computerHash = await _computerInfoService.GetComputerUniqueHashAsync();

            var kims = await _repository.ExecuteAsync(async ctx => await ctx.KegeKims
                .Where(k => k.ExamModuleId == examModuleId && k.StartExamDate != null)
                .Include(k => k.KegeTasks)
                .ThenInclude(t => t.KegeAnswers)
                .Include(k => k.KegeTasks)
                .ThenInclude(t => t.AnswerStructure)
                .ToListAsync()
            );

            var exportPairs = new Dictionary<string, byte[]>();
            foreach (var kim in kims)
            {
                // Tasks are sorted by Number and answers by Row then Column so the serialized XML
                // has a fixed order. The loaded entities are changed in place.
                kim.KegeTasks = kim.KegeTasks
                    .OrderBy(t => t.Number)
                    .Select(t =>
                    {
                        t.KegeAnswers = t.KegeAnswers.OrderBy(a => a.Row).ThenBy(a => a.Column).ToList();
                        return t;
                    }).ToList();

                // For example, auditorium 12 and computer 5 give 0012_005_ followed by the set's
                // KimNumber.
                var fileName = GetAnswerFileName(examInfo, kim);
                var filePath = Path.Combine(examFolder, fileName);

                using var ms = new MemoryStream();
                var workstationExam = new WorkstationExam(examInfo, kim, computerHash, version);
                // UTF-16 little-endian with no byte order mark, indented, with no XML declaration.
                var settings = new XmlWriterSettings
                {
                    Encoding = new UnicodeEncoding(false, false),
                    Indent = true,
                    OmitXmlDeclaration = true
                };
                Serializer.XSerializer.Serialize(workstationExam, settings, ms);
                // The stream is rewound to its start after serialization, before it is passed to
                // Encrypt.
                ms.Position = 0;

                var fileBytes = ms.Encrypt();
                // Keyed by full path, so two sets with the same file name keep only the later
                // payload.
                exportPairs[filePath] = fileBytes;

                kim.SaveFileName = fileName;
                // Size in kilobytes, rounded with Math.Round's default to-even rule. 1536 bytes
                // (1.5) becomes 2, and 2560 bytes (2.5) also becomes 2.
                kim.SaveFileSize = (int)Math.Round(fileBytes.Length / 1024d);
                kim.SaveDateTime = now;
            }

            foreach (var (filePath, fileBytes) in exportPairs)
            {
                await _fileSaver.SaveAsync(filePath, fileBytes);
            }

            // Runs only after every file has been written, which persists the save fields set in
            // the loop.
            await _repository.ExecuteAsync(async (KegeDbContext ctx) => await ctx.SaveChangesAsync());
        }

        /// <summary>
        /// True once any set of the module has a StartExamDate.
        /// </summary>
        public async Task<bool> IsUsedAsync(int examModuleId)
        {
            return await _repository.ExecuteAsync(ctx =>
                ctx.KegeKims.AnyAsync(k => k.ExamModuleId == examModuleId && k.StartExamDate != null));
        }

        /// <summary>
        /// The station and auditorium are fetched before the module null check. The maps run in
        /// order station, module, auditorium, so each later map overwrites any fields it also sets.
        /// </summary>
        private async Task<ExamInfo> GetExamInfo(int examModuleId)
        {
            var examModule = await _examModulesService.GetExamModuleAsync(examModuleId);

            var station = await _settingsService.GetStationAsync();
            var auditorium = await _auditoriumService.GetSingleAuditoriumAsync(examModuleId, false);

            if (examModule == null)
            {
                throw new InvalidOperationException($"Модуль не найден. Id = {examModuleId}");
            }
            var examInfo = _mapper.Map<ExamInfo>(station);
            examInfo = _mapper.Map(examModule, examInfo);
            examInfo = _mapper.Map(auditorium, examInfo);
            return examInfo;
        }

        /// <summary>
        /// For example, region 7, subject 2, station 45 and auditorium 12 give
        /// drivePath/KEGE_exam/07-02-&lt;yyyyMMdd&gt;-0045-0012. The padding formats set a minimum
        /// width and do not cut longer codes.
        /// </summary>
        private string GetAnswerFolder(ExamInfo examInfo, string drivePath)
        {
            var parts = new List<string>
            {
                drivePath,
                "KEGE_exam",
                $"{examInfo.RegionCode:00}-{examInfo.SubjectCode:00}-{examInfo.ExamDate:yyyyMMdd}-{examInfo.StationCode:0000}-{examInfo.AuditoriumCode:0000}"
            };

            return Path.Combine(parts.ToArray());
        }

        private string GetAnswerFileName(ExamInfo examInfo, KegeKim kim)
        {
            return $"{examInfo.AuditoriumCode:0000}_{examInfo.ComputerNumber:000}_{kim.KimNumber}";
        }
    }
}
