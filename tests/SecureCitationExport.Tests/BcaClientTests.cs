/*
 * Tests the BcaService client without any network traffic. It builds submit and status headers and
 * bodies, refuses to send a status request before a connection exists, and round-trips the
 * generated header and response types through XmlSerializer. All four tests use one static
 * BcaService built from fixed values, so the header assertions compare fields against those
 * constructor arguments. The serialization test also checks the XML namespaces that elements and
 * attributes end up in.
 */
using System.Xml;
using System.Xml.Serialization;
using BCAServices;
using Vellalor.SecureCitationExport.BCA;

namespace SecureCitationExport.Tests;

public class BcaClientTests
{
    private static readonly BcaService Service = new("6f1c2a4e-0d7b-4c1e-9a51-3b2f8e7d9c10", "Agency One", "MN0000000", "SCE-SYSTEM-1",
        "bca-password-1", "officer1", "https://bca.example.test/eCharging", false, "10.1.2.3");

    [Fact]
    public void Headers_CarryTheAgencyTheSystemAndOneRoutingEntryForTheEndpoint()
    {
        var submit = Service.CreateSubmitHeader();
        var status = Service.CreateGetStatusBatchHeader();

        // Each header kind pairs a request category with an event name: Submission with
        // SubmitCitation, Query with GetCitationStatus.
        Assert.Equal((RequestCategory.Submission, "SubmitCitation"), (submit.RequestCategory, submit.EventName));
        Assert.Equal((RequestCategory.Query, "GetCitationStatus"), (status.RequestCategory, status.EventName));
        Assert.Equal(("MN0000000", "10.1.2.3", "SCE-SYSTEM-1", "bca-password-1"),
            (submit.SubmittingEntityORI, submit.SubmittingEntityDeviceID, submit.SubmittingSystemID, submit.SubmittingSystemPassword));
        Assert.Equal(("Agency One", "MN0000000", "officer1"), (submit.RequestDetails.RequestEntityName, submit.RequestDetails.RequestEntityORI, submit.RequestDetails.RequestUserID));
        // Assert.Single both requires exactly one routing entry and returns it, so a header with a
        // second routing entry fails here.
        Assert.Equal("https://bca.example.test/eCharging", Assert.Single(submit.WSA.RoutingInfo).To.Value);
        Assert.EndsWith("/SubmitCitation", submit.WSA.RoutingInfo[0].Action.Value);
        // Each created header must carry its own WS-Addressing message ID, even when two headers
        // come from the same service instance.
        Assert.NotEqual(submit.WSA.MessageID.Value, status.WSA.MessageID.Value);
    }

    [Fact]
    public void Bodies_CarryTheCitationAndOnResubmissionTheChargingId()
    {
        var citation = new XmlDocument();
        // An empty Citation element in the citation namespace is enough, because the body only
        // wraps whatever element it is given.
        citation.LoadXml("<Citation xmlns=\"http://bca.xml.state.mn.us/Citation/1.0\"/>");

        var first = Service.CreateSubmitBody(citation.DocumentElement!);
        var again = Service.CreateSubmitBody(citation.DocumentElement!, 70001);

        // Assert.Same checks that the body holds the very element passed in, not a copy of it.
        Assert.Same(citation.DocumentElement, first.SubmitCitation.Any);
        // With no charging ID the CitationIDSpecified flag stays false, so XmlSerializer leaves
        // CitationID out. Passing 70001 sets both the flag and the value.
        Assert.False(first.SubmitCitation.CitationIDSpecified);
        Assert.Equal((true, 70001), (again.SubmitCitation.CitationIDSpecified, again.SubmitCitation.CitationID));
        Assert.Equal([70001, 70002], Service.CreateGetStatusBatchBody([70001, 70002]).GetCitationStatus.CitationID);
    }

    [Fact]
    public async Task WithoutConnectToBca_NoRequestIsSent()
    {
        var body = Service.CreateGetStatusBatchBody([1]);
        // The service was never connected, so the call must fail with InvalidOperationException
        // instead of sending anything.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Service.GetCitationStatusAsync(Service.CreateGetStatusBatchHeader(), body));
    }

    [Fact]
    public void GeneratedTypes_RoundTripThroughXmlSerializerWithTheirNamespaces()
    {
        var response = new SubmitCitationResponseType
        {
            StatusCode = ResponseStatusCodeType.Item401, StatusDescriptionText = StatusDescriptionCodeType.AuthenticationFailed, StatusDescriptionTextSpecified = true,
            ServiceMessage = [new MessageType { MessageLevel = MessageTypeMessageLevel.ERROR, Code = "401", Text = "no", Field = new Field { index = "1", Value = "Id" } }],
            CitationID = 5, CitationIDSpecified = true,
        };
        // Serialize yields an XmlElement. The local-name() XPath finds nodes whatever prefix they
        // were written with, so their namespace URIs can be compared directly.
        var element = Vellalor.Utilities.Xml.Serialize(Service.CreateSubmitHeader());
        Assert.Equal("http://bca-xml.x.state.mn.us/header/1.4/", element.SelectSingleNode("//*[local-name()='RoutingInfo']")!.NamespaceURI);
        Assert.Equal("http://www.w3.org/2005/08/addressing", element.SelectSingleNode("//*[local-name()='MessageID']")!.NamespaceURI);
        Assert.Equal("SCE-SYSTEM-1", Vellalor.Utilities.Xml.Deserialize<Header>(element).SubmittingSystemID);

        var xml = Vellalor.Utilities.Xml.Serialize(response);
        // StatusCode is written as an attribute in the ResponseAttributes namespace, and the enum
        // member Item401 serializes as the text "401".
        Assert.Equal("401", xml.GetAttribute("StatusCode", "http://bca-xml.x.state.mn.us/ResponseAttributes"));
        var back = Vellalor.Utilities.Xml.Deserialize<SubmitCitationResponseType>(xml);
        // nameof gives the plain text "Item4", so this accepts any enum member name that begins
        // with it, such as Item401.
        Assert.StartsWith(nameof(SubmitCitationResponseTypeStatusCode.Item4), back.StatusCode.ToString());
        Assert.Equal((5, "ERROR", "Id"), (back.CitationID, back.ServiceMessage[0].MessageLevel.ToString(), back.ServiceMessage[0].Field.Value));
    }
}
