namespace Scan.Domain.Shared.Contracts
{
}

namespace Scan.Domain.Shared.Models.ScanStatistic
{
}
