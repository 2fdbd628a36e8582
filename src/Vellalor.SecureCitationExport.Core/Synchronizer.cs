/*
 * Runs the two sync passes for one customer database between a citation source and a partner
 * service. SubmitCitations reads qualifying active citations, asks the source for their metadata,
 * looks up stored charging ids, submits the batch to the partner, stores successful results and
 * hands rejected ones back to the source. SyncCitations reads citations not yet fully accepted,
 * asks the partner for their status and stores the answers. Both end in SyncWithSource, which
 * sends the currently active citations to the source and stores what it returns; partner calls
 * also receive the database's InsertSceRequests and InsertSceResponses methods as callbacks.
 */
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.Data;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using Vellalor.SecureCitationExport.Data.Xml;
using Vellalor.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Vellalor.SecureCitationExport.Core
{
    public class Synchronizer
    {
        private readonly ISyncSource _syncSource;
        private readonly ISyncPartner _syncPartner;
        /// <summary>
        /// The one customer database read and written by every pass; its InsertSceRequests and
        /// InsertSceResponses are also handed to the partner.
        /// </summary>
        private readonly SceCustomerDatabase _sceCustomerDatabase;
        private readonly ILogger _logger;

        public Synchronizer(ISyncSource syncSource, ISyncPartner syncPartner, SceCustomerDatabase sceCustomerDatabase)
        {
            _syncSource = syncSource;
            _syncPartner = syncPartner;
            _sceCustomerDatabase = sceCustomerDatabase;
            // The logger comes from the static ApplicationLogging factory, not from the
            // constructor arguments.
            _logger = ApplicationLogging.Factory.CreateLogger<Synchronizer>();
        }

        public ISyncSource SyncSource { get => _syncSource; }
        public ISyncPartner SyncPartner { get => _syncPartner; }

        /// <summary>
        /// Steps run in a fixed order: fetch metadata from the source, look up stored charging ids,
        /// submit to the partner, store successes, hand failures back to the source, then sync with
        /// the source. An exception that is logged and rethrown at any step skips every later step.
        /// </summary>
        public async Task SubmitCitations()
        {
            // Only citations that already have a process status are sent as the source request. A
            // citation with BCA status Pending or AcceptedByMncis, or SCE status Pending or Accepted,
            // qualifies, and any one of these is enough.
            var citationCollection = _sceCustomerDatabase.GetActiveCitations().Where(c =>
                c.ProcessStatus != default
                && (
                    c.ProcessStatus.BcaStatusType == BcaStatusType.Pending
                    || c.ProcessStatus.BcaStatusType == BcaStatusType.AcceptedByMncis
                    || c.ProcessStatus.SceStatusType == StatusType.Pending
                    || c.ProcessStatus.SceStatusType == StatusType.Accepted
                )
            ).ToList();

            SceMetadataCitationCollection metadataCitationCollection;
            try
            {
                // HttpRequestException is caught first so connection errors log their status code,
                // which can be null; any other exception is logged as a failure to read the
                // response. Both are rethrown.
                metadataCitationCollection = await _syncSource.GetCitations(citationCollection);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError("HTTP Error while connecting to {syncSource} to get citations. Error code: {statusCode}", _syncSource.SourceName, ex.StatusCode);
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception while deserializing {syncSource} response for Citations: {exceptionMessage}", _syncSource.SourceName, ex.Message);
                throw;
            }

            // A null response and an empty array both end the run here, so neither the partner
            // submit nor SyncWithSource happens.
            if (metadataCitationCollection == default)
            {
                _logger.LogInformation("Response from {syncSource} for Citations was null. This is likely because no Citations are available for export for '{databaseName}'", _syncSource.SourceName, _sceCustomerDatabase.DatabaseName);
                return;
            }
            else if (metadataCitationCollection.SceMetadataCitation.Length < 1)
            {
                _logger.LogInformation("No citations available from {syncSource} for '{databaseName}'", _syncSource.SourceName, _sceCustomerDatabase.DatabaseName);
                return;
            }
            else
            {
                _logger.LogInformation("{CitationCount} citations available to process for '{databaseName}'", metadataCitationCollection.SceMetadataCitation.Length, _sceCustomerDatabase.DatabaseName);
            }

            //Get the existing Citation Collection so the current BCA data can be included
            IList<Citation> existingCitations = new List<Citation>();
            List<int> citationIncidentIds = new List<int>();
            List<int> citationTicketIds = new List<int>();

            // Every metadata citation adds its incident id; only ticket ids above zero are kept.
            // Example: incident 7 with tickets 0 and 41 plus incident 8 with none gives incident
            // ids [7, 8] and ticket ids [41].
            foreach (SceMetadataCitation sceMetadataCitation in metadataCitationCollection.SceMetadataCitation)
            {
                citationIncidentIds.Add(sceMetadataCitation.IncidentId);
                if (sceMetadataCitation.Tickets != null && sceMetadataCitation.Tickets.Length > 0)
                {
                    foreach (Ticket ticket in sceMetadataCitation.Tickets)
                    {
                        if (ticket.TicketId > 0) citationTicketIds.Add(ticket.TicketId);
                    }
                }
            }
            // The lookup uses ticket ids if any were found, and incident ids as well, so that
            // citations that carry only incident ids are still matched.
            if (citationTicketIds.Count > 0)
            {
                // The two result lists are concatenated without removing duplicates, ticket
                // matches first, so a citation found by both ids appears twice.
                existingCitations = _sceCustomerDatabase.GetCitationsByTicketIds(citationTicketIds)
                    .Concat(_sceCustomerDatabase.GetCitationsByIncidentIds(citationIncidentIds)).ToList();
            }
            else
            {
                existingCitations = _sceCustomerDatabase.GetCitationsByIncidentIds(citationIncidentIds);
            }

            //Get a function that returns the current BCA charging ID for this item in the SubmitCitationCollections function
            Func<int?, int?, string> getBcaChargingId = (incidentId, ticketId) =>
            {
                string result = null;
                // The lambda captures existingCitations and is handed to the partner. A ticket id
                // takes precedence: with ticket 41 and incident 7, only a citation with TicketId
                // 41 counts, and if none exists the result is null even when incident 7 has a
                // stored charging id. The incident id is used only when no ticket id is given.
                if (ticketId.HasValue)
                {
                    var citation = existingCitations.FirstOrDefault(c => c.TicketId == ticketId);
                    if (citation != null) result = citation.BcaChargingId;
                }
                else if (incidentId.HasValue)
                {
                    var citation = existingCitations.FirstOrDefault(c => c.IncidentId == incidentId);
                    if (citation != null) result = citation.BcaChargingId;
                }
                return result;
            };

            SubmitCitationCollectionResult submitCitationCollectionResult;
            try
            {
                // The partner receives the metadata, the charging id lookup and the two insert
                // methods as callbacks; its result splits citations into successful ones and
                // failed ones with errors.
                submitCitationCollectionResult = await _syncPartner.SubmitCitationCollection(metadataCitationCollection, getBcaChargingId, _sceCustomerDatabase.InsertSceRequests, _sceCustomerDatabase.InsertSceResponses);
            }
            catch (Exception)
            {
                _logger.LogError("Could not successfully submit new citations to {syncPartner}.", _syncPartner.PartnerName);
                throw;
            }

            //Insert statuses into SCE Database (one transaction)
            try
            {
                // A failure to store successful statuses is logged with their remote ids and
                // rethrown, so the caller does not take the run for a success.
                if (submitCitationCollectionResult.SuccessfulCitations.Any())
                {
                    _sceCustomerDatabase.InsertOrUpdateCitations(submitCitationCollectionResult.SuccessfulCitations);
                }
            }
            catch (Exception ex)
            {
                // The log lists every successful charging id, for example "A1, B2", so the
                // statuses that were not stored can be traced.
                _logger.LogError(ex, "Could not successfully insert or update citations with BcaChargingIds {bcaChargingIds}.", string.Join(", ", submitCitationCollectionResult.SuccessfulCitations.Select(c => c.BcaChargingId)));
                throw;
            }

            //Handle citations that failed validation
            if (submitCitationCollectionResult.FailedCitationsWithErrors.Any())
            {
                // The source decides what to do with each rejected citation and returns the
                // citations whose status should change; this call has no try block, so an
                // exception from it skips SyncWithSource without a log entry here.
                var unsubmittableCitations = await _syncSource.HandleUnSubmittableCitations(submitCitationCollectionResult.FailedCitationsWithErrors);
                //Update SCE only with the status changes we know are successful
                if (unsubmittableCitations.Count > 0)
                {
                    _logger.LogInformation("Updating SCE Ticket Statuses for {count} Unsubmittable Tickets.", unsubmittableCitations.Count);
                    _sceCustomerDatabase.InsertOrUpdateCitations(unsubmittableCitations);
                }
            }

            try
            {
                // Runs even when nothing was submitted successfully, so the source still gets
                // current statuses.
                await SyncWithSource();
            }
            catch (Exception)
            {
                _logger.LogError("Could not sync citations to {syncSource}.", _syncSource.SourceName);
                throw;
            }
        }

        /// <summary>
        /// Same shape as SubmitCitations without the source metadata step: read citations not yet
        /// accepted, ask the partner for their status, store the answers, then sync with the
        /// source.
        /// </summary>
        public async Task SyncCitations()
        {
            //  get citations that have not been acknowledged.
            var citationCollection = new List<Citation>();
            try
            {
                // This is the reverse of the submit filter. It keeps citations with no status yet,
                // and any citation not both BCA AcceptedByMncis and SCE Accepted. The database read is
                // capped at MaxSyncIncidentCount before filtering, so fewer may remain.
                citationCollection.AddRange(_sceCustomerDatabase.GetActiveCitations(_syncPartner.SyncSettings.MaxSyncIncidentCount).Where(c =>
                    c.ProcessStatus == default
                    || c.ProcessStatus.BcaStatusType != BcaStatusType.AcceptedByMncis
                    || c.ProcessStatus.SceStatusType != StatusType.Accepted
                ));
            }
            catch (Exception)
            {
                _logger.LogError("Error retrieving citations from '{databaseName}' database. Cannot continue.", _sceCustomerDatabase.DatabaseName);
                throw;
            }
            // An empty list ends the run before the partner call, so SyncWithSource is also
            // skipped.
            if (citationCollection == null || citationCollection.Count < 1)
            {
                _logger.LogInformation("No active citations available to process for '{databaseName}'", _sceCustomerDatabase.DatabaseName);
                return;
            }
            else
            {
                _logger.LogInformation("{CitationCount} citations available to process for '{databaseName}'", citationCollection.Count, _sceCustomerDatabase.DatabaseName);
            }

            IList<Citation> citationStatuses;
            try
            {
                //  get status updates from BCA
                citationStatuses = await _syncPartner.SyncCitations(citationCollection, _sceCustomerDatabase.InsertSceRequests, _sceCustomerDatabase.InsertSceResponses);
            }
            catch (Exception)
            {
                _logger.LogError("Could not successfully get citation statuses from {syncPartner}.", _syncPartner.PartnerName);
                throw;
            }

            try
            {
                if (citationStatuses.Any())
                {
                    //  update citations database with status updates
                    _sceCustomerDatabase.InsertOrUpdateCitations(citationStatuses);
                }
            }
            catch (Exception)
            {
                // This failure is logged without rethrowing, so SyncWithSource below still runs
                // with whatever the database holds.
                _logger.LogError("Could not successfully insert or update citations after syncing with {syncPartner}.", _syncPartner.PartnerName);
            }

            // sync citations to Ticketing system
            try
            {
                await SyncWithSource();
            }
            catch (Exception)
            {
                _logger.LogError("Could not sync existing citations to {syncSource}.", _syncSource.SourceName);
                throw;
            }
        }

        /// <summary>
        /// Re-reads active citations from the database after the pass's writes, so statuses just
        /// stored reach the source; the read is capped by the source's MaxUpdateTicketCount,
        /// separate from the partner's MaxSyncIncidentCount. The source returns the citations it
        /// changed, which are stored only if there are any. Exceptions are not caught here and
        /// reach the caller's catch.
        /// </summary>
        private async Task SyncWithSource()
        {
            var activeCitations = _sceCustomerDatabase.GetActiveCitations(_syncSource.SyncSettings.MaxUpdateTicketCount);

            var updatedCitations = await _syncSource.SyncCitations(activeCitations);

            if(updatedCitations.Count > 0)
            {
                _logger.LogInformation("Updating SCE Ticket Statuses for {count} {syncSource} Tickets.", updatedCitations.Count, _syncSource.SourceName);
                _sceCustomerDatabase.InsertOrUpdateCitations(updatedCitations);
            }
        }
    }
}
