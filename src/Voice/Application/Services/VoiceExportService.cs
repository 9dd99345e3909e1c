/*
 * Exports an exam module's recorded voice answers to a removable folder tree and marks them as
 * saved. GetAndPrepareVoiceKimsAsync loads every non-"tech_kim" KIM with its records and files,
 * converting WebM to Ogg where no Ogg exists and storing the result. ExportAsync then writes each
 * Ogg under exam/<composite key>, builds an Exam header with a log and per-person records,
 * encrypts it to header.xd, and stamps SaveDateTime. CheckExistingAnswers and
 * VerifyAnswersIntegrity inspect the same composite-key folder beforehand, the latter comparing
 * SHA-256 hashes against a decrypted existing header. TechExportAsync writes decrypted "tech_kim"
 * recordings, and GetListAsync summarises answers per KIM.
 */
using System.Globalization;
using AutoMapper;
using Data.Transfer.Enities;
using ExamManagement.Application.Contracts.Services;
using ExamManagement.Domain.Shared.Models;
using Kim.Entities;
using Kim.Extension;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Repository.Ef;
using Shared.Application.Contracts.Services;
using Shared.Domain.Extensions;
using System.IO.Compression;
using Voice.Application.Contracts.Models;
using Voice.Application.Contracts.Services;
using Voice.Domain.Shared.Entities;
using Voice.Domain.Shared.Enums;
using Voice.Domain.Shared.Models.Export;
using Voice.Domain.Shared.Services;
using Voice.Ef;
using Auditorium = ExamManagement.Application.Contracts.Models.Auditorium;
using ExamModule = ExamManagement.Application.Contracts.Models.ExamModule;
using LogItem = Voice.Domain.Shared.Models.Export.LogItem;
using LogLevel = Voice.Domain.Shared.Enums.LogLevel;
using Station = ExamManagement.Application.Contracts.Models.Station;

namespace Voice.Application.Services;

/// <summary>
/// Export service for voice answers; every public method works on one exam module id, and the
/// export methods also take a target root path.
/// </summary>
internal class VoiceExportService : IVoiceExportService
{
    private readonly IAudioDecoder _audioDecoder;
    private readonly IAudioEncoder _audioEncoder;
    private readonly IAuditoriumService _auditoriumService;
    private readonly IExamModulesService _examModulesService;
    /// <summary>
    /// SaveAsync returns a hash of what was written, which ExportAsync compares with the MD5 of the
    /// source bytes.
    /// </summary>
    private readonly IFileSaver _fileSaver;
    private readonly IHeaderCryptoService _headerCryptoService;
    private readonly ILogger<VoiceExportService> _logger;
    private readonly IMapper _mapper;
    /// <summary>
    /// Each ExecuteAsync call runs its delegate against a VoiceDbContext and returns the delegate's
    /// result.
    /// </summary>
    private readonly IRepository<VoiceDbContext> _repository;
    private readonly ISettingsService _settingsService;

    public VoiceExportService(
        ISettingsService settingsService,
        IExamModulesService examModulesService,
        IAuditoriumService auditoriumService,
        IHeaderCryptoService headerCryptoService,
        IAudioEncoder audioEncoder,
        IAudioDecoder audioDecoder,
        IFileSaver fileSaver,
        IRepository<VoiceDbContext> repository,
        IMapper mapper,
        ILogger<VoiceExportService> logger
    )
    {
        _settingsService = settingsService;
        _examModulesService = examModulesService;
        _auditoriumService = auditoriumService;
        _headerCryptoService = headerCryptoService;
        _audioEncoder = audioEncoder;
        _audioDecoder = audioDecoder;
        _fileSaver = fileSaver;
        _repository = repository;
        _mapper = mapper;
        _logger = logger;
    }

    /// <summary>
    /// True when the module has at least one participant KIM; the "tech_kim" technical KIM does not
    /// count.
    /// </summary>
    public async Task<bool> IsUsedAsync(int examModuleId)
    {
        return await _repository.ExecuteAsync(async ctx =>
            await ctx.VoiceKims
                .Include(k => k.VoiceRecords)
                .Where(k => k.ExamModuleId == examModuleId)
                .Where(k => k.KimNumber != "tech_kim")
                .AnyAsync());
    }

