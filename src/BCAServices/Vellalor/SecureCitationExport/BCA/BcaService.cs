/*
 * Builds BCA eCharging SOAP headers and bodies and sends them through a new BCAExportServiceClient
 * on every call. Each request starts with CreateSubmitHeader or CreateGetStatusBatchHeader and one
 * of the body builders. The send method then attaches the header to the body and goes through
 * SendAsync. SendAsync refuses when connectToBca is false, opens an HTTP binding that matches the
 * endpoint's scheme, closes the client after a reply and aborts it on failure. Every header gets a
 * new message id, the agency's identity fields and the WS-Addressing routing for its operation.
 */
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using BCAServices;

namespace Vellalor.SecureCitationExport.BCA;

/// <summary>
/// Builds the BCA eCharging headers and bodies for one submitting agency and sends them through the
/// generated client. With connectToBca false no request leaves the process: the two send methods
/// throw InvalidOperationException instead.
/// </summary>
public class BcaService
{
    /// <summary>
    /// These must equal the Action values on BCAExportService's operations, because each header
    /// repeats them in its WS-Addressing routing.
    /// </summary>
    private const string ACTION_SUBMIT_CITATION = "http://bca.xml.state.mn.us/eCharging/1.0/SubmitCitation";
    private const string ACTION_GET_CITATION_STATUS = "http://bca.xml.state.mn.us/eCharging/1.0/GetCitationStatus";

    private readonly string _ApplicationGuid;
    private readonly string _SubmittingAgencyName;
    private readonly string _Ori;
    private readonly string _SubmittingSystemId;
    private readonly string _SubmittingSystemPassword;
    private readonly string _RequestUserId;
    private readonly string _ServiceEndpoint;
    /// <summary>
    /// When false, SendAsync throws before any client is created, though headers and bodies can
    /// still be built.
    /// </summary>
    private readonly bool _ConnectToBca;
    private readonly string _DeviceIpAddress;

    public BcaService(string applicationGuid, string submittingAgencyName, string ori, string submittingSystemId, string submittingSystemPassword,
        string requestUserId, string serviceEndpoint, bool connectToBca, string deviceIpAddress)
    {
        _ApplicationGuid = applicationGuid;
        _SubmittingAgencyName = submittingAgencyName;
        _Ori = ori;
        _SubmittingSystemId = submittingSystemId;
        _SubmittingSystemPassword = submittingSystemPassword;
        _RequestUserId = requestUserId;
        // Throws UriFormatException on an endpoint that is not an absolute URI.
        _ServiceEndpoint = new Uri(serviceEndpoint).AbsoluteUri;
        _ConnectToBca = connectToBca;
        _DeviceIpAddress = deviceIpAddress;
    }

    /// <summary>
    /// A Submission-category header for SubmitCitation.
    /// </summary>
    public Header CreateSubmitHeader()
    {
        return CreateHeader(RequestCategory.Submission, "SubmitCitation", ACTION_SUBMIT_CITATION);
    }

    /// <summary>
    /// A Query-category header for GetCitationStatus.
    /// </summary>
    public Header CreateGetStatusBatchHeader()
    {
        return CreateHeader(RequestCategory.Query, "GetCitationStatus", ACTION_GET_CITATION_STATUS);
    }

    public SubmitCitationRequest CreateSubmitBody(XmlElement citation)
    {
        // CitationIDSpecified stays false, so XmlSerializer writes no CitationID element and the
        // request is a first submission.
        return new SubmitCitationRequest { SubmitCitation = new SubmitCitationRequestType { Any = citation } };
    }

    /// <summary>
    /// A resubmission: the citation is sent again under the charging id BCA assigned before.
    /// </summary>
    public SubmitCitationRequest CreateSubmitBody(XmlElement citation, int bcaChargingId)
    {
        var body = CreateSubmitBody(citation);
        // XmlSerializer writes CitationID only when CitationIDSpecified is true. Without the next
        // line the charging id would not be sent.
        body.SubmitCitation.CitationID = bcaChargingId;
        body.SubmitCitation.CitationIDSpecified = true;
        return body;
    }

    public GetCitationStatusRequest CreateGetStatusBatchBody(List<int> bcaChargingIds)
    {
        // Sends all ids in one request. The list is copied to an array, so later changes to the
        // list do not affect the body.
        return new GetCitationStatusRequest { GetCitationStatus = new GetCitationStatusRequestType { CitationID = bcaChargingIds.ToArray() } };
    }

    public async Task<SubmitCitationResponseType> SubmitCitationAsync(Header header, SubmitCitationRequest body)
    {
        // The header is a MessageHeader member of the body's message contract, so it has to be set
        // before sending. A body reused with a new header is overwritten.
        body.Header = header;
        var response = await SendAsync(client => client.SubmitCitationAsync(body));
        return response.SubmitCitationResponseType;
    }

    public async Task<GetCitationStatusResponseType> GetCitationStatusAsync(Header header, GetCitationStatusRequest body)
    {
        body.Header = header;
        var response = await SendAsync(client => client.GetCitationStatusAsync(body));
        return response.GetCitationStatusResponseType;
    }

    /// <summary>
    /// A new binding and client are made for each request. After a reply the client is closed; on
    /// any exception it is aborted, because a faulted channel cannot be closed, and the exception
    /// is rethrown unchanged.
    /// </summary>
    private async Task<T> SendAsync<T>(Func<BCAExportServiceClient, Task<T>> send)
    {
        if (!_ConnectToBca)
        {
            throw new InvalidOperationException("ConnectToBca is false; no request was sent to BCA eCharging.");
        }

        // An https endpoint gets transport security and any other scheme gets none.
        // MaxReceivedMessageSize is raised from its default of 65536 bytes so that large responses
        // are not rejected.
        var binding = new BasicHttpBinding(_ServiceEndpoint.StartsWith("https", StringComparison.OrdinalIgnoreCase)
            ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
        {
            MaxReceivedMessageSize = int.MaxValue
        };
        var client = new BCAExportServiceClient(binding, new EndpointAddress(_ServiceEndpoint));
        try
        {
            var result = await send(client);
            await client.CloseAsync();
            return result;
        }
        catch (Exception)
        {
            client.Abort();
            throw;
        }
    }

    private Header CreateHeader(RequestCategory requestCategory, string eventName, string action)
    {
        // One Guid serves as both SubmittedMessageID and, with the "urn:uuid:" prefix, the
        // WS-Addressing MessageID, so the two always match.
        var messageId = Guid.NewGuid().ToString();
        return new Header
        {
            RequestCategory = requestCategory,
            EventName = eventName,
            SubmittingEntityORI = _Ori,
            SubmittingEntityDeviceID = _DeviceIpAddress,
            SubmittedMessageID = messageId,
            SubmittingSystemID = _SubmittingSystemId,
            SubmittingSystemPassword = _SubmittingSystemPassword,
            RequestDetails = new RequestDetailType
            {
                RequestCreatedDateTime = DateTime.UtcNow,
                RequestEntityName = _SubmittingAgencyName,
                RequestEntityORI = _Ori,
                RequestEntityDeviceID = _DeviceIpAddress,
                RequestEntityApplication = _ApplicationGuid,
                RequestEntityApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version!.ToString(),
                RequestUserID = _RequestUserId,
            },
            WSA = new WSAType
            {
                MessageID = new AttributedURIType { Value = "urn:uuid:" + messageId },
                RoutingInfo = [new WSATypeRoutingInfo { To = new AttributedURIType { Value = _ServiceEndpoint }, Action = new AttributedURIType { Value = action } }],
            },
        };
    }
}
