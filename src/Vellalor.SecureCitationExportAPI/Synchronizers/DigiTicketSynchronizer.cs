using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.DigiTicket;
using Vellalor.SecureCitationExport.DigiTicket.Model.Json;
using Vellalor.SecureCitationExport.DigiTicket.Model.Xml;
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer;
using Vellalor.Utilities;
using System.Text;
using System.Xml;
using Citation = Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer.Citation;

namespace Vellalor.SecureCitationExportAPI.Synchronizers;

/// <summary>
/// Bridges the customer database and digiTICKET: pulls citations for export, pushes status changes
/// back, and deactivates citations that reached a final or blocked state.
/// </summary>
internal class DigiTicketSynchronizer
{
	#region Constants

	/// <summary>
	/// Reasons at or over this length are cut to 1997 characters plus "...", so the sent text is
	/// exactly 2000 long.
	/// </summary>
	public const int MAX_REASON_MESSAGE_LENGTH = 2000; // We can't save longer messages than this

	private const string ELLIPSES = "...";

	#endregion Constants

	#region Instance Fields

	private readonly ILogger _Logger;

	private readonly DigiTicketService _DigiTicketService;
	private readonly SceCustomerDatabase _SceCustomerDatabase;
	private readonly string _DigiTicketExporter;

	#endregion Instance Fields

	#region Constructor

	public DigiTicketSynchronizer(DigiTicketService digiTicketService, SceCustomerDatabase sceCustomerDatabase, string digiTicketExporter)
	{
		_Logger = ApplicationLogging.Factory.CreateLogger<DigiTicketSynchronizer>();
		_DigiTicketService = digiTicketService;
		_SceCustomerDatabase = sceCustomerDatabase;
		_DigiTicketExporter = digiTicketExporter;
	}

	#endregion Constructor

	#region Public Methods

