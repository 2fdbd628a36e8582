// The caller's part of the library: the smallest Development sync source and sync partner, which
// the example registers with SceProviderCache. The source hands out the citations of an XML file
// and records the statuses it is sent; the partner assigns remote ids and answers statuses from
// what it was sent (a status moves on only through SetStatus, as a court would move it).
using System.Xml.Serialization;
using Vellalor.SecureCitationExport.Core;
using Vellalor.SecureCitationExport.Data;
using Vellalor.SecureCitationExport.Data.Database;
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;
using Vellalor.SecureCitationExport.Data.Xml;

namespace LibraryExample;

/// <summary>
/// Settings read by the sync source. GetCitations below uses MaxGetTicketCount to cap how many
/// citations it returns, and nothing in this file reads MaxUpdateTicketCount.
/// </summary>
public class DevelopmentSourceSettings : ISyncSourceSettings
{
    public int MaxGetTicketCount { get; set; }
    public int MaxUpdateTicketCount { get; set; }
}

/// <summary>
/// Holds the path of the XML file that GetCitations deserializes again on every call.
/// </summary>
public record DevelopmentSourceValues(string CitationFile);

/// <summary>
/// Neither provider reads its secrets record, because both Create methods ignore their secrets
/// argument.
/// </summary>
public record DevelopmentSourceSecrets(NamedSecret ApiKey);

public record DevelopmentPartnerSecrets(NamedSecret CourtKey);

public class DevelopmentPartnerSettings : ISyncPartnerSettings
{
    public int MaxSyncIncidentCount { get; set; }
}

public record DevelopmentPartnerValues(string Court);

/// <summary>
/// The provider owns TicketStatuses, and every source it creates writes into that one dictionary.
/// The recorded statuses therefore outlive each short-lived source, and the caller can read them
/// from the provider.
/// </summary>
public class DevelopmentSourceProvider : SyncSourceProviderBase<DevelopmentSourceSettings, DevelopmentSourceValues, DevelopmentSourceSecrets>
{
    /// <summary>The status each ticket was last sent, by ticket id.</summary>
    public Dictionary<int, string> TicketStatuses { get; } = [];

    public override string SyncSourceProviderName => "Development source";

    /// <summary>
    /// Creates a new DevelopmentSource on each call, holding a reference back to this provider. The
    /// processStatusCollection and secrets arguments are not used.
    /// </summary>
    public override ISyncSource CreateConcreteSyncSource(ProcessStatusCollection processStatusCollection, DevelopmentSourceSettings settings,
        DevelopmentSourceValues values, DevelopmentSourceSecrets secrets) => new DevelopmentSource(this, settings, values.CitationFile);

    private class DevelopmentSource(DevelopmentSourceProvider provider, DevelopmentSourceSettings settings, string citationFile) : ISyncSource
    {
        public string SourceName => provider.SyncSourceProviderName;

        public ISyncSourceSettings SyncSettings => settings;

        /// <summary>
        /// Reads the whole file, drops every citation that has at least one ticket in the exclusion
        /// list, and keeps the first MaxGetTicketCount in file order. Example: the file has A
        /// (tickets 1, 2), B (3) and C (4); excluding ticket 2 with a maximum of 1 gives just B. A
        /// maximum of 0 gives an empty collection.
        /// </summary>
        public Task<SceMetadataCitationCollection> GetCitations(IList<Citation> citationsToExclude)
        {
            using var file = File.OpenRead(citationFile);
            var collection = (SceMetadataCitationCollection)new XmlSerializer(typeof(SceMetadataCitationCollection)).Deserialize(file)!;
            // Only ticket ids are compared, so one excluded ticket removes its whole incident.
            collection.SceMetadataCitation = collection.SceMetadataCitation
                .Where(c => !c.Tickets.Any(t => citationsToExclude.Any(e => e.TicketId == t.TicketId))).Take(settings.MaxGetTicketCount).ToArray();
            return Task.FromResult(collection);
        }

        public Task<IList<Citation>> SyncCitations(IList<Citation> sceCitations)
        {
            // Takes only citations that are not yet synced and carry a status. ToList fixes that
            // set before the loop sets IsSynced, so the returned list is exactly the citations
            // marked here.
            IList<Citation> updated = sceCitations.Where(c => !c.IsSynced && c.ProcessStatus is not null).ToList();
            foreach (var citation in updated)
            {
                // The indexer overwrites any earlier entry, so each ticket keeps only the last
                // status it was sent.
                provider.TicketStatuses[citation.TicketId] = citation.ProcessStatus.SourceStatus;
                citation.IsSynced = true;
            }
            return Task.FromResult(updated);
        }

        /// <summary>
        /// Records "source: message" for each failed validation in the same dictionary, replacing
        /// any status stored there. Whatever the input, it returns an empty list.
        /// </summary>
        public Task<IList<Citation>> HandleUnSubmittableCitations(IList<CitationValidationErrorResult> results)
        {
            foreach (var result in results)
            {
                provider.TicketStatuses[result.Citation.TicketId] = $"{result.Source}: {result.ValidationMessage}";
            }
            return Task.FromResult<IList<Citation>>([]);
        }
    }
}

