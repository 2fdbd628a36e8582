// Stand-in for digiTICKET: the four /api/AutoExport/* endpoints that 006's DigiTicketService calls,
// behind Basic authentication with the account it was started with. Its incidents (incident id,
// tickets with ids and citation numbers, the BCA citation XML) come from a JSON data file; it
// stores the statuses it is sent and which tickets each exporter has finished.
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;
using Vellalor.SecureCitationExport.DigiTicket.Model.Json;
using Vellalor.SecureCitationExport.DigiTicket.Model.Xml;

namespace Stubs;

public sealed class DigiTicketStandIn
{
    public const string INITIAL_STATUS = "ELIGIBLE";

    public sealed record DataTicket(int TicketId, string CitationNumber);

    public sealed record DataIncident(int IncidentId, string Exporter, List<DataTicket> Tickets, string? CitationXml);

    private readonly object _lock = new();
    private readonly List<DataIncident> _incidents;
    private readonly Dictionary<int, TicketStatusInfo> _statuses = [];
    private readonly HashSet<(string Exporter, int TicketId)> _exported = [];
    private readonly string _authorization;

    public DigiTicketStandIn(string dataFile, string username, string password)
    {
        _incidents = JsonSerializer.Deserialize<List<DataIncident>>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
        foreach (var ticket in _incidents.SelectMany(i => i.Tickets))
        {
            _statuses[ticket.TicketId] = new TicketStatusInfo { TicketId = ticket.TicketId, ProcessStatus = INITIAL_STATUS, ProcessedDate = DateTime.UtcNow };
        }
    }

    public bool IsExported(string exporter, int ticketId)
    {
        lock (_lock)
        {
            return _exported.Contains((exporter, ticketId));
        }
    }

    public void Map(IEndpointRouteBuilder routes, string host)
    {
        var api = routes.MapGroup("/api/AutoExport").RequireHost(host).AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization == _authorization ? await next(context) : Results.Unauthorized());

        api.MapGet("/AutoExport", async (HttpRequest request) =>
        {
            var export = (await request.ReadFromJsonAsync<AutoExportRequest>())!;
            var excluded = export.CitationNumbersToExclude.ToHashSet();
            List<SceMetadataCitation> citations;
            lock (_lock)
            {
                citations = _incidents
                    .Where(i => i.Exporter == export.ExporterName)
                    .Select(i => i with { Tickets = i.Tickets.Where(t => !excluded.Contains(t.CitationNumber) && !_exported.Contains((i.Exporter, t.TicketId))).ToList() })
                    .Where(i => i.Tickets.Count > 0)
                    .Take(export.Quantity)
                    .Select(i => new SceMetadataCitation
                    {
                        IncidentId = i.IncidentId,
                        Tickets = i.Tickets.Select(t => new Ticket { TicketId = t.TicketId, CitationNumber = t.CitationNumber }).ToArray(),
                        Any = i.CitationXml is null ? null : Element(i.CitationXml),
                    }).ToList();
            }
            if (citations.Count == 0)
            {
                return Results.Json(Array.Empty<AutoExportData>());
            }
            using var xml = new MemoryStream();
            new XmlSerializer(typeof(SceMetadataCitationCollection)).Serialize(xml, new SceMetadataCitationCollection { SceMetadataCitation = [.. citations] });
            return Results.Json(new[] { new AutoExportData { Name = export.ExporterName, Content = Convert.ToBase64String(xml.ToArray()) } });
        });

        api.MapGet("/GetTicketStatus", async (HttpRequest request) =>
        {
            var ticketIds = (await request.ReadFromJsonAsync<List<int>>())!;
            lock (_lock)
            {
                return Results.Json(ticketIds.Where(_statuses.ContainsKey).Select(id => _statuses[id]).ToList());
            }
        });

        api.MapPut("/UpdateTicketStatus", (List<TicketStatusInfo> statuses) =>
        {
            lock (_lock)
            {
                var stored = statuses.Where(s => _statuses.ContainsKey(s.TicketId)).ToList();
                stored.ForEach(s => _statuses[s.TicketId] = s);
                return Results.Json(stored);
            }
        });

        api.MapPut("/UpdateAutoExportStatus", (UpdateAutoExportStatusRequest update) =>
        {
            lock (_lock)
            {
                update.TicketIds.ForEach(id => _exported.Add((update.ExporterName, id)));
            }
            return Results.Json(true);
        });
    }

    private static XmlElement Element(string xml)
    {
        var document = new XmlDocument();
        document.LoadXml(xml);
        return document.DocumentElement!;
    }
}
