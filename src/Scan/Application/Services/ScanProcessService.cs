/*
 * Turns scanned page images into stored scan records and manages the sessions that group them.
 * CreateScanSessionAsync opens a session. The file-based ProcessImageAsync overloads feed a
 * private pipeline that skips empty pages, records bad formats in the memory cache, reads
 * barcodes, rotates the image, asks the remote recognition service for a template and saves the
 * scan. The Guid overload re-recognizes a scan that is already stored. CloseScanSessionAsync
 * stamps the end time, drops the recognition proxy and reports any cached bad format. The proxy
 * sits in a static field, so creating or destroying it in one call affects every instance.
 */
namespace Scan.Application.Services;

using System.Net.Http;
using System.Text.Json;

using AutoMapper;
using Contracts.Models;
using Contracts.Proxies;
using Contracts.Services;

using Kim.Common.Infrastructure.Enums;
using Kim.Extension;

using Domain.Shared.Contracts.BarcodeReader;
using Domain.Shared.Contracts.BlankTypeDetector;
using Domain.Shared.Contracts.ProcessImage;
using Domain.Shared.Entities;
using Domain.Shared.Models;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using Shared.Application.Services;
using Shared.Application.Contracts.Services;
using Shared.Domain.Extensions;

using Scan.Ef;

using Scheduler.Core.Enums;

