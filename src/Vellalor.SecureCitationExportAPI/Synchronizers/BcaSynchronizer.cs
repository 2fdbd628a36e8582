/*
 * Exchanges citations with the BCA eCharging service and records each exchange in the SCE customer
 * database. SyncCitations sends one status batch for existing charging ids, maps each returned
 * status to a process status and saves only the citations whose status changed.
 * SubmitCitationCollection submits each incident one at a time, deciding a process status from the
 * response or from the exception that SubmitCitation raised. Citations that received a charging id
 * are saved, and the rest are returned to the caller. Every call to the service inserts its
 * request header before sending and stores the service's response (or fault) afterwards.
 */
using BCAServices;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Vellalor.SecureCitationExport.BCA;
using Vellalor.SecureCitationExport.DigiTicket.Model.Xml;
using Vellalor.SecureCitationExportAPI.Models;
using Vellalor.SecureCitationExportAPI.Models.Database;
using Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer;

using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Xml;

using Citation = Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer.Citation;

namespace Vellalor.SecureCitationExportAPI.Synchronizers
{
    internal class BcaSynchronizer
    {
        /// <summary>
        /// Pause taken before every incident submission, including the first, so consecutive
        /// submissions are spaced at least this far apart.
        /// </summary>
        private const int SUBMISSION_DELAY_SECONDS = 1;

        private readonly ILogger _Logger;
        private readonly BcaService _BcaService;
        private readonly SceCustomerDatabase _SceCustomerDatabase;

        public BcaSynchronizer(BcaService bcaService, SceCustomerDatabase sceCustomerDatabase)
        {
            // The logger comes from the application-wide static factory rather than the
            // constructor, so callers only supply the service and the database.
            _Logger = Utilities.ApplicationLogging.Factory.CreateLogger<BcaSynchronizer>();
            _BcaService = bcaService;
            _SceCustomerDatabase = sceCustomerDatabase;
        }

        /// <summary>
        /// Requires every citation to already carry a BcaChargingId. Statuses are matched back to
        /// citations by that id as a string, so it must read exactly as the service echoes it. A
        /// failure in any stage is logged and rethrown, and nothing is saved for the citations once
        /// a stage fails.
        /// </summary>
        public async Task SyncCitations(IList<Citation> citations)
        {
            List<int> bcaChargingIds;

            try
            {
                // Distinct sends each id once even when several citations (for example several
                // tickets of one incident) share it. A value that is not numeric makes
                // Convert.ToInt32 throw, and the whole sync is aborted.
                bcaChargingIds = citations.Select(c => Convert.ToInt32(c.BcaChargingId))
                    .Distinct()
                    .ToList();
            }
            catch (Exception)
            {
                _Logger.LogInformation("One or more Citations has a BcaChargingId that could not be converted to an int.");
                throw;
            }

            _Logger.LogInformation("Performing GetStatusBatch for the following BcaChargingIds: {BcaChargingIds}", string.Join(", ", bcaChargingIds));

            // The header is created before the body because its message id is reused below as the
            // key of the stored EChargingResponse.
            var header = _BcaService.CreateGetStatusBatchHeader();

            GetCitationStatusRequest body;
            try
            {
                body = _BcaService.CreateGetStatusBatchBody(bcaChargingIds);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "Could not create GetStatusBatch Xml body.");
                throw;
            }

            try
            {
                // The request is recorded before it is sent, so an attempt is on file even if the
                // call to the service fails.
                _SceCustomerDatabase.InsertSceRequest(header);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "An exception occurred while inserting the SceRequest into the database.");
                throw;
            }

