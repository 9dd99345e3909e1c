/*
 * Contracts for building an XML protocol document by applying source objects one at a time with
 * Set, then writing it to a folder with SaveToFileAsync.
 */
using Kim.ProtocolEntities.Items;

namespace Reports.Application.Services.PrintProtocol;

public interface IPrintProtocolModel<T>
{
    IPrintProtocolModel<T> Set<TValue>(TValue value);
    Task SaveToFileAsync(string path);
}

public interface IPrintProtocolFactory
{
    Task<IPrintProtocolModel<T>> CreateModel<T>() where T : ProtocolDocument, new();
}
