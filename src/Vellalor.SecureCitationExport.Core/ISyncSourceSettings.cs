/*
 * Sync source settings expose read-write maximum counts for getting and updating tickets.
 */
namespace Vellalor.SecureCitationExport.Core
{
    public interface ISyncSourceSettings
    {
        int MaxGetTicketCount { get; set; }
        public int MaxUpdateTicketCount { get; set; }
    }
}
