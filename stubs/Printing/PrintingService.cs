using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Print.Application.Contracts.Models;
using Print.Application.Contracts.Services;

namespace Print.Stubs;

public class PrintingService : IPrintingService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<PrintingService> _logger;

    public PrintingService(IConfiguration configuration, ILogger<PrintingService> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    public void Print(PrinterDto printer, PrintingOptionsDto options, string documentName, byte[] pdf) => throw new NotImplementedException();
}