	/// <summary>
	/// Gets the requested number of citations from digiTICKET.
	/// </summary>
	/// <param name="quantity">The number of citations to return.</param>
	/// <param name="citationsToExclude">If specified, citations to NOT return.</param>
	/// <returns>The requested Citations wrapped in a SceMetadataCitationCollection.</returns>
	/// <exception cref="XmlException"></exception>
	public async Task<SceMetadataCitationCollection?> GetCitations(int quantity, IList<Citation> citationsToExclude)
	{
		// Set up the request
		var autoExportRequest = new AutoExportRequest()
		{
			ExporterName = _DigiTicketExporter,
			Quantity = quantity,
			CitationNumbersToExclude = citationsToExclude.Any() ? citationsToExclude.Select(
					c => c.CitationNumber)
				.ToList() : []
		};

		// Get the citations from digiTICKET
		var autoExportData = await _DigiTicketService.GetAutoExportData(autoExportRequest);

		// A null response means nothing is available to export; callers treat null as "no work",
		// not as an error.
		if (autoExportData is null)
		{
			return null;
		}

		// Convert the base64 encoded string into an XmlDocument
		var xmlDoc = new XmlDocument();
		// Content is base64-encoded UTF-8 XML; a bad base64 string throws FormatException and bad
		// XML throws XmlException, both reaching the caller.
		xmlDoc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(autoExportData.Content)));

		// And extract the Citation Data from the XmlDocument
		SceMetadataCitationCollection? citations = null;
		// An XmlDocument with no root element yields null, the same as an empty response.
		if (xmlDoc.DocumentElement is not null)
		{
			citations = Vellalor.Utilities.Xml.Deserialize<SceMetadataCitationCollection>(xmlDoc.DocumentElement);
		}

		return citations;
	}

	/// <summary>
	/// Sync the current Citation Statuses from the SCE Server Database to digiTICKET.
	/// </summary>
	/// <param name="citationsToSync">Maximum number of active citations to gather.</param>
	public async Task SyncCitations(int citationsToSync)
	{
		// Zero or negative would make GetActiveCitations return nothing useful, so it is rejected
		// up front.
		if (citationsToSync < 1)
		{
			throw new ArgumentException("citationsToSync must be greater than 0.", nameof(citationsToSync));
		}

		// Get active citations, but only citations that we can actually send.
		var sceCitations = _SceCustomerDatabase.GetActiveCitations(citationsToSync);

		if (sceCitations is null || sceCitations.Count < 1)
		{
			_Logger.LogInformation("No active citations found in the SCE Customer Database.");
			return;
		}

		// Ask digiTICKET what their records are
		var ticketIdList = sceCitations.Select(c => c.TicketId)
			.ToList();

		// A null status response is treated as a hard failure so no local citation is deactivated
		// without digiTICKET's view.
		var getTicketStatusResponse = await _DigiTicketService.GetTicketStatus(ticketIdList);

		if (getTicketStatusResponse is null)
		{
			_Logger.LogError("Failed to get digiTICKET Ticket Statuses.");
			throw new Exception("Failed to get digiTICKET Ticket Statuses for SCE Citations.");
		}

		// Now compare and see if the status digiTICKET has is the same as the status we have.
		var statusListToSend = new List<TicketStatusInfo>(); // This is the list we eventually send back to digiTICKET to update their statuses
		var sceCitationsToUpdate = new List<Citation>(); // List of items whose statuses need to be updated.

		var updateAutoExportStatusRequest = new UpdateAutoExportStatusRequest
										{
											ExporterName = _DigiTicketExporter,
											IsSuccess = true
										};

		// Each status returned by digiTICKET is matched back to our citation by TicketId;
		// unmatched ones are logged and skipped.
		foreach (var dtCitation in getTicketStatusResponse)
		{
			// Get the matching one from the SCE Database
			var sceCitation = sceCitations.FirstOrDefault(c => c.TicketId == dtCitation.TicketId);

			if (sceCitation is null)
			{
				_Logger.LogError("Failed to find SCE Citation for digiTICKET TicketId '{ticketId}'.", dtCitation.TicketId);
				continue;
			}

			// Check the status of the SCE Citation - it should not be null here.
			if (sceCitation.ProcessStatus is null)
			{
				_Logger.LogError(
					"While processing submissions without a BCA Charging ID, a citation was found without a ProcessStatus. This indicates a serious flaw that needs to be fixed by a developer. The digiTICKET TicketId is '{ticketId}'.This ticket may be stuck in limbo if not manually corrected.",
					sceCitation.TicketId);
				continue;
			}

			// If the status is already cancelled or deleted, note that and we will not update it.  We will still update the date.
			bool statusAlreadyCancelledOrDeleted = false;

			// The cancel-submission status is looked up from the cache each pass; if none is
			// active, no citation counts as already cancelled.
			var cancelSubmissionStatus = _SceCustomerDatabase.ProcessStatusCache.FirstOrDefault(x =>
				x is not null &&
				x.Active &&
				x.BcaStatusType == BcaStatusType.CancelSubmission);

			if (cancelSubmissionStatus is not null)
			{
				statusAlreadyCancelledOrDeleted = dtCitation.ProcessStatus == cancelSubmissionStatus.DigiTicketParameterKey;
			}

			// Compare them, but only if the sceCitation is later than the dtCitation
			if (sceCitation.ModifiedDate > dtCitation.ProcessedDate)
			{
				// Only a newer local change is pushed, so an older local record never overwrites a
				// later digiTICKET status.
				dtCitation.ProcessedDate = sceCitation.ModifiedDate;

				// A cancelled ticket keeps its digiTICKET status and only gets the newer date and
				// reason.
				if (!statusAlreadyCancelledOrDeleted)
				{
					dtCitation.ProcessStatus = sceCitation.ProcessStatus.DigiTicketParameterKey;
				}

				// The reason is cut to fit MAX_REASON_MESSAGE_LENGTH; a null error message becomes
				// an empty string.
				dtCitation.Reason = sceCitation.LastErrorMessage is not null && sceCitation.LastErrorMessage.Length >=
					MAX_REASON_MESSAGE_LENGTH
						? // Truncate if needed and fix the ending with ...
						  string.Concat(
							  sceCitation.LastErrorMessage.AsSpan(0, MAX_REASON_MESSAGE_LENGTH - ELLIPSES.Length),
							  ELLIPSES)
						: // Otherwise just use what we have, or empty string
						sceCitation.LastErrorMessage ?? string.Empty;

				statusListToSend.Add(dtCitation);
			}

			// If the status is already cancelled or deleted, note that and we will not update it.  We will still update the date.
			if (statusAlreadyCancelledOrDeleted)
			{
				_Logger.LogInformation(
					"Citation {citationNumber} with {bcaChargingId} has been marked as {status}. The citation status will no longer be tracked.",
					sceCitation.CitationNumber,
					sceCitation.BcaChargingId,
					dtCitation.ProcessStatus);
				// Cancelled citations stop being tracked here, and are not added to the
				// auto-export status update.
				sceCitation.Active = false;
				sceCitationsToUpdate.Add(sceCitation);
				continue;
			}

			// If we got final statuses of "Accepted by MNCIS" or "Deleted", don't bother updating the Citation anymore, but still tell digiTICKET about it.
			if (sceCitation.ProcessStatus.BcaStatusType is BcaStatusType.AcceptedByMncis or BcaStatusType.Deleted)
			{
				_Logger.LogInformation(
					"Citation {citationNumber} with {bcaChargingId} has been marked as {status}. The citation status will no longer be tracked.",
					sceCitation.CitationNumber,
					sceCitation.BcaChargingId,
					sceCitation.ProcessStatus.BcaStatusType);
				sceCitation.Active = false;
				sceCitationsToUpdate.Add(sceCitation);
				// Only accepted or deleted citations are reported as successfully exported.
				updateAutoExportStatusRequest.TicketIds.Add(dtCitation.TicketId);

				continue;
			}

			// Any other alerts, basically any alerts that require BCA intervention, mark them as inactive
			if (sceCitation.ProcessStatus.BcaStatusType != BcaStatusType.Pending)
			{
				// Any status other than Pending needs outside action, so tracking stops without
				// telling the exporter.
				_Logger.LogInformation(
					"Citation {citationNumber} with {bcaChargingId} has been marked as {status}. The citation status will no longer be tracked.",
					sceCitation.CitationNumber,
					sceCitation.BcaChargingId,
					dtCitation.ProcessStatus);
				sceCitation.Active = false;
				sceCitationsToUpdate.Add(sceCitation);
			}
		}

		// Now send the information back to digiTICKET
		if (statusListToSend.Count > 0)
		{
			_Logger.LogInformation(
				"Updating digiTICKET Ticket Statuses for {count} SCE Citations.",
				statusListToSend.Count);
			// The order of these three updates matters: digiTICKET is told first, so a failure
			// there leaves local citations still active and retried next run.
			await _DigiTicketService.UpdateTicketStatus(statusListToSend);
		}

		if (updateAutoExportStatusRequest.TicketIds.Count > 0)
		{
			_Logger.LogInformation(
				"Updating Auto Export Status for {count} digiTICKET Tickets.",
				updateAutoExportStatusRequest.TicketIds.Count);
			await _DigiTicketService.UpdateAutoExportStatus(updateAutoExportStatusRequest);
		}

		if (sceCitationsToUpdate.Count > 0)
		{
			_Logger.LogInformation(
				"Updating SCE Ticket Statuses for {count} digiTICKET Tickets.",
				sceCitationsToUpdate.Count);
			_SceCustomerDatabase.InsertOrUpdateCitations(sceCitationsToUpdate);
		}
	}

	/// <summary>
	/// Reports citations that failed validation to digiTICKET with their source and message as the
	/// reason.
	/// </summary>
	public async Task UpdateUnSubmittableCitations(List<CitationValidationErrorResult> citationValidationErrorResults)
	{
		var statusListToSend = new List<TicketStatusInfo>();

		foreach (CitationValidationErrorResult citationValidationErrorResult in citationValidationErrorResults)
		{
			if (citationValidationErrorResult.Citation.ProcessStatus is null)
			{
				_Logger.LogError(
					@"While processing submissions without a BCA Charging ID, a citation was found without a ProcessStatus. This indicates a serious flaw that needs to be fixed by a developer. The digiTICKET TicketId is '{ticketId}'. This ticket may be stuck in limbo if not manually corrected.",
					citationValidationErrorResult.Citation.TicketId);
				continue;
			}

			// A message of 1999 characters is sent whole; 2000 or more is cut to 1997 plus "...".
			string message = $"Source: {citationValidationErrorResult.Source}. \r\n{citationValidationErrorResult.ValidationMessage}";

			var statusToSend = new TicketStatusInfo
							   {
								   TicketId = citationValidationErrorResult.Citation.TicketId,
								   ProcessStatus = citationValidationErrorResult.Citation.ProcessStatus.DigiTicketParameterKey,
								   ProcessedDate = citationValidationErrorResult.Citation.ModifiedDate,
								   Reason = message.Length < MAX_REASON_MESSAGE_LENGTH
										? message
										: string.Concat(
											message.AsSpan(0, MAX_REASON_MESSAGE_LENGTH - ELLIPSES.Length),
											ELLIPSES)
							   };

			statusListToSend.Add(statusToSend);
		}

		// The returned response is not checked here.
		await _DigiTicketService.UpdateTicketStatus(statusListToSend);
	}

	#endregion Public Methods
}