            // Send GetStatus request and wait for the requests to be returned
            GetCitationStatusResponseType citationStatusResponse;
            try
            {
                citationStatusResponse = await _BcaService.GetCitationStatusAsync(header, body);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "An unexpected exception occurred while attempting to get citation status response from BCA " +
                    "eCharging. The system may be down or the address may be incorrect.");
                throw;
            }

            // Key is the BcaChargingId for the Citation, Value is a tuple of the CitationStatus and the CourtCaseNumber + ErrorMessage.
            var updatedBcaChargingIds = new Dictionary<string, (string? CitationStatus, string? CourtCaseNumberAndError)>();

            // Storing the response and building the status lookup share one try block. A repeated
            // CitationID in the response makes Dictionary.Add throw, which is reported as an
            // insert failure and aborts the sync.
            try
            {
                var eChargingResponse = new EChargingResponse()
                {
                    MessageId = header.WSA.MessageID.Value,
                    StatusCode = citationStatusResponse.StatusCode.ToString(),
                    StatusDescription = citationStatusResponse.StatusDescriptionText.ToString(),
                    ResponseDate = DateTime.UtcNow
                };

                if ((citationStatusResponse.CitationStatuses != null) && (citationStatusResponse.CitationStatuses.Length > 0))
                {
                    foreach (var status in citationStatusResponse.CitationStatuses)
                    {
                        var eChargingCitationStatus = new EChargingCitationStatus()
                        {
                            EChargingCitationId = status.CitationID,
                            Status = status.CitationStatus,
                            CourtCaseNumber = status.CourtCaseNumber,
                            ErrorMessage = status.ErrorMessage
                        };

                        // Court case number and error are folded into one string, which becomes
                        // both the status lookup key below and the citation's LastErrorMessage.
                        var courtCaseNumberAndError = FormatCourtCaseAndError(status.CourtCaseNumber, status.ErrorMessage);
                        updatedBcaChargingIds.Add(status.CitationID.ToString(), (status.CitationStatus, courtCaseNumberAndError));

                        eChargingResponse.EChargingCitationStatuses.Add(eChargingCitationStatus);
                    }
                }

                if (citationStatusResponse.ServiceMessage != null && citationStatusResponse.ServiceMessage.Length > 0)
                {
                    eChargingResponse.EChargingServiceMessages = GetServiceMessages(citationStatusResponse.ServiceMessage);
                }

                _SceCustomerDatabase.InsertEChargingResponse(eChargingResponse);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "An exception occurred while inserting the EChargingResponse into the database.");
                throw;
            }

            // Update the SCE Citations
            var updateCitations = new List<Citation>();
            foreach (var citation in citations)
            {
                // Citations whose id is missing from the response are left untouched.
                if (updatedBcaChargingIds.TryGetValue(citation.BcaChargingId!, out var statusAndError))
                {
                    ProcessStatus processStatus;

                    // Status precedence: an explicit BCA status wins, then the combined text. That
                    // text is non-empty when only a court case number was returned, so "Court Case
                    // Number: X" alone is looked up as an error message. Only when both are empty
                    // does the status fall back to Unknown.
                    if (statusAndError.CitationStatus is not null)
                    {
                        processStatus = _SceCustomerDatabase.LookupProcessStatusByBcaStatus(statusAndError.CitationStatus);
                    }
                    else if (!string.IsNullOrEmpty(statusAndError.CourtCaseNumberAndError))
                    {
                        processStatus = _SceCustomerDatabase.LookupProcessStatusByBcaErrorMessage(statusAndError.CourtCaseNumberAndError);
                    }
                    else
                    {
                        // First throws if the cache holds no Unknown row, which aborts the sync
                        // before anything is saved.
                        processStatus = _SceCustomerDatabase.ProcessStatusCache
                            .First(x => x.BcaStatusType == BcaStatusType.Unknown);

                        _Logger.LogWarning("Could not determine the status of Citation with BcaChargingId {BcaChargingId}. Defaulting to Unknown. A developer should investigate {DatabaseName}.",
                            citation.BcaChargingId, _SceCustomerDatabase.DatabaseName);
                    }

                    // Unchanged citations are skipped, so their modified date and sync flag are
                    // not disturbed. Changed ones are marked unsynced and reactivated.
                    if (!processStatus.Equals(citation.ProcessStatus))
                    {
                        citation.ProcessStatus = processStatus;
                        citation.LastErrorMessage = statusAndError.CourtCaseNumberAndError;
                        citation.ModifiedDate = DateTime.UtcNow;
                        citation.IsSynced = false;
                        citation.Active = true;

                        updateCitations.Add(citation);
                    }
                }
            }

            try
            {
                // Called even when no citation changed, in which case the list is empty.
                _SceCustomerDatabase.InsertOrUpdateCitations(updateCitations);
            }
            catch (Exception ex)
            {
                _Logger.LogError(ex, "Could not successfully insert or update citation.");
                throw;
            }
        }

        /// <summary>
        /// Processes incidents sequentially and returns one CitationValidationErrorResult per
        /// ticket that got no charging id. The dictionary maps incident ids to charging ids already
        /// issued, so those incidents are resubmitted under their existing id. SubmitCitation
        /// failures that concern one incident are recorded and the loop continues. SQL, socket and
        /// other exceptions stop any later incidents from being attempted.
        /// </summary>
        public async Task<List<CitationValidationErrorResult>> SubmitCitationCollection(SceMetadataCitationCollection sceMetadataCitationCollection,
            Dictionary<int, int> incidentIdBcaChargingIdDictionary)
        {
            var isCanceled = false;
            var unsubmittableCitations = new List<CitationValidationErrorResult>();

            SceSubmissionException? sceSubmissionException = null;
            BcaSchemaException? bcaSchemaException = null;

            foreach (var sceMetadataCitation in sceMetadataCitationCollection.SceMetadataCitation)
            {
                if (isCanceled)
                {
                    break;
                }

                // Blocks the current thread for the delay instead of awaiting it.
                Task.Delay(SUBMISSION_DELAY_SECONDS * 1000).Wait();

                var newCitationCollection = new List<Citation>();

                // One Citation per ticket. All tickets of an incident share the incident's single
                // submission outcome.
                foreach (var ticket in sceMetadataCitation.Tickets)
                {
                    var newCitation = new Citation
                    {
                        IncidentId = sceMetadataCitation.IncidentId,
                        TicketId = ticket.TicketId,
                        CitationNumber = ticket.CitationNumber
                    };

                    newCitationCollection.Add(newCitation);
                }

                SubmitCitationResponseType? response = null;

                try
                {
                    if (incidentIdBcaChargingIdDictionary.TryGetValue(sceMetadataCitation.IncidentId, out var existingBcaChargingId))
                    {
                        response = await SubmitCitation(sceMetadataCitation.Any!, existingBcaChargingId);
                    }
                    else
                    {
                        response = await SubmitCitation(sceMetadataCitation.Any!);
                    }
                }
                catch (SceSubmissionException ex)
                {
                    sceSubmissionException = ex;
                    _Logger.LogError(ex.InnerException, "Could not submit citation with IncidentNumber {incidentNumber} to the BCA due to an SCE Submission Exception." +
                        "See InnerException for details.", sceMetadataCitation.IncidentId);
                }
                catch (BcaSchemaException ex)
                {
                    bcaSchemaException = ex;
                    _Logger.LogError(ex, "Could not submit citation with IncidentNumber {incidentNumber} to the BCA due to a BCA Schema Exception.", sceMetadataCitation.IncidentId);
                }
                catch (SqlException ex)
                {
                    _Logger.LogError(ex, "Could not submit new citation to the BCA due to a SQL Exception with the SCE Customer Database. Canceling further attempts.");
                    isCanceled = true;
                }
                catch (SocketException ex)
                {
                    _Logger.LogError(ex, "A Socket exception occurred while submitting a new citation to the BCA. Canceling further attempts.");
                    isCanceled = true;
                }
                catch (Exception ex)
                {
                    _Logger.LogError(ex, "An unexpected exception occurred while attempting to submit to BCA eCharging. The system may be down or the address may be incorrect. Canceling further attempts");
                    isCanceled = true;
                }

                string? resultCode = null;
                var resultDescriptionText = string.Empty;

                // Pending is the default and stays only when a response arrived with no error
                // indicator.
                var processStatus = _SceCustomerDatabase.ProcessStatusCache
                    .First(x => x.BcaStatusType == BcaStatusType.Pending);

                var submittableCitations = new List<Citation>();
                var eChargingServiceMessages = new List<EChargingServiceMessage>();
                int? bcaChargingId = null;

                // Only return new citations with charging ids
                if (response != null)
                {
                    if (response.ServiceMessage != null && response.ServiceMessage.Length > 0)
                    {
                        eChargingServiceMessages = GetServiceMessages(response.ServiceMessage);
                    }

                    // Checks run in order, and the first match sets the result. Status codes whose
                    // enum name begins with Item4 or Item5 mean BCA rejection. Otherwise an
                    // ERROR-level service message means MNCIS rejection, and otherwise a missing
                    // or zero CitationID means rejection with no id assigned.
                    if (response.StatusCode.ToString().StartsWith(nameof(SubmitCitationResponseTypeStatusCode.Item4)))
                    {
                        resultCode = CitationValidationErrorResult.SOURCE_BCA;
                        resultDescriptionText = response.StatusDescriptionText.ToString();
                        processStatus = _SceCustomerDatabase.ProcessStatusCache.First(x => x.BcaStatusType == BcaStatusType.RejectedByBca);
                    }
                    else if (response.StatusCode.ToString().StartsWith(nameof(SubmitCitationResponseTypeStatusCode.Item5)))
                    {
                        resultCode = CitationValidationErrorResult.SOURCE_BCA;
                        resultDescriptionText = response.StatusDescriptionText.ToString();
                        processStatus = _SceCustomerDatabase.ProcessStatusCache.First(x => x.BcaStatusType == BcaStatusType.RejectedByBca);
                    }
                    else if (eChargingServiceMessages.Any(message => message.MessageLevel.Equals(nameof(MessageTypeMessageLevel.ERROR), StringComparison.OrdinalIgnoreCase)))
                    {
                        resultCode = CitationValidationErrorResult.SOURCE_ECHARGING;
                        resultDescriptionText = "One or more validation errors occurred ";
                        processStatus = _SceCustomerDatabase.ProcessStatusCache.First(x => x.BcaStatusType == BcaStatusType.RejectedByMncis);
                    }
                    else if (!(response.CitationIDSpecified && response.CitationID != 0) )
                    {
                        resultCode = CitationValidationErrorResult.SOURCE_NO_ID_ASSIGNED;
                        resultDescriptionText = "No Charging ID was assigned to the citation for an unspecified reason.";
                        processStatus = _SceCustomerDatabase.ProcessStatusCache.First(x => x.BcaStatusType == BcaStatusType.RejectedByBca);
                    }

                    // Evaluated separately from the checks above, so a rejected response that
                    // still carries a nonzero id yields a submittable citation. That citation
                    // keeps the rejection status, and its message is stored as LastErrorMessage.
                    if (response.CitationIDSpecified && response.CitationID != 0)
                    {
                        bcaChargingId = response.CitationID;
                    }
                }
                else if (sceSubmissionException != null)
                {
                    resultCode = CitationValidationErrorResult.SOURCE_SCE;
                    // Prefers the inner exception's full text, which includes its type and stack
                    // trace, over the wrapper's message.
                    resultDescriptionText = sceSubmissionException.InnerException is not null ? sceSubmissionException.InnerException.ToString() : sceSubmissionException.Message;
                    processStatus = _SceCustomerDatabase.ProcessStatusCache.First(x => x.BcaStatusType == BcaStatusType.SceSubmissionError);
                }
                else if (bcaSchemaException != null)
                {
                    resultCode = CitationValidationErrorResult.SOURCE_BCA;
                    resultDescriptionText = bcaSchemaException.Message;
                    processStatus = _SceCustomerDatabase.ProcessStatusCache.First(x => x.BcaStatusType == BcaStatusType.RejectedByBca);
                }


                foreach (var newCitation in newCitationCollection)
                {
                    newCitation.ProcessStatus = processStatus;
                    newCitation.ModifiedDate = DateTime.UtcNow;
                    newCitation.IsSynced = false;
                    newCitation.Active = true;

                    // The message is the description line followed by one line per service
                    // message. It is rebuilt for each ticket, although the content is identical
                    // for every ticket of the incident.
                    var stringBuilder = new StringBuilder();
                    if (!string.IsNullOrEmpty(resultDescriptionText))
                    {
                        stringBuilder.AppendLine(resultDescriptionText);
                    }
                    foreach (var eChargingServiceMessage in eChargingServiceMessages)
                    {
                        stringBuilder.AppendLine(eChargingServiceMessage.ToString());
                    }

                    // Truncates to the column limit with an ellipsis. With a limit of 500 and 620
                    // characters built, the text is cut to 497 and "..." is appended, giving
                    // exactly 500.
                    if (stringBuilder.Length > Citation.LAST_ERROR_MESSAGE_LENGTH)
                    {
                        stringBuilder.Length = Citation.LAST_ERROR_MESSAGE_LENGTH - "...".Length;
                        stringBuilder.Append("...");
                    }

                    if (bcaChargingId != null)
                    {
                        newCitation.BcaChargingId = bcaChargingId.Value.ToString();
                        if (stringBuilder.Length > 0)
                        {
                            // An empty message is not written, so a clean submission does not set
                            // LastErrorMessage to an empty string.
                            newCitation.LastErrorMessage = stringBuilder.ToString();
                        }

                        submittableCitations.Add(newCitation);
                    }
                    else
                    {
                        // A null resultCode happens only when processing was canceled without a
                        // response, and it is passed as an empty string.
                        unsubmittableCitations.Add(new CitationValidationErrorResult(newCitation, resultCode ?? string.Empty, stringBuilder.ToString()));
                    }
                }

                // A database failure here is logged with the incident's charging id and rethrown,
                // so the caller does not take the run for a success.
                try
                {
                    if (submittableCitations.Count > 0)
                    {
                        _SceCustomerDatabase.InsertOrUpdateCitations(submittableCitations);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.LogError(ex, "Could not successfully insert or update the citations of IncidentId {incidentId} with BcaChargingId {bcaChargingId}.", sceMetadataCitation.IncidentId, bcaChargingId);
                    throw;
                }

                // The exception holders are declared outside the loop, so clearing them keeps one
                // incident's failure from classifying the next incident.
                response = null;
                sceSubmissionException = null;
                bcaSchemaException = null;
            }

            return unsubmittableCitations;
        }

        /// <summary>
        /// Returns the service response, or throws SceSubmissionException when the body cannot be
        /// built and BcaSchemaException after a service fault. Socket errors are rethrown, and any
        /// other exception propagates unchanged. The caller turns the first two into per-incident
        /// statuses and cancels on the rest.
        /// </summary>
        private async Task<SubmitCitationResponseType?> SubmitCitation(XmlElement xmlElement, int? bcaChargingId = null)
        {
            string? osbFaultMessage = null;
            SubmitCitationResponseType? response = null;

            var header = _BcaService.CreateSubmitHeader();

            SubmitCitationRequest body;
            try
            {
                // Passing an existing charging id builds a resubmission of that citation rather
                // than a new one.
                body = bcaChargingId != null ? _BcaService.CreateSubmitBody(xmlElement, bcaChargingId.Value) : _BcaService.CreateSubmitBody(xmlElement);

                if (body == null)
                {
                    // A null body is treated as a build failure, so it is wrapped the same way as
                    // an exception thrown by the builder.
                    throw new Exception("SubmitCitationRequest body was null.");
                }
            }
            catch (Exception ex)
            {
                _Logger.LogError("Could not create SubmitCitationRequest Xml body.");
                throw new SceSubmissionException(ex);
            }

            try
            {
                // Recorded before sending, as in SyncCitations, so even faulted submissions leave
                // a request row.
                _SceCustomerDatabase.InsertSceRequest(header);
            }
            catch (Exception)
            {
                _Logger.LogError("An exception occurred while inserting the SceRequest into the database.");
                throw;
            }

            try
            {
                response = await _BcaService.SubmitCitationAsync(header, body);
            }
            catch (FaultException ex)
            {
                // The fault is not rethrown here. It is stored first below and then raised as a
                // BcaSchemaException.
                osbFaultMessage = $"{ex.Code.Name} - {ex.Reason} - {ex.Message}";
                _Logger.LogError(ex, "Could not successfully submit new citation to the BCA for the following reason: {osbFaultMessage}", osbFaultMessage);
            }
            catch (SocketException)
            {
                _Logger.LogError("A Socket exception occurred while submitting a new citation to the BCA. Canceling further attempts.");
                throw;
            }

            if (response != null)
            {
                try
                {
                    var eChargingResponse = new EChargingResponse()
                    {
                        MessageId = header.WSA.MessageID.Value,
                        StatusCode = response.StatusCode.ToString(),
                        StatusDescription = response.StatusDescriptionText.ToString(),
                        ResponseDate = DateTime.UtcNow
                    };

                    // Only a specified CitationID is stored. Unlike the caller, a zero id is still
                    // recorded here.
                    if (response.CitationIDSpecified)
                    {
                        var eChargingCitationStatus = new EChargingCitationStatus
                        {
                            EChargingCitationId = response.CitationID
                        };

                        eChargingResponse.EChargingCitationStatuses.Add(eChargingCitationStatus);
                    }

                    if (response.ServiceMessage != null && response.ServiceMessage.Length > 0)
                    {
                        eChargingResponse.EChargingServiceMessages = GetServiceMessages(response.ServiceMessage);
                    }

                    _SceCustomerDatabase.InsertEChargingResponse(eChargingResponse);
                }
                catch (Exception)
                {
                    _Logger.LogError("An exception occurred while inserting the EChargingResponse into the database.");
                    throw;
                }
            }
            else if (osbFaultMessage != null)
            {
                try
                {
                    // A fault row uses the literal "OSB Fault" as its status code, with the
                    // combined code, reason and message as its description.
                    var eChargingResponse = new EChargingResponse()
                    {
                        MessageId = header.WSA.MessageID.Value,
                        StatusCode = "OSB Fault",
                        StatusDescription = osbFaultMessage,
                        ResponseDate = DateTime.UtcNow
                    };

                    _SceCustomerDatabase.InsertEChargingResponse(eChargingResponse);
                }
                catch (Exception)
                {
                    _Logger.LogError("An exception occurred while inserting the OSB Fault into the EChargingResponse table of the database.");
                    throw;
                }

                throw new BcaSchemaException(osbFaultMessage);
            }

            // Null only if the service call completed without a fault but returned no response
            // object.
            return response;
        }

        /// <summary>
        /// Copies each service message into the database model. The field index and value are
        /// copied only when a field is attached and are left unset otherwise. An empty input array
        /// gives an empty list.
        /// </summary>
        private static List<EChargingServiceMessage> GetServiceMessages(MessageType[] serviceMessages)
        {
            var eChargingServiceMessages = new List<EChargingServiceMessage>();
            foreach (var serviceMessage in serviceMessages)
            {
                var eChargingServiceMessage = new EChargingServiceMessage()
                {
                    MessageLevel = serviceMessage.MessageLevel.ToString(),
                    Code = serviceMessage.Code,
                    Text = serviceMessage.Text,
                };

                if (serviceMessage.Field != null)
                {
                    eChargingServiceMessage.FieldIndex = serviceMessage.Field.index;
                    eChargingServiceMessage.Field = serviceMessage.Field.Value;
                }

                eChargingServiceMessages.Add(eChargingServiceMessage);
            }

            return eChargingServiceMessages;
        }
        /// <summary>
        /// Returns "Court Case Number: C1 | Error: Bad" when both values are present, and "Court
        /// Case Number: C1" or "Error: Bad" when only one is. It returns an empty string when both
        /// are null or empty. TrimEnd removes the trailing space each part leaves.
        /// </summary>
        private static string FormatCourtCaseAndError(string? courtCaseNumber, string? errorMessage)
        {
            var stringBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(courtCaseNumber))
            {
                stringBuilder.Append($"Court Case Number: {courtCaseNumber} ");
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    stringBuilder.Append("| ");
                }
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                stringBuilder.Append($"Error: {errorMessage} ");
            }

            return stringBuilder.ToString().TrimEnd();
        }
    }
}
