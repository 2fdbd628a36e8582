/*
 * Holds health flags for each dependency. IsHealthy requires every flag to pass and treats an
 * unset DigiTicket result as healthy.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Json;

internal class ServiceHealthDetails
{
	public bool AzureSqlHealthy { get; set; }
	public bool ConfigurationHealthy { get; set; }
	public bool? DigiTicketHealthy { get; set; }
	public bool IsHealthy => ConfigurationHealthy && AzureSqlHealthy && KeyVaultHealthy && (DigiTicketHealthy ?? true);
	public bool KeyVaultHealthy { get; set; }
}
