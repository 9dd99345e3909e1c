/*
 * Contracts for rendering a model through a template source into a document returned as bytes.
 */
namespace Reports.Domain.Contracts.Services;

public interface IReportSource
{
    string Template { get; }
}

public interface IReportBuilder
{
    Task<byte[]> BuildAsync<TModel, TSource>(TModel model, TSource source) where TSource : IReportSource;
}
