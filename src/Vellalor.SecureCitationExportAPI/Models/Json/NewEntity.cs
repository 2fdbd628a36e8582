namespace Vellalor.SecureCitationExportAPI.Models.Json;

/// <summary>
/// The body of a request that adds an entity; the three credentials go to the key vault, not to
/// the database.
/// </summary>
public class NewEntity
{
	public string EntityName { get; set; } = string.Empty;
	public string SubmittingAgencyName { get; set; } = string.Empty;
	public string Ori { get; set; } = string.Empty;
	public string SubmittingSystemId { get; set; } = string.Empty;
	public string SubmittingSystemPassword { get; set; } = string.Empty;
	public string RequestUserId { get; set; } = string.Empty;
	public string ConnectionStringSettingName { get; set; } = string.Empty;
	public string DigiTicketExporter { get; set; } = string.Empty;
	public string DigiTicketUrl { get; set; } = string.Empty;
	public string DigiTicketServiceAccountUsername { get; set; } = string.Empty;
	public string DigiTicketServiceAccountPassword { get; set; } = string.Empty;
}
