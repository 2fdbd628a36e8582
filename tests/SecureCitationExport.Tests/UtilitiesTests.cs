/*
 * Tests two helpers: Json.GetStringProperty's error messages, and Xml.Deserialize reusing its
 * cached serializer on a second call for the same root type.
 */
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
        // A JSON array has no properties, so this case throws InvalidOperationException rather
        // than the missing-key error.
        Assert.Throws<InvalidOperationException>(() => Json.GetStringProperty(JsonDocument.Parse("[1]").RootElement, "Name"));
    }

    [Fact]
    public void Xml_Deserialize_ReusesTheSerializerItBuiltForTheSameRoot()
    {
        var element = Xml.Serialize(new SceMetadataCitationCollection { SceMetadataCitation = [new SceMetadataCitation { IncidentId = 5001 }] });
        // The first call builds and caches the serializer, so the counted call below can only
        // reuse it.
        Xml.Deserialize<SceMetadataCitationCollection>(element);
        var thread = Environment.CurrentManagedThreadId;
        var loaded = 0;
        // Counts assembly loads on this thread only, so loads caused by tests on other threads
        // don't count; zero loads means nothing new was built.
        AssemblyLoadEventHandler count = (_, _) => loaded += Environment.CurrentManagedThreadId == thread ? 1 : 0;

        AppDomain.CurrentDomain.AssemblyLoad += count;
        Assert.Equal(5001, Xml.Deserialize<SceMetadataCitationCollection>(element).SceMetadataCitation.Single().IncidentId);
        AppDomain.CurrentDomain.AssemblyLoad -= count;

        Assert.Equal(0, loaded);
    }
}
