using Scan.Application.Contracts.Proxies;
using Scan.Domain.Shared.Models.Recognition;

namespace Scan.Application.Mappings;

internal class ScanMappingsProfile : AutoMapper.Profile
{
    public ScanMappingsProfile()
    {
        #region Scan sessions and recognition (issue 6)
        CreateMap<RecognitionApi.RecognitionResponse, RecognitionResult>();
        #endregion

        #region Test page, test scanning and export (issue 7)
        #endregion
    }
}
