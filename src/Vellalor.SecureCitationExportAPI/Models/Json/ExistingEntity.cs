/*
 * JSON model for an existing entity. Every property is nullable, so a payload may omit any field
 * and leave it null.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Json;

public class ExistingEntity
{
	public bool? Active { get; set; }
	public string? DigiTicketExporter { get; set; }
	public string? DigiTicketUrl { get; set; }
	public DateTime? LastCheckedDate { get; set; }
	public string? EntityName { get; set; }
	public string? Ori { get; set; }
	public string? RequestUserId { get; set; }
	public string? SubmittingAgencyName { get; set; }
}
