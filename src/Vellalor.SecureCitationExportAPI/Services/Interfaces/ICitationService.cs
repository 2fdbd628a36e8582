/*
 * Contract for the two per-entity stages the citation controller runs in order, status
 * synchronization then submission, each receiving the same services, customer database, exporter
 * name and settings.
 */
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExport.BCA;
using Vellalor.SecureCitationExport.DigiTicket;

namespace Vellalor.SecureCitationExportAPI.Services.Interfaces
{
    public interface ICitationService
    {
        Task GetExistingCitationStatuses(BcaService bcaService, DigiTicketService digiTicketService, SceCustomerDatabase sceCustomerDatabase, string digiTicketExporter, Settings settings);
        Task SubmitCitations(BcaService bcaService, DigiTicketService digiTicketService, SceCustomerDatabase sceCustomerDatabase, string digiTicketExporter, Settings settings);
    }
}
