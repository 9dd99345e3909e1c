using Reports.Domain.Contracts.Services;

namespace Reports.Domain.Services;

public class ReportBuilder : IReportBuilder
{
    public Task<byte[]> BuildAsync<TModel, TSource>(TModel model, TSource source) where TSource : IReportSource
        => throw new NotImplementedException();
}
