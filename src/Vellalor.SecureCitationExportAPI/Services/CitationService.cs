using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.BCA;
using Vellalor.SecureCitationExport.DigiTicket;
using Vellalor.SecureCitationExport.DigiTicket.Model.Xml;
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer;
using Vellalor.SecureCitationExportAPI.Services.Interfaces;
using Vellalor.SecureCitationExportAPI.Synchronizers;
using Citation = Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer.Citation;

namespace Vellalor.SecureCitationExportAPI.Services;

/// <summary>
/// Runs the export cycle (digiTICKET to BCA, then status sync back) and the status-only cycle for
/// one customer database.
/// </summary>
public class CitationService : ICitationService
{
	private readonly ILogger<CitationService> _logger;

	public CitationService(ILogger<CitationService> logger)
	{
		_logger = logger;
	}

	public async Task SubmitCitations(
		BcaService bcaService,
		DigiTicketService digiTicketService,
		SceCustomerDatabase sceCustomerDatabase,
		string digiTicketExporter,
		Settings settings)
	{
		// We want to exclude the already submitted citations from the export when we retrieve the citations to export from DigiTicket, because we might still have citations that have not been retrieved with GetStatusBatch.
		var allActiveCitations = sceCustomerDatabase.GetActiveCitations(null);

		// Pending and AcceptedByMncis citations are excluded so digiTICKET does not hand back
		// ones already sent.
		var submittedCitationsForExclusion = allActiveCitations.Where(c => c.ProcessStatus is not null &&
			((c.ProcessStatus.BcaStatusType == BcaStatusType.Pending || c.ProcessStatus.BcaStatusType == BcaStatusType.AcceptedByMncis))).ToList();

		var digiTicketSynchronizer = new DigiTicketSynchronizer(digiTicketService, sceCustomerDatabase, digiTicketExporter);

		SceMetadataCitationCollection? digiTicketCitations;
		// Get citations from digiTICKET
		try
		{
			digiTicketCitations = await digiTicketSynchronizer.GetCitations(
				settings.DigiTicketAutoExportTicketCount,
				submittedCitationsForExclusion);
		}
		catch (HttpRequestException httpEx)
		{
			_logger.LogError(
				"HTTP Error while connecting to digiTICKET to get citations. Error code: {statusCode}",
				httpEx.StatusCode);
			throw;
		}
		catch (Exception ex)
		{
			_logger.LogError(
				"Exception while deserializing digiTICKET response for Citations: {exceptionMessage}",
				ex.Message);
			throw;
		}

		// A null result covers both a missing response and XML with no root element.
		if (digiTicketCitations is null)
		{
			_logger.LogInformation(
				"Response from digiTICKET for Citations was null. This is likely because no Citations are available for export for '{databaseName}'",
				sceCustomerDatabase.DatabaseName);
			return;
		}

		if (digiTicketCitations.SceMetadataCitation.Length < 1)
		{
			_logger.LogInformation(
				"No citations available from digiTICKET for '{databaseName}'",
				sceCustomerDatabase.DatabaseName);
			return;
		}

		_logger.LogInformation(
			"{CitationCount} citations available to process for '{databaseName}'",
			digiTicketCitations.SceMetadataCitation.Length,
			sceCustomerDatabase.DatabaseName);

		// Map the incident ids back to our database, since the Incident Id is what
		// we are using to track Unique Incidents in the api.
		IList<Citation> citationsInDigiTicket = new List<Citation>();

		// Every incident id from this export is collected so existing local citations for them can
		// be looked up in one query.
		var incidentIdsToSkip = new List<int>();
		foreach (var citation in digiTicketCitations.SceMetadataCitation)
		{
			incidentIdsToSkip.Add(
				citation.IncidentId); // if they come through with the same incident number, we don't want to send it to the BCA.
		}

		citationsInDigiTicket = sceCustomerDatabase.GetCitationsByIncidentIds(incidentIdsToSkip);

		// For this part we are safer to just reference the foreign key value, since they were already matched by citation numbers
		// Now, double loop here isn't ideal, but IDs probably max out around 200, and Incidents Ids around 10-20 - meaning a max of 4000 comparisons.
		// A simple dictionary lookup may FAIL if we lose a Charging ID there because of duplicates, or if something goes wrong, since Dictionaries throw errors on duplicate keys
		// The LINQ statement would return null instead of failing, so it's safer to play it safe IMHO and assume the small amount of comparisons will not be a big deal.
		var bcaSynchronizer = new BcaSynchronizer(bcaService, sceCustomerDatabase);

		// Keyed by incident id; TryAdd keeps the first charging id found and ignores duplicates
		// instead of throwing.
		var bcaIdsCache = new Dictionary<int, int>(); // This is safe because citations can only have one BCA ID.
		foreach (var metadataCitation in digiTicketCitations.SceMetadataCitation)
		{
			// If not found, it will add a 0.  Better then an exception since those are more expensive.
			var citation = citationsInDigiTicket.FirstOrDefault(c => c.IncidentId == metadataCitation.IncidentId && c.BcaChargingId != null);
			if (citation is not null)
			{
                // BcaChargingId must be numeric; int.Parse throws on any other text and aborts the
                // run.
                bcaIdsCache.TryAdd(citation.IncidentId, int.Parse(citation.BcaChargingId!));
			}
		}

		// Submit any that need submitting to the BCA
		List<CitationValidationErrorResult> citationsNotSentToBca;
		try
		{
			citationsNotSentToBca = await bcaSynchronizer.SubmitCitationCollection(
				digiTicketCitations,
				bcaIdsCache);
		}
		catch (Exception)
		{
			_logger.LogError("Could not successfully submit new citations to the BCA.");
			throw;
		}

		// Citations the BCA step rejected are reported before the status sync so their reasons
		// reach digiTICKET.
		if (citationsNotSentToBca.Count > 0)
		{
			await digiTicketSynchronizer.UpdateUnSubmittableCitations(citationsNotSentToBca);
		}

		// Sync Current Citation Statuses to digiTICKET
		try
		{
			await digiTicketSynchronizer.SyncCitations(settings.DigiTicketUpdateStatusTicketCount);
		}
		catch (Exception)
		{
			_logger.LogError("Could not sync citations to digiTICKET.");
			throw;
		}
	}

