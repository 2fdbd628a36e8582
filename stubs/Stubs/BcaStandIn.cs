// Stand-in for the BCA eCharging service: a SOAP 1.1 endpoint for SubmitCitation and
// GetCitationStatus (the contract of 005's BCAServices). It checks the header's submitting-system
// credentials against the ones it was started with, assigns charging ids, keeps each citation's
// status text and answers from what it holds. POST /status/{chargingId}?status=TEXT moves a
// status on, as the court would.
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BCAServices;

namespace Stubs;

public sealed class BcaStandIn(IReadOnlyDictionary<string, string> submittingSystems)
{
    public const string SUBMITTED_STATUS = "Submitted to BCA";
    public const string UNKNOWN_CITATION_ERROR = "Citation ID does not exist in eCharging";
    public const int MAX_VALUE_LENGTH = 100;

    private const string SOAP_NAMESPACE = "http://schemas.xmlsoap.org/soap/envelope/";
    private const string HEADER_NAMESPACE = "http://bca-xml.x.state.mn.us/header/1.4/";
    private const string CITATION_NAMESPACE = "http://bca.xml.state.mn.us/Citation/1.0";

    private readonly object _lock = new();
    private readonly Dictionary<int, string> _statuses = [];
    private int _lastChargingId = 70000;

    public void Map(IEndpointRouteBuilder routes, string host)
    {
        routes.MapPost("/status/{chargingId:int}", (int chargingId, string status) =>
        {
            lock (_lock)
            {
                if (!_statuses.ContainsKey(chargingId))
                {
                    return Results.NotFound();
                }
                _statuses[chargingId] = status;
            }
            return Results.Ok();
        }).RequireHost(host);

        routes.MapPost("/{**path}", async (HttpRequest request) =>
        {
            var envelope = new XmlDocument();
            envelope.LoadXml(await new StreamReader(request.Body).ReadToEndAsync());
            var namespaces = new XmlNamespaceManager(envelope.NameTable);
            namespaces.AddNamespace("s", SOAP_NAMESPACE);
            namespaces.AddNamespace("h", HEADER_NAMESPACE);
            var headerElement = envelope.SelectSingleNode("/s:Envelope/s:Header/h:Header", namespaces) as XmlElement;
            var bodyElement = envelope.SelectSingleNode("/s:Envelope/s:Body/*", namespaces) as XmlElement;
            if (headerElement is null || bodyElement is null)
            {
                return Fault("The message has no BCA Header or no body.");
            }
            var header = Deserialize<Header>(headerElement);
            var authenticated = header.SubmittingSystemID is not null
                && submittingSystems.TryGetValue(header.SubmittingSystemID, out var password) && password == header.SubmittingSystemPassword;

            switch (bodyElement.LocalName)
            {
                case "SubmitCitation":
                    var submit = Deserialize<SubmitCitationRequestType>(bodyElement);
                    if (submit.Any is null || submit.Any.LocalName != "Citation" || submit.Any.NamespaceURI != CITATION_NAMESPACE)
                    {
                        return Fault("OSB-382500: The request carries no Citation element in " + CITATION_NAMESPACE + ".");
                    }
                    return Soap(Submit(authenticated, submit), "SubmitCitationResponse", "http://bca.xml.state.mn.us/SubmitCitationResponse/1.0");
                case "GetCitationStatus":
                    var query = Deserialize<GetCitationStatusRequestType>(bodyElement);
                    return Soap(GetStatus(authenticated, query), "GetCitationStatusResponse", "http://bca.xml.state.mn.us/GetCitationStatusResponse/1.0");
                default:
                    return Fault($"Unknown operation {bodyElement.LocalName}.");
            }
        }).RequireHost(host);
    }