    /// <summary>
    /// Builds one summary row per non-technical KIM, counting only records of type AnswerRecord.
    /// </summary>
    public async Task<List<VoiceExamExportItem>> GetListAsync(int examModuleId)
    {
        return await _repository.ExecuteAsync(async ctx =>
        {
            var works = await ctx.VoiceKims
                .Include(k => k.VoiceRecords)
                .Where(k => k.ExamModuleId == examModuleId)
                .Where(k => k.KimNumber != "tech_kim")
                .ToListAsync();

            // Works on the already-loaded list, so the LINQ below runs in memory and not in the
            // database.
            return works.Select(static i =>
                {
                    var records = i.VoiceRecords
                        .Where(static r => r.RecordType == RecordType.AnswerRecord)
                        .ToList();

                    // EndExamDateTime falls back to the latest answer EndTime and stays null when
                    // there are no answers. TotalAnswerDuration sums fractional seconds before
                    // truncating once, e.g. 12.6 s + 30.7 s = 43.3 s gives 43.
                    return new VoiceExamExportItem
                    {
                        BrNumber = i.BrNumber,
                        KimNumber = i.KimNumber,
                        EndExamDateTime = i.EndExamDateTime ?? (records.Any() ? records.Max(static a => a.EndTime) : null),
                        AnswerCount = records.Count,
                        TotalAnswerDuration = records.Any() ? (int)records.Sum(static a => (a.EndTime - a.StartTime).TotalSeconds) : 0,
                        SaveDateTime = i.SaveDateTime
                    };
                })
                .ToList();
        });
    }

