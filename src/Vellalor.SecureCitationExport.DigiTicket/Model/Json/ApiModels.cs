/*
 * Plain data classes for the JSON request and response bodies of the export API. String and list
 * properties start empty, so a freshly created instance serializes them as empty values rather
 * than null.
 */
using System;
using System.Collections.Generic;

namespace Vellalor.SecureCitationExport.DigiTicket.Model.Json;

public class AutoExportData
{
    public string Name { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string XmlKey { get; set; } = string.Empty;
}

public class AutoExportRequest
{
    public string ExporterName { get; set; } = string.Empty;
    public int Quantity { get; set; }
    /// <summary>
    /// Unset bounds stay null and are sent as JSON null.
    /// </summary>
    public DateTime? BecameEligibleFrom { get; set; }
    public DateTime? BecameEligibleTo { get; set; }
    public List<string> CitationNumbersToExclude { get; set; } = [];
    public bool? IsCitationNumbersToExcludeRaw { get; set; } = default;
    public bool? IncludePreviouslyExported { get; set; } = default;
}

public class TicketStatusInfo
{
    public int TicketId { get; set; }
    public string ProcessStatus { get; set; } = string.Empty;
    public DateTime? ProcessedDate { get; set; }
    public string? Reason { get; set; }
}

public class UpdateAutoExportStatusRequest
{
    public string ExporterName { get; set; } = string.Empty;
    public List<int> TicketIds { get; set; } = [];
    /// <summary>
    /// Null unless the caller sets it, so the request can carry no outcome at all.
    /// </summary>
    public bool? IsSuccess { get; set; }
}