public class DevelopmentPartnerProvider : SyncPartnerProviderBase<DevelopmentPartnerSettings, DevelopmentPartnerValues, DevelopmentPartnerSecrets>
{
    /// <summary>
    /// Maps a remote citation id to the partner's status text. All partners this provider creates
    /// share it, and only SubmitCitationCollection and SetStatus write to it.
    /// </summary>
    private readonly Dictionary<string, string> _statuses = [];

    public override string SyncPartnerProviderName => "Development partner";

    /// <summary>Moves a remote citation's status on.</summary>
    public void SetStatus(string remoteCitationId, string status) => _statuses[remoteCitationId] = status;

    /// <summary>
    /// The customer's ProcessStatusCollection is kept so that status text can be turned into
    /// ProcessStatus rows.
    /// </summary>
    public override ISyncPartner CreateConcreteSyncPartner(ProcessStatusCollection processStatusCollection, DevelopmentPartnerSettings settings,
        DevelopmentPartnerValues values, DevelopmentPartnerSecrets secrets) => new DevelopmentPartner(this, processStatusCollection, settings);

    private class DevelopmentPartner(DevelopmentPartnerProvider provider, ProcessStatusCollection statuses, DevelopmentPartnerSettings settings) : ISyncPartner
    {
        public string PartnerName => provider.SyncPartnerProviderName;

        public ISyncPartnerSettings SyncSettings => settings;

        /// <summary>
        /// For each incident it reuses the remote id the lookup returns or mints a new one, and
        /// sets that id's status to "Submitted to BCA". It logs one request and one response, then
        /// adds one success per ticket, so every ticket of an incident shares the same
        /// BcaChargingId.
        /// </summary>
        public Task<SubmitCitationCollectionResult> SubmitCitationCollection(SceMetadataCitationCollection collection, Func<int?, int?, string?> lookupRemoteCitationId,
            Action<List<SceRequest>> insertRequestDelegate, Action<List<SceResponse>> insertResponseDelegate)
        {
            var result = new SubmitCitationCollectionResult();
            foreach (var incident in collection.SceMetadataCitation)
            {
                // Example: with an empty dictionary the first new id is "7001", and after two ids
                // exist the next is "7003". A reused id adds no entry, so Count does not change.
                var remoteId = lookupRemoteCitationId(incident.IncidentId, null) ?? $"{7000 + provider._statuses.Count + 1}";
                // A resubmitted id is set back to "Submitted to BCA" even if SetStatus had moved
                // it on.
                provider._statuses[remoteId] = "Submitted to BCA";
                var trackingId = Guid.NewGuid().ToString();
                // The same tracking id goes on the request and the response so the two can be
                // paired.
                insertRequestDelegate([new SceRequest { IncidentId = incident.IncidentId, EventName = "Submit", RequestCreatedDateTime = DateTime.UtcNow, MessageTrackingId = trackingId, RemoteCitationId = remoteId }]);
                insertResponseDelegate([new SceResponse { ResponseDate = DateTime.UtcNow, MessageTrackingId = trackingId, RemoteCitationId = remoteId }]);
                foreach (var ticket in incident.Tickets)
                {
                    result.AddSuccess(new Citation { IncidentId = incident.IncidentId, TicketId = ticket.TicketId, CitationNumber = ticket.CitationNumber, BcaChargingId = remoteId,
                        ProcessStatus = statuses.LookupByPartnerStatus("Submitted to BCA", StatusCategory.Status), ModifiedDate = DateTime.UtcNow, Active = true });
                }
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Only citations whose mapped status differs from the stored one are returned. Each is
        /// marked IsSynced false, which is the condition the source's SyncCitations selects on.
        /// </summary>
        public Task<IList<Citation>> SyncCitations(IList<Citation> citations, Action<List<SceRequest>> insertRequestDelegate, Action<List<SceResponse>> insertResponseDelegate)
        {
            IList<Citation> changed = [];
            // Citations whose BcaChargingId this partner never issued are skipped and left
            // unchanged.
            foreach (var citation in citations.Where(c => provider._statuses.ContainsKey(c.BcaChargingId)))
            {
                var status = statuses.LookupByPartnerStatus(provider._statuses[citation.BcaChargingId], StatusCategory.Status);
                // Statuses are compared by ProcessStatusId, so a second sync with no SetStatus in
                // between returns an empty list.
                if (status.ProcessStatusId != citation.ProcessStatusId)
                {
                    citation.ProcessStatus = status;
                    citation.IsSynced = false;
                    citation.ModifiedDate = DateTime.UtcNow;
                    changed.Add(citation);
                }
            }
            return Task.FromResult(changed);
        }
    }
}