    /// <summary>
    /// Writes audio files and header, then stamps SaveDateTime. If any written file's hash differs,
    /// it copies everything to a "broken" folder and throws instead of stamping.
    /// </summary>
    public async Task ExportAsync(int examModuleId, string path)
    {
        var station = await _settingsService.GetStationAsync();
        var examModule = await _examModulesService.GetExamModuleAsync(examModuleId);
        var auditorium = await _auditoriumService.GetSingleAuditoriumAsync(examModuleId, false);
        // Also converts and stores missing Ogg files, so the export sees freshly converted records
        // too.
        var works = await GetAndPrepareVoiceKimsAsync(examModuleId);

        var di = new DirectoryInfo(path);
        // The last segment is the composite key shared by every method here. Region 7 gives "07",
        // station 12 gives "0012", and computer 5 gives "005", with the exam date as yyyyMMdd.
        var folders = new List<string>
        {
            di.FullName, "exam",
            $"{station.RegionCode:00}-{examModule?.SubjectCode:00}-{examModule?.ExamDate:yyyyMMdd}-{station.StationCode:0000}-{auditorium?.Code:0000}-{station.ComputerNumber:000}"
        };
        var targetDir = Path.Combine(folders.ToArray());
        if (!Directory.Exists(targetDir))
        {
            Directory.CreateDirectory(targetDir);
        }

        // Set on any mismatch but checked only after all files and the header are written, so one
        // bad file does not stop the rest.
        var hasHashErrors = false;

        foreach (var work in works)
        {
            foreach (var record in work.VoiceRecords)
            {
                // Only the first Ogg file counts; records without one are logged and get no file,
                // though they still appear in the log built below.
                var audioFile = record.Files.OfType<OggFile>().FirstOrDefault();

                if (audioFile == null)
                {
                    _logger.LogError("Отстутсуют аудио файлы для номера КИМ {KimNumber} задание {TaskNumber}.",
                        work.KimNumber, record.TaskNumber);
                    continue;
                }

                var fileHash = audioFile.Data.GetMd5Hash();
                // The name is KimNumber_TaskNumber.audio, e.g. KIM "1234", task 2 gives
                // "1234_2.audio". The header Record.FileName repeats this pattern.
                var targetFile = Path.Combine(targetDir, $"{work.KimNumber}_{record.TaskNumber}.audio");
                var savedFileHash = await _fileSaver.SaveAsync(targetFile, audioFile.Data);
                if (fileHash != savedFileHash)
                {
                    hasHashErrors = true;
                }
            }
        }

        // Each record yields two log entries, both timed at StartTime, with records ordered by
        // TaskNumber within each KIM.
        var log = works.SelectMany(k => k.VoiceRecords.OrderBy(r => r.TaskNumber).SelectMany(r =>
        {
            return new List<LogItem>
            {
                new()
                {
                    // GetDuration is printed as hh:mm:ss, so a 95-second answer shows 00:01:35.
                    // The second entry formats StartTime with the invariant culture so the text
                    // does not depend on the station's locale.
                    Time = r.StartTime, LogLevel = LogLevel.Information, State = VoiceKimState.ANSWER,
                    Message =
                        $"Record('{r.VoiceKim.KimNumber}', '{r.VoiceKim.VariantNumber}', False, {r.TaskNumber}, {GetDuration(r):hh\\:mm\\:ss})"
                },
                new()
                {
                    Time = r.StartTime, LogLevel = LogLevel.Information, State = VoiceKimState.NONE,
                    Message =
                        $"AddRecord('{r.VoiceKim.KimNumber}', '{r.VoiceKim.VariantNumber}', False, {r.TaskNumber}, {r.StartTime.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture)})"
                }
            };
        })).ToList();

        // Codes use the same zero-padded widths as the folder name.
        var exam = new Exam
        {
            Region = $"{station.RegionCode:00}",
            ComputerNumber = $"{station.ComputerNumber:000}",
            StationCode = $"{station.StationCode:0000}",
            AuditoirumCode = $"{auditorium.Code:0000}",
            ExamDate = examModule.ExamDate,
            SubjectName = examModule.SubjectName,
            SubjectCode = $"{examModule.SubjectCode:00}",
            Restored = false,
            Tag = string.Empty,
            Log = log
        };

        // One Person per KIM, including KIMs whose records all lack Ogg (their Records list is
        // empty).
        exam.Persons.AddRange(works.Select(k => new Person
        {
            KimNumber = k.KimNumber,
            Special = examModule.IsOvz,
            VariantNumber = k.VariantNumber,
            Records = k.VoiceRecords
                .Where(r => r.Files.OfType<OggFile>().Any())
                .Select(r =>
                {
                    // Safe to take First here because the Where above kept only records that have
                    // an Ogg file.
                    var voiceFile = r.Files.OfType<OggFile>().First();
                    // This SHA-256 is what VerifyAnswersIntegrity later compares against, matching
                    // records by Id.
                    var hash = voiceFile.Data.GetSHA256Hash();
                    var recName = $"{k.KimNumber}_{r.TaskNumber}.audio";
                    var hashList = voiceFile.Data.MakeHashList();
                    // Negative durations clamp to zero. With the fixed 44100 rate, 95.8 s
                    // truncates to 95 and gives 4,189,500 samples.
                    var durationSeconds = (int)Math.Max((r.EndTime - r.StartTime).TotalSeconds, 0);
                    var rate = 44100;

                    // Id holds TaskNumber and is the key used to find this record in a later
                    // integrity check.
                    return new Record
                    {
                        Id = r.TaskNumber,
                        FileName = recName,
                        Hash = hash,
                        StartTime = r.StartTime,
                        PhotoNumber = r.PhotoNumber,
                        VolumeAvg = 0,
                        VolumeMax = 0,
                        Bps = 4,
                        Channels = 1,
                        Rate = rate,
                        Samples = durationSeconds * rate,
                        Tag = String.Empty,
                        HashList = null,
                    };
                })
                .OrderBy(r => r.Id).ToList()
        }));

        // The header is encrypted into memory first so the same bytes can be written twice, to the
        // exam folder and, on failure, to the broken folder.
        using var memoryStream = new MemoryStream();

        await _headerCryptoService.EncryptAsync(exam, memoryStream);
        var encryptedHeader = memoryStream.ToArray();
        await _fileSaver.SaveAsync(Path.Combine(targetDir, "header.xd"), encryptedHeader);

        if (hasHashErrors)
        {
            // Mirrors the exam folder name under path/broken. It is written with the same audio
            // and header so the data is not lost.
            var brokenTargetDir = Path.Combine(di.FullName, "broken",
                $"{station.RegionCode:00}-{examModule.SubjectCode:00}-{examModule.ExamDate:yyyyMMdd}-{station.StationCode:0000}-{auditorium.Code:0000}-{station.ComputerNumber:000}");

            foreach (var work in works)
            {
                foreach (var record in work.VoiceRecords)
                {
                    // Same first-Ogg selection as the main loop; records without Ogg are skipped
                    // again.
                    var audioFile = record.Files.FirstOrDefault(f => f is OggFile);
                    if (audioFile == null)
                    {
                        continue;
                    }
                    
                    var recName = $"{work.KimNumber}_{record.TaskNumber}.audio";

                    var targetFile = Path.Combine(brokenTargetDir, recName);

                    await _fileSaver.SaveAsync(targetFile, audioFile.Data);
                }
            }

            await _fileSaver.SaveAsync(Path.Combine(brokenTargetDir, "header.xd"), encryptedHeader);

            // Throwing here skips the SaveDateTime update below, so a failed export is not
            // recorded as saved.
            throw new InvalidOperationException(
                "Ошибка сохранения. \nУбедитесь в достаточности свободного места и наличии прав для записи, или используйте другой диск");
        }

        // The works were loaded without tracking, so each KIM is fetched again by Id to get a
        // tracked entity. All of them share one timestamp and one SaveChanges.
        await _repository.ExecuteAsync(async ctx =>
        {
            // Local time, not UTC.
            var now = DateTime.Now;
            foreach (var work in works)
            {
                var k = await ctx.VoiceKims.FindAsync(work.Id);
                if (k != null)
                {
                    k.SaveDateTime = now;
                }
            }

            await ctx.SaveChangesAsync();
        });
    }

