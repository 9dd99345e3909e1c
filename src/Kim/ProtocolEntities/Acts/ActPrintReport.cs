/*
 * Print act document: the shared protocol header plus internet package name and load date.
 */
using Kim.ProtocolEntities.Items;

namespace Kim.ProtocolEntities.Acts;

public class ActPrintReport : ProtocolDocument
{
    public string? InternetPackageName { get; set; }
    public DateTime? InternetPackageLoadDate { get; set; }
}