    private SubmitCitationResponseType Submit(bool authenticated, SubmitCitationRequestType submit)
    {
        if (!authenticated)
        {
            return Rejected<SubmitCitationResponseType>(ResponseStatusCodeType.Item401, StatusDescriptionCodeType.AuthenticationFailed,
                "The submitting system id or password is not valid.");
        }

        var messages = submit.Any!.SelectNodes("//*[not(*)]")!.Cast<XmlElement>()
            .Where(element => element.InnerText.Length > MAX_VALUE_LENGTH)
            .Select(element => new MessageType
            {
                MessageLevel = MessageTypeMessageLevel.ERROR,
                Code = "MaxLength",
                Field = new Field { Value = element.LocalName },
                Text = $"The value '{element.InnerText}' is longer than {MAX_VALUE_LENGTH} characters.",
            }).ToArray();
        if (messages.Length > 0)
        {
            return new SubmitCitationResponseType
            {
                StatusCode = ResponseStatusCodeType.Item200,
                StatusDescriptionText = StatusDescriptionCodeType.ValidationError,
                StatusDescriptionTextSpecified = true,
                ServiceMessage = messages,
            };
        }

        int chargingId;
        lock (_lock)
        {
            chargingId = submit.CitationIDSpecified && _statuses.ContainsKey(submit.CitationID) ? submit.CitationID : ++_lastChargingId;
            _statuses[chargingId] = SUBMITTED_STATUS;
        }
        return new SubmitCitationResponseType
        {
            StatusCode = ResponseStatusCodeType.Item200,
            StatusDescriptionText = StatusDescriptionCodeType.Success,
            StatusDescriptionTextSpecified = true,
            CitationID = chargingId,
            CitationIDSpecified = true,
        };
    }

    private GetCitationStatusResponseType GetStatus(bool authenticated, GetCitationStatusRequestType query)
    {
        if (!authenticated)
        {
            return Rejected<GetCitationStatusResponseType>(ResponseStatusCodeType.Item401, StatusDescriptionCodeType.AuthenticationFailed,
                "The submitting system id or password is not valid.");
        }
        lock (_lock)
        {
            return new GetCitationStatusResponseType
            {
                StatusCode = ResponseStatusCodeType.Item200,
                StatusDescriptionText = StatusDescriptionCodeType.Success,
                StatusDescriptionTextSpecified = true,
                CitationStatuses = (query.CitationID ?? []).Select(id => _statuses.TryGetValue(id, out var status)
                    ? new BCAServices.StatusType { CitationID = id, CitationStatus = status }
                    : new BCAServices.StatusType { CitationID = id, ErrorMessage = UNKNOWN_CITATION_ERROR }).ToArray(),
            };
        }
    }

    private static T Rejected<T>(ResponseStatusCodeType code, StatusDescriptionCodeType description, string text) where T : ResponseBaseType, new() => new()
    {
        StatusCode = code,
        StatusDescriptionText = description,
        StatusDescriptionTextSpecified = true,
        ServiceMessage = [new MessageType { MessageLevel = MessageTypeMessageLevel.ERROR, Code = code.ToString()["Item".Length..], Text = text }],
    };

    private static T Deserialize<T>(XmlElement element)
    {
        var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(element.LocalName) { Namespace = element.NamespaceURI });
        using var reader = new XmlNodeReader(element);
        return (T)serializer.Deserialize(reader)!;
    }

    private static IResult Soap<T>(T body, string elementName, string elementNamespace) => Envelope(writer =>
        new XmlSerializer(typeof(T), new XmlRootAttribute(elementName) { Namespace = elementNamespace }).Serialize(writer, body), 200);

    private static IResult Fault(string message) => Envelope(writer =>
    {
        writer.WriteStartElement("s", "Fault", SOAP_NAMESPACE);
        writer.WriteElementString("faultcode", "s:Client");
        writer.WriteElementString("faultstring", message);
        writer.WriteEndElement();
    }, 500);

    private static IResult Envelope(Action<XmlWriter> writeBody, int statusCode)
    {
        var text = new StringBuilder();
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            writer.WriteStartElement("s", "Envelope", SOAP_NAMESPACE);
            writer.WriteStartElement("s", "Body", SOAP_NAMESPACE);
            writeBody(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        return Results.Content(text.ToString(), "text/xml; charset=utf-8", statusCode: statusCode);
    }
}