    /// <summary>
    /// Only reports whether the composite-key folder already exists under path/exam. When the
    /// lookups succeed, CanExport is true and ErrorMessage carries the status word EXISTS or
    /// NOT_FOUND.
    /// </summary>
    public async Task<CheckRecordResult> CheckExistingAnswers(int examModuleId, string path)
    {
        try
        {
            var station = await _settingsService.GetStationAsync();
            var auditorium = await _auditoriumService.GetSingleAuditoriumAsync(examModuleId, false);
            var examModule = await _examModulesService.GetExamModuleAsync(examModuleId) ??
                             throw new InvalidOperationException("Не удалось найти модуль");

            var examFolder = $"{station.RegionCode:00}-{examModule.SubjectCode:00}-{examModule.ExamDate:yyyyMMdd}-{station.StationCode:0000}-{auditorium.Code:0000}-{station.ComputerNumber:000}";
            var exists = Directory.Exists(Path.Combine(path, "exam", examFolder));

            return new CheckRecordResult()
            {
                CanExport = true,
                ErrorMessage = exists ? "EXISTS" : "NOT_FOUND"
            };
        }
        catch (Exception e)
        {
            // Any failure, including a missing module, becomes CanExport false with the exception
            // text.
            return new CheckRecordResult()
            {
                CanExport = false,
                ErrorMessage = e.Message
            };
        }
    }