class ScanProcessService : ApplicationService<ScanDbContext>,
                           IScanProcessService
{
    private readonly IApiRegistrationService _apiRegistrationService;
    private readonly IBarcodeReaderService _barcodeReaderService;
    private readonly IBlankTypeService _blankTypeService;
    private readonly IMemoryCache _cache;
    private readonly IConfigurationService _configService;
    private readonly IImageService _imgService;
    private readonly ILogger<ScanProcessService> _logger;
    private readonly IMapper _mapper;
    private readonly IScanService _scanService;

    /// <summary>
    /// Shared by all instances and created lazily by GetOrCreateRecognitionClient. It is set back
    /// to null by DestroyRecognitionClient, so the next use builds a fresh proxy.
    /// </summary>
    private static RecognitionApi.RecognitionService? _recognitionService;

    /// <summary>
    /// One HttpClient for every proxy, so a proxy disposed by a session close does not cancel the
    /// requests still running on it.
    /// </summary>
    private static readonly HttpClient _httpClient = new();

    public ScanProcessService(IDbContextFactory<ScanDbContext> dbContextFactory,
                              IBarcodeReaderService barcodeReaderService,
                              IApiRegistrationService apiRegistrationService,
                              IBlankTypeService blankTypeService,
                              IImageService imgService,
                              IScanService scanService,
                              IMemoryCache cache,
                              IMapper mapper,
                              IConfigurationService configService,
                              ILogger<ScanProcessService> logger) : base(dbContextFactory)
    {
        _imgService = imgService;
        _barcodeReaderService = barcodeReaderService;
        _apiRegistrationService = apiRegistrationService;
        _blankTypeService = blankTypeService;
        _mapper = mapper;
        _configService = configService;
        _scanService = scanService;
        _cache = cache;
        _logger = logger;
    }

    public async Task<int> CreateScanSessionAsync(Scanner scanner, int scanAuditoriumExamId)
    {
        return await ExecuteAsync(async ctx =>
        {
            // Start uses local time, as do End and the other timestamps in this class.
            var session = new ScanSession
            {
                AuditoriumExamId = scanAuditoriumExamId,
                ScannerName = scanner.Name,
                ScannerVendor = scanner.Vendor,
                ScannerModel = scanner.Model,
                Start = DateTime.Now
            };

            await ctx.ScanSessions.AddAsync(session);
            await ctx.SaveChangesAsync();

            // Read only after SaveChangesAsync, because that is when the database-generated key is
            // in place.
            return session.Id;
        });
    }

    public async Task<ScanSessionResult> CloseScanSessionAsync(int scanSessionId)
    {
        await ExecuteAsync(async ctx =>
        {
            // An unknown id is not an error: the update is skipped, but the proxy is still
            // destroyed and the cache is still checked.
            var session = await ctx.ScanSessions.FirstOrDefaultAsync(s => s.Id == scanSessionId);

            if (session != null)
            { 
                session.End = DateTime.Now;

                await ctx.SaveChangesAsync();
            }
        });

        // This disposes the static proxy for every instance, not just for this session's work.
        DestroyRecognitionClient();

        // nameof gives the parameter name, so session 42 maps to "scanSessionId_42".
        // RegisterBadFormatImage builds the same key only because its parameter has the same name.
        var cacheKey = $"{nameof(scanSessionId)}_{scanSessionId}";

        // Only the most recent bad format registered for the session survives, because
        // RegisterBadFormatImage overwrites the entry.
        if (!_cache.TryGetValue(cacheKey, out BadFormatType badFormat))
        {
            return new ScanSessionResult { Success = true };
        }

        // The entry is removed so that a second close of the same session reports success.
        _cache.Remove(cacheKey);

        return new ScanSessionResult { Success = false, Error = badFormat.GetDescription() };
    }

    public async Task InitRecognitionModule()
    {
        try
        {
            var client = GetOrCreateRecognitionClient();

            await client.InitAsync();
        }
        catch (Exception ex)
        {
            // The original exception is only logged. Callers receive a generic
            // InvalidOperationException whose message says image-processing configuration is
            // broken and scanning is cancelled.
            _logger.LogError(ex, "Init Recognition module error.");

            throw new InvalidOperationException("Нарушена конфигурация компонентов обработки изображений, сканирование отменено.");
        }
    }

    private RecognitionApi.RecognitionService GetOrCreateRecognitionClient()
    {
        // The null check and the assignment are not synchronized. Concurrent first calls may each
        // build a proxy, and the static field keeps only the last one; they all share _httpClient.
        if (_recognitionService == null)
        {
            // The base address is looked up under the "recognition" key each time a new proxy is
            // built.
            var baseUrl = _apiRegistrationService.GetBaseUrl("recognition");

            _logger.LogInformation($"Create Recognition service proxy. BaseUrl: {baseUrl}.");

            _recognitionService = new RecognitionApi.RecognitionService(baseUrl, _httpClient);
        }

        return _recognitionService;
    }

    private void DestroyRecognitionClient()
    {
        _logger.LogInformation("Destroy Recognition service proxy.");

        _recognitionService?.Dispose();
        // Clearing the field makes the next GetOrCreateRecognitionClient call build a new proxy on
        // the shared _httpClient.
        _recognitionService = null;
    }
    
    public async Task ProcessImageAsync(string fileName, byte[] fileData, int examModuleId, int scanSessionId)
    {
        // There is no real file here, so the scan time is the moment of the call.
        await ProcessImageAsync(new ProcessImageArgument
        {
            ExamModuleId = examModuleId,
            ScanSessionId = scanSessionId,
            FileName = fileName,
            FileData = fileData,
            LastWriteTime = DateTime.Now
        });
    }

    /// <summary>
    /// The token is used only for the delay and the read. The processing that follows cannot be
    /// cancelled.
    /// </summary>
    public async Task ProcessImageAsync(ProcessImageInput input, CancellationToken token)
    {
        // ждем, пока фаил не будет закрыт сервером хранения результатов
        await Task.Delay(500, token);

        _logger.LogInformation($"start processing file {input.FileName}, scanSessionId {input.ScanSessionId}");

        // Read before the stream is opened, because DeleteOnClose removes the file once the stream
        // is disposed.
        var scanTime = new System.IO.FileInfo(input.FileName).LastWriteTime;

        // FileShare.None makes the open fail while another process still holds the file. The await
        // using disposes the stream at the end of the method, even when processing throws, so the
        // file is deleted after the scan is saved or processing fails.
        await using var fs = new FileStream(input.FileName, 
                                            FileMode.Open, 
                                            FileAccess.Read, 
                                            FileShare.None,
                                            bufferSize: 4096,
                                            FileOptions.DeleteOnClose);
        // The whole file is buffered. The (int) cast below limits it to int-sized lengths.
        var buffer = new byte[fs.Length];

        await fs.ReadAsync(buffer, 0, (int)fs.Length, token)
                .ConfigureAwait(false);

        _logger.LogInformation("detecting barcodes");

        await ProcessImageAsync(new ProcessImageArgument
        {
            ExamModuleId = input.ExamModuleId,
            ScanSessionId = input.ScanSessionId,
            FileName = input.FileName,
            FileData = buffer,
            LastWriteTime = scanTime
        });
    }

    /// <summary>
    /// Re-recognizes a stored scan using its saved subject code, blank type and page. Every outcome
    /// except a missing scan ends with UpdateScanAsync.
    /// </summary>
    public async Task ProcessImageAsync(Guid scanId)
    {
        var scan = await _scanService.GetScanWithFileAsync(scanId);

        if (scan == null)
        {
            _logger.LogError($"Не удалось загрузить изображение по Id {scanId}.");

            // The method returns before the proxy is touched, so nothing is created or destroyed
            // in this case.
            return;
        }

        var client = GetOrCreateRecognitionClient();

        try
        {
            // Called on each re-recognition, unlike the main pipeline, which uses the proxy
            // without calling InitAsync.
            await client.InitAsync();

            var args = new RecognitionApi.RecognitionArgs
            {
                ExamType = _configService.ExamType.ToString(),
                SubjectCode = scan.SubjectCode,
                BlankType = scan.Type.ToString(),
                BlankSubType = (int)scan.SubType,
                PageNumber = scan.PageNo
            };

            _logger.LogInformation("get a template for image recognition. args: " + JsonSerializer.Serialize(args));
            var template = await client.GetTemplateNameAsync(args);

            if (!string.IsNullOrEmpty(template.Name))
            { 
                _logger.LogInformation("re-recognize image via recognition service. template name: " + template.Name + ".");

                var result = await client.ReRecognizeAsync(new RecognitionApi.RecognitionInput
                {
                    ScanId = scanId,
                    File = scan.Data,
                    TemplateName = template.Name
                });

                _logger.LogInformation("got response from recognition service.");

                var recognitionResult = _mapper.Map<Domain.Shared.Models.Recognition.RecognitionResult>(result);
                recognitionResult.TemplateName = template.Name;

                var json = recognitionResult.ToJson();

                await _scanService.UpdateScanAsync(scanId, json);
            }
            else
            { 
                _logger.LogInformation("template not found.");

                // When no template is found, null is stored as the recognition result, as in the
                // catch below.
                await _scanService.UpdateScanAsync(scanId, null);
            }
        }
        catch(Exception ex)
        {
            // Any failure, including InitAsync or mapping, becomes a null update rather than an
            // exception to the caller.
            _logger.LogError("re-recognition error: {0}", ex);

            await _scanService.UpdateScanAsync(scanId, null);
        }
        finally
        {
            // The proxy is always torn down, so each re-recognition starts with a fresh client.
            DestroyRecognitionClient();
        }
    }
    
    private async Task ProcessImageAsync(ProcessImageArgument input)
    { 
        _logger.LogInformation($"start processing file {input.FileName}, scanSessionId {input.ScanSessionId}");

        // The content type comes from the file name alone, before the bytes are inspected.
        var contentType = _imgService.GetContentType(input.FileName);

        if (await _imgService.IsEmpty(input.FileData))
        {
            _logger.LogInformation("Empty image detected.");

            // Empty pages are dropped silently: nothing is saved and nothing is cached.
            return;
        }

        var badFormat = await _imgService.CheckImageFormatAsync(input.FileData);

        if (badFormat != BadFormatType.None)
        {
            _logger.LogError($"Image is {badFormat}.");

            // The page is not saved. The problem surfaces only when CloseScanSessionAsync reports
            // it for the session.
            RegisterBadFormatImage(input.ScanSessionId, badFormat);

            return;
        }

        _logger.LogInformation("detecting barcodes");
        var barcodes = await _barcodeReaderService.FindBarcodeAsync(input.FileData);
        var blankInfo = _blankTypeService.Parse(barcodes);

        _logger.LogDebug("detected barcodes {0}.", JsonSerializer.Serialize(barcodes));

        // QR-based blanks skip auto-rotation. Every other barcode type, including none found, is
        // rotated using the barcode positions.
        if (blankInfo.Type != BlankBarcodeType.Qr && blankInfo.Type != BlankBarcodeType.QrCentered)
        {
            _logger.LogInformation("auto rotate image");
            // The rotated bytes replace FileData, so OriginalData saved below holds the rotated
            // image, not the bytes read from disk.
            input.FileData = await _imgService.AutoRotateImageAsync(input.FileData, contentType, barcodes, blankInfo.Type, blankInfo.SubType);
        }

        var subjectCode = await _scanService.ParseBlankSubjectCodeByQr(input.ScanSessionId, blankInfo.Type, blankInfo.Qr);
        DateTime? recognitionCompletedTime = null;
        Domain.Shared.Models.Recognition.RecognitionResult? recognitionResult = null;
        string? recognitionJson = null;
        // Generated before recognition so that the id sent to the service matches the saved
        // record.
        var scanId = Guid.NewGuid();

        // пробуем распознать изображение
        try
        {
            var client = GetOrCreateRecognitionClient();
            var args = new RecognitionApi.RecognitionArgs
            {
                ExamType = _configService.ExamType.ToString(),
                SubjectCode = subjectCode,
                BlankType = blankInfo.Type.ToString(),
                BlankSubType = (int)blankInfo.SubType,
                PageNumber = blankInfo.PageNo
            };

            _logger.LogInformation("get a template for image recognition. args: " + JsonSerializer.Serialize(args));
            var template = await client.GetTemplateNameAsync(args);

            if (string.IsNullOrEmpty(template.Name))
            { 
                _logger.LogInformation("template not found.");

                // Binarization yields only a processed image. recognitionJson and
                // recognitionCompletedTime stay null, and this marks the scan as having no
                // template.
                recognitionResult = await BinarizeAsync(scanId, client, input.FileData);
            }
            else
            { 
                _logger.LogInformation("recognize image via recognition service. template name: " + template.Name + ".");

                var result = await client.RecognizeAsync(new RecognitionApi.RecognitionInput
                {
                    ScanId = scanId,
                    TemplateName = template.Name,
                    File = input.FileData,
                });

                _logger.LogInformation($"got response from recognition service. Recongnition result: {result.Success}.");

                recognitionResult = _mapper.Map<Domain.Shared.Models.Recognition.RecognitionResult>(result);
                recognitionResult.TemplateName = template.Name;
                recognitionJson = recognitionResult.ToJson();

                // Set only on full template recognition.
                recognitionCompletedTime = DateTime.Now;
            }
        }
        catch (Exception ex)
        {
            // Recognition failures are logged but not rethrown. The scan is still saved, with the
            // unprocessed image and no recognition data.
            _logger.LogError(ex.Message);
        }
        
        _logger.LogInformation("save image.");
        var scannedImage = new ScannedImage
        {
            ScanId = scanId,
            ScanSessionId = input.ScanSessionId,
            ContentType = contentType,
            Data = recognitionResult?.ProcessedImage ?? input.FileData,
            OriginalData = input.FileData,
            BlankType = blankInfo.Type,
            BlankSubType = blankInfo.SubType,
            QrCode = blankInfo.Qr,
            Ean13 = blankInfo.Ean13,
            PageNo = blankInfo.PageNo,
            PageCount = blankInfo.PageCount,
            Rotation = 0,
            RecognitionJson = recognitionJson,
            ScanTime = input.LastWriteTime,
            RecognitionCompletedTime = recognitionCompletedTime
        };

        // Reached for every page that is not empty and has a good format, whatever happened during
        // recognition.
        await _scanService.SaveScanAsync(scannedImage);
    }

    private async Task<Domain.Shared.Models.Recognition.RecognitionResult> BinarizeAsync(Guid scanId, RecognitionApi.RecognitionService client, byte[] buffer)
    {
        _logger.LogInformation("try to binarize image via recognition service.");

        var processedImage = await client.BinarizeAsync(new RecognitionApi.RecognitionInput
        {
            ScanId = scanId,
            TemplateName = string.Empty,
            File = buffer
        });

        _logger.LogInformation("got response from recognition service.");

        // Only ProcessedImage is filled, and TemplateName is left unset.
        return new Domain.Shared.Models.Recognition.RecognitionResult
        {
            ProcessedImage = processedImage
        };
    }

    private void RegisterBadFormatImage(int scanSessionId, BadFormatType badFormat)
    {
        // No expiration is given. The entry stays until CloseScanSessionAsync removes it or the
        // cache evicts it, and a later bad page in the same session replaces it.
        _cache.Set($"{nameof(scanSessionId)}_{scanSessionId}", badFormat);
    }
}
