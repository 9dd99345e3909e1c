/*
 * Marker interfaces that give the three protocol template sources separate types, so each can be
 * told apart.
 */
using Reports.Domain.Contracts.Services;

namespace Print.Domain.Shared.Reports;

public interface IProtocol0101Source : IReportSource
{
}

public interface IProtocol23Source : IReportSource
{
}

public interface IProtocol2301Source : IReportSource
{
}