	/// <summary>
	/// Status-only cycle: refresh BCA statuses for a batch of active citations, then push results
	/// to digiTICKET.
	/// </summary>
	public async Task GetExistingCitationStatuses(
		BcaService bcaService,
		DigiTicketService digiTicketService,
		SceCustomerDatabase sceCustomerDatabase,
		string digiTicketExporter,
		Settings settings)
	{
		// Digiticket citation synchronizer - still useful!
		var digiTicketSynchronizer = new DigiTicketSynchronizer(digiTicketService, sceCustomerDatabase, digiTicketExporter);

		// First, gather all active citations that are not AcceptedByMncis
		IList<Citation> activeCitations;
		try
		{
			// Citations with no ProcessStatus are kept so the BCA sync can assign one.
			activeCitations = sceCustomerDatabase
				.GetActiveCitations(settings.BcaGetStatusBatchIncidentCount).Where(c =>
					c.ProcessStatus is null || c.ProcessStatus.BcaStatusType != BcaStatusType.AcceptedByMncis)
				.ToList();
		}
		catch (Exception)
		{
			_logger.LogError("Error retrieving citations from '{databaseName}' database. Cannot continue.", sceCustomerDatabase.DatabaseName);
			throw;
		}

		if (activeCitations is null || activeCitations.Count < 1)
		{
			_logger.LogInformation("No active citations available to process for '{databaseName}'", sceCustomerDatabase.DatabaseName);
			return;
		}

		_logger.LogInformation(
			"{CitationCount} citations available to process for '{databaseName}'",
			activeCitations.Count,
			sceCustomerDatabase.DatabaseName);

		// Second, synchronize those citations against the BCA
		var bcaSynchronizer = new BcaSynchronizer(bcaService, sceCustomerDatabase);

		try
		{
			await bcaSynchronizer.SyncCitations(activeCitations);
		}
		catch (Exception)
		{
			_logger.LogError("Could not successfully submit a GetStatusBatch request to the BCA.");
			throw;
		}

		// Third, update the citation statuses in digiTICKET
		try
		{
			await digiTicketSynchronizer.SyncCitations(settings.DigiTicketUpdateStatusTicketCount);
		}
		catch (Exception)
		{
			_logger.LogError("Could not sync existing citations to digiTICKET.");
			throw;
		}
	}
}
