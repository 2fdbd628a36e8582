/*
 * Every sync partner's settings expose a read-write maximum incident count.
 */
namespace Vellalor.SecureCitationExport.Core
{
    public interface ISyncPartnerSettings
    {
        int MaxSyncIncidentCount { get; set; }
    }
}
