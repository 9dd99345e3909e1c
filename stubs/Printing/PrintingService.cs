/*
 * Print saves each job's PDF under a timestamp-prefixed name in the spool folder, which defaults
 * to "spool", and logs the job settings.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Print.Application.Contracts.Models;
using Print.Application.Contracts.Services;

namespace Print.Stubs;

// Stand-in for the station printer: each job's PDF is written into the folder Printing:SpoolFolder.
public class PrintingService : IPrintingService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<PrintingService> _logger;

    public PrintingService(IConfiguration configuration, ILogger<PrintingService> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void Print(PrinterDto printer, PrintingOptionsDto options, string documentName, byte[] pdf)
    {
        if (printer == null)
        {
            throw new InvalidOperationException("Принтер не настроен");
        }

        var folder = Path.GetFullPath(_configuration["Printing:SpoolFolder"] ?? "spool");
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{documentName}.pdf");
        File.WriteAllBytes(file, pdf);
        _logger.LogInformation("{Printer}: {Document} ({Color}, {Quality}, {Sides}, {Copies} copies, {Orientation}) -> {File}",
            printer.Name, documentName, options.Color, options.Quality, options.Sides, options.NumberOfCopies, options.Orientation, file);
    }
}
