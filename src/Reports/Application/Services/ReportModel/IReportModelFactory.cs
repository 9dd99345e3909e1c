/*
 * Contracts for building a report view model by applying source objects with Set and reading the
 * result with GetModel; CreateDate is the builder's creation time.
 */
namespace Reports.Application.Services.ReportModel;

public interface IReportModel<T>
{
    DateTime CreateDate { get; }
    IReportModel<T> Set<TValue>(TValue value);
    T GetModel();
}

public interface IReportModelFactory
{
    IReportModel<T> CreateModel<T>() where T : new();
}
