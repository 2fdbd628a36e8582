/*
 * Pairs a citation with the label of the source that rejected it and the validation message. The
 * synchronizer that reports unsubmittable citations turns these into reason text of the form
 * "Source: X." followed by the message.
 */
using Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer;

namespace Vellalor.SecureCitationExportAPI.Models;

internal class CitationValidationErrorResult
{
	/// <summary>
	/// Labels meant for the Source property.
	/// </summary>
	public const string SOURCE_SCE = "SCE";
	public const string SOURCE_BCA = "BCA";
	public const string SOURCE_ECHARGING = "eCharging";
	public const string SOURCE_NO_ID_ASSIGNED = "No Charging ID";

	public CitationValidationErrorResult(Citation citation, string source, string validationMessage)
	{
		Citation = citation;
		Source = source;
		ValidationMessage = validationMessage;
	}

	public Citation Citation { get; set; }

	public string Source { get; set; }
	public string ValidationMessage { get; set; }
}