    /// <summary>
    /// Проверяет, есть ли в выбранном каталоге сохранённые ответы по данному ИЭ.
    /// По соглашению утилиты записи, конкретная каталог с ответами имеет опеределённое имя - составной ключ
    /// </summary>
    public async Task<CheckRecordResult> VerifyAnswersIntegrity(int examModuleId, string path)
    {
        try
        {
            // This check also converts and stores missing Ogg files as a side effect of preparing
            // the data.
            var works = await GetAndPrepareVoiceKimsAsync(examModuleId);

            // Проверяем, остались ли записи с WebM, но без OGG файлов; ответы на диске сверяются всё равно
            CheckRecordResult? unprocessed = null;
            // After preparation, a record with WebM but still no Ogg means its conversion failed.
            if (works.SelectMany(w => w.VoiceRecords)
                     .Any(rec => rec.Files.Any(f => f is WebmFile) && 
                                 !rec.Files.Any(f => f is OggFile)))
            {
                // This warning is returned only when no header exists on disk. Otherwise the same
                // records raise hasWarnings in the loop below, because they have no Ogg.
                unprocessed = new CheckRecordResult() { CanExport = true, HasWarnings = true,
                    ErrorMessage = "Обнаружены необработанные ответы участников экзамена. Не все ответы будут сохранены" };
            }

            // 1. Получаем параметры текущей станции и аудитории
            var station = await _settingsService.GetStationAsync();
            var auditorium = await _auditoriumService.GetSingleAuditoriumAsync(examModuleId, false);
            var examModule = await _examModulesService.GetExamModuleAsync(examModuleId);

            // 2. Формируем имя папки и путь к заголовку
            var examFolder = $"{station.RegionCode:00}-{examModule!.SubjectCode:00}-{examModule.ExamDate:yyyyMMdd}-{station.StationCode:0000}-{auditorium!.Code:0000}-{station.ComputerNumber:000}";
            var headerPath = Path.Combine(path, "exam", examFolder, "header.xd");

            // Without a header there is nothing to compare against, so export may proceed.
            if (!File.Exists(headerPath))
            {
                // Папки с заголовком нет – существующих ответов нет.
                return unprocessed ?? new CheckRecordResult() { CanExport = true };
            }

            // 3. Читаем и декриптуем заголовок
            Exam? diskExam = null;
            // Only InvalidOperationException is absorbed; diskExam stays null, so every record
            // below is treated as new. Other decrypt errors reach the outer catch.
            try
            {
                diskExam = await _headerCryptoService.DecryptAsync(headerPath);
            }
            catch (InvalidOperationException)
            {
                _logger.LogWarning("Не удалось прочитать файл " + headerPath + ". Будут перезаписаны все ответы.");
                // Заголовок повреждён – считаем, что проверить невозможно.
            }

            // 4. Проверяем каждый ответ на диске
            var hasWarnings = false;

            // Matches KIMs by KimNumber (first match) and records by Id equal to TaskNumber, the
            // same keys ExportAsync writes into the header.
            foreach (var work in works)
            {
                // Находим соответствующего человека в заголовке по KimNumber.
                var personOnDisk = diskExam?.Persons.FirstOrDefault(p => p.KimNumber == work.KimNumber);

                foreach (var record in work.VoiceRecords)
                {
                    var audioFile = record.Files.OfType<OggFile>().FirstOrDefault();
                    if (audioFile == null)
                    {
                        // A record that still has no Ogg cannot be exported; this only warns.
                        hasWarnings = true;
                        continue;
                    }

                    // Ищем запись в заголовке по TaskNumber (Id заголовка = TaskNumber).
                    var recordOnDisk = personOnDisk?.Records.FirstOrDefault(r => r.Id == record.TaskNumber);

                    // Если записи нет – это новый ответ, всё в порядке.
                    if (recordOnDisk == null)
                        continue;

                    // Запись есть – сравниваем хэши файлов.
                    var fileHash = recordOnDisk.Hash;
                    var actualHash = audioFile.Data.GetSHA256Hash();

                    // Differing hashes mean the drive already holds other answers for this folder
                    // key, so the export is refused. A null hash on either side skips the check.
                    if (fileHash  != null && 
                        actualHash != null &&
                        fileHash != actualHash)
                    {
                        // Caught below and turned into CanExport false with this message.
                        throw new InvalidOperationException($"Сохранение не будет выполнено. На выбранном флеш-накопителе уже имеются аудиозаписи ответов участников из аудитории {auditorium.Code}, № компьютера {station.ComputerNumber}.\r\nДля сохранения аудиозаписей ответов участников с данного компьютера используйте другой флеш-накопитель");
                    }
                }
            }

            // Если дошли сюда – критических ошибок нет.
            return new CheckRecordResult()
            {
                CanExport = true,
                HasWarnings = hasWarnings,
                ErrorMessage = "Обнаружены необработанные ответы участников экзамена. Не все ответы будут сохранены",
            };
        }
        catch (Exception ex)
        {
            // Any failure, including the hash conflict above, blocks export and returns the
            // exception text.
            return new CheckRecordResult() { CanExport = false, ErrorMessage = ex.Message };
        }
    }
    
    /// <summary>
    /// Exports only the "tech_kim" KIM straight into path without the exam subfolder. It does no
    /// WebM conversion, so records without Ogg are skipped.
    /// </summary>
    public async Task TechExportAsync(int examModuleId, string path)
    {
        var station = await _settingsService.GetStationAsync();
        var examModule = await _examModulesService.GetExamModuleAsync(examModuleId);

        var works = await _repository.ExecuteAsync(async ctx => await ctx.VoiceKims
                            .Include(vk => vk.VoiceRecords)
                            .ThenInclude(r => r.Files)
                            .Where(vk => vk.ExamModuleId == examModuleId && vk.KimNumber == "tech_kim")
                            .ToListAsync());
        
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        foreach (var work in works)
        {
            foreach (var record in work.VoiceRecords)
            {
                var audioFile = record.Files.OfType<OggFile>().FirstOrDefault();
                if (audioFile != null)
                {
                    // The file name encodes region, station, subject, exam date, computer and
                    // task; e.g. task 3 ends in "_3.ogg".
                    var targetFile = Path.Combine(path,
                        $"TechKimVoice_{station.RegionCode:00}_{station.StationCode:0000}_{examModule.SubjectCode:00}_{examModule.ExamDate:yyyyMMdd}_{station.ComputerNumber:000}_{record.TaskNumber}.ogg");
                    // Stored Ogg bytes go through Decrypt before saving as .ogg, whereas
                    // ExportAsync writes the stored bytes unchanged as .audio.
                    var ogg = _audioEncoder.Decrypt(audioFile.Data);
                    await _fileSaver.SaveAsync(targetFile, ogg);
                }
            }
        }
    }

