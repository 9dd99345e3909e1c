/*
 * Service contracts for the print module: print requests and the latest test print of an exam
 * module, sending PDF bytes to a printer, and printing, saving or generating protocols and other
 * documents. EndExamReason here is the Shared contracts enum; PrintMappingsProfile converts it to
 * the Kim enum by name.
 */
using ExamManagement.Application.Contracts.Models;
using Print.Application.Contracts.Models;
using EndExamReason = Shared.Application.Contracts.Enums.EndExamReason;

namespace Print.Application.Contracts.Services;

public interface IPrintQueueService
{
    Task<List<PrintKimRequest>> GetPrintKimRequestsAsync(int examModuleId);
}

public interface IPrintingService
{
    /// <summary>
    /// The document arrives as finished PDF bytes.
    /// </summary>
    void Print(PrinterDto printer, PrintingOptionsDto options, string documentName, byte[] pdf);
}

public interface ITestPrintInfoService
{
    Task<TestPrintInfo?> GetAsync(int examModuleId);
}

public interface IReportService
{
    Task PrintProtocol0101Async(int examModuleId);
    Task SaveProtocol0101Async(int examModuleId, string path);
    Task PrintProtocol23Async(int examModuleId);
    Task PrintProtocol2301Async(int examModuleId, EndExamReason endExamReason);
    Task SaveProtocol23Async(int examModuleId, string path);
    Task SaveProtocol2301Async(int examModuleId, EndExamReason endExamReason, string path);
    Task<bool> CanPrintAsync();
    Task SaveTechReadyActAsync(int examModuleId, string path);
    Task SaveJournalAsync(int examModuleId, string path);
    /// <summary>
    /// Unlike the other protocol members, it returns the protocol's bytes instead of printing or
    /// saving them.
    /// </summary>
    Task<byte[]> GenerateProtocol0101Async(ExamModule examModule, Station station);
}
