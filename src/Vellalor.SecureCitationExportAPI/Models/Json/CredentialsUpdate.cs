/*
 * JSON model for a credentials change. The required strings start empty, and only NewId is
 * nullable and starts null.
 */
namespace Vellalor.SecureCitationExportAPI.Models.Json;

public class CredentialsUpdate
{
	public string CurrentId { get; set; } = string.Empty;
	public string CurrentPassword { get; set; } = string.Empty;
	public string EntityName { get; set; } = string.Empty;
	public string NewPassword { get; set; } = string.Empty;
	public string? NewId { get; set; }
}