    /// <summary>
    /// Negative when EndTime precedes StartTime.
    /// </summary>
    private TimeSpan GetDuration(VoiceRecord voiceRecord)
    {
        return voiceRecord.EndTime - voiceRecord.StartTime;
    }

    /// <summary>
    /// Загружает данные из БД и приводит их к состоянию, готовому для экспорта:
    /// - Для всех записей, у которых есть файлы, но нет OggFile,
    ///   выполняет конвертацию на лету и сохраняет новый OggFile в БД.
    /// </summary>
    private async Task<List<VoiceKim>> GetAndPrepareVoiceKimsAsync(int examModuleId)
    {
        // Loads without tracking so the returned graph is detached. Conversions are added through
        // the same context as separate entities.
        return await _repository.ExecuteAsync(async ctx =>
        {
            // Загружаем данные
            var data = await ctx.VoiceKims
                .Include(vk => vk.VoiceRecords)
                .ThenInclude(r => r.Files)
                .AsNoTracking()
                .Where(vk => vk.ExamModuleId == examModuleId && vk.KimNumber != "tech_kim")
                .ToListAsync();

            // Проверяем все загруженные записи
            foreach (var rec in data.SelectMany(w => w.VoiceRecords))
            {
                // Если файлы есть, а Ogg нет — готовим OggFile на лету
                if (rec.Files.Any() && !rec.Files.OfType<OggFile>().Any())
                {
                    // Преобразуем webm -> ogg и сохраняем, получаем объект VoiceFile
                    var convertedFile = await EnsureOggFileForRecordAsync(ctx, rec);
                    // Appends the result to the in-memory list only, so later OfType<OggFile>
                    // lookups in the same call see the converted file. A record with no files at
                    // all is never sent for conversion.
                    rec.Files.Add(convertedFile);
                }
            }

            return data;
        });
    }

    /// <summary>
    /// Проверяет, есть ли у записи Ogg-файл. Если нет, а Webm есть -
    /// выполняет конвертацию, сохраняет и возвращает новый OggFile.
    /// </summary>
    private async Task<VoiceFile?> EnsureOggFileForRecordAsync(VoiceDbContext ctx, VoiceRecord rec)
    {
        // Уже есть OggFile?
        var existingOggFile = rec.Files.OfType<OggFile>().FirstOrDefault();
        // Returned unchanged, so calling this for a record that already has Ogg stores nothing.
        if (existingOggFile != null)
        {
            return existingOggFile;
        }

        // Проверяем WebmFile
        var webmFile = rec.Files.OfType<WebmFile>().FirstOrDefault();
        
        if (webmFile == null)
        {
            // Nothing to convert from; the caller gets null.
            return null;
        }

        // Конвертируем и сохраняем
        return await ConvertAndPersistOggAsync(ctx, rec.Id, webmFile);
    }

    /// <summary>
    /// Выполняет конвертацию Webm -> Ogg и сохраняет результат в БД как новый OggFile.
    /// </summary>
    private async Task<VoiceFile?> ConvertAndPersistOggAsync(VoiceDbContext ctx, Guid recordId, VoiceFile webmSource)
    {
        // Any conversion or save error is logged and turned into null, so one bad record does not
        // stop preparing the rest.
        try
        {
            // Выполняем конвертацию (синхронный метод):
            var oggData = ConvertWebmToOggInternal(webmSource.Data);

            // Создаём сущность OggFile
            var newFile = new OggFile()
            {
                VoiceRecordId = recordId,
                Data = oggData
            };

            // Добавляем в контекст и сохраняем
            await ctx.VoiceFiles.AddAsync(newFile);
            // Saves after each file, so conversions that already succeeded stay stored even if a
            // later one fails.
            await ctx.SaveChangesAsync();

            return newFile;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Не удалось преобразовать ответ " + recordId + " в Ogg.");
            return null;
        }
    }

    /// <summary>
    /// Синхронная конвертация WebM -> Ogg.
    /// </summary>
    private byte[] ConvertWebmToOggInternal(byte[] webmData)
    {
        // 1. Декодируем (WebM -> Wav)
        var wav = _audioDecoder.Decode(webmData);
        // 2. Кодируем в Ogg (Wav -> Ogg)
        var ogg = _audioEncoder.ConvertWebmToOgg(wav);
        // Runs three steps in order: decode WebM, pass the result through ConvertWebmToOgg, then
        // Encode. The encoded bytes are what gets stored, and TechExportAsync later passes stored
        // bytes through Decrypt.
        return _audioEncoder.Encode(ogg);
    }
}
