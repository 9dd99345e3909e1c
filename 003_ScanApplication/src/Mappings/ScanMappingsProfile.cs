namespace Scan.Application.Mappings;

internal class ScanMappingsProfile : AutoMapper.Profile
{
    public ScanMappingsProfile()
    {
        #region Scan sessions and recognition (issue 6)
        #endregion

        #region Test page, test scanning and export (issue 7)
        #endregion
    }
}
