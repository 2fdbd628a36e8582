using System.Text.Json;
using Vellalor.SecureCitationExport.DigiTicket.Model.Xml;
using Vellalor.Utilities;

namespace SecureCitationExport.Tests;

public class UtilitiesTests
{
    [Fact]
    public void GetStringProperty_ReadsStringsAndNamesThePropertyOnEachFailure()
    {
        var element = JsonDocument.Parse("""{"Name":"abc","Number":5}""").RootElement;

        Assert.Equal("abc", Json.GetStringProperty(element, "Name"));
        Assert.Equal("Missing is missing", Assert.Throws<KeyNotFoundException>(() => Json.GetStringProperty(element, "Missing")).Message);
        Assert.Equal("Number must be of type string", Assert.Throws<InvalidCastException>(() => Json.GetStringProperty(element, "Number")).Message);
        Assert.Throws<InvalidOperationException>(() => Json.GetStringProperty(JsonDocument.Parse("[1]").RootElement, "Name"));
    }
}
