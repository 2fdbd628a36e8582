/*
 * Wraps a remote ticket-export HTTP API. Each public method serializes its argument to JSON and
 * passes it, with a path constant and an HTTP verb, to DigiTicketApiRequestBase. That helper
 * appends the path to the base URL, attaches the Basic credential computed once in the
 * constructor, and sends the request. It throws on a non-success status and deserializes the body
 * case-insensitively into the requested type. GET calls also carry a JSON body.
 */
using Microsoft.Extensions.Logging;
using Vellalor.SecureCitationExport.DigiTicket.Model.Json;
using Vellalor.Utilities;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace Vellalor.SecureCitationExport.DigiTicket;

public class DigiTicketService
{
    #region Private Constants
    /// <summary>
    /// Each path is appended to the base URL's existing path, so a base path of /svc yields
    /// /svc/api/AutoExport/AutoExport.
    /// </summary>
    private const string API_PATH_AUTO_EXPORT = "/api/AutoExport/AutoExport";
    private const string API_PATH_GET_TICKET_STATUS = "/api/AutoExport/GetTicketStatus";
    private const string API_PATH_UPDATE_TICKET_STATUS = "/api/AutoExport/UpdateTicketStatus";
    private const string API_PATH_UPDATE_AUTO_EXPORT_STATUS = "/api/AutoExport/UpdateAutoExportStatus";

    private const string AUTH_SCHEME = "Basic";
    #endregion

    #region Private Fields
    private readonly ILogger _Logger;

    private readonly string _DigiTicketUrl;
    private readonly string _AuthenticationParameter;

    private readonly JsonSerializerOptions _JsonSerializerOptions;
    #endregion

    #region Constructor
    public DigiTicketService(
        string digiTicketUrl,
        string digiTicketServiceAccountUsername,
        string digiTicketServiceAccountPassword)
    {
        _Logger = ApplicationLogging.Factory.CreateLogger<DigiTicketService>();

        _DigiTicketUrl = digiTicketUrl;

        // Standard Basic credential: Base64 of the UTF-8 text "username:password" (for example
        // "u:p" becomes "dTpw"), reused for every request.
        _AuthenticationParameter = Convert.ToBase64String(
            Encoding.UTF8.GetBytes(
                $"{digiTicketServiceAccountUsername}:{digiTicketServiceAccountPassword}"));

        // Lets camelCase JSON property names bind to the PascalCase model properties.
        _JsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };
    }
    #endregion

    #region API Methods
    public async Task<AutoExportData?> GetAutoExportData(AutoExportRequest autoExportRequest)
    {
        JsonContent content = JsonContent.Create(autoExportRequest);
        IList<AutoExportData?>? autoExportData = await DigiTicketApiRequestBase<IList<AutoExportData?>?>(
            API_PATH_AUTO_EXPORT, HttpMethod.Get, content);

        // Null covers an empty body, a JSON null and an empty array; otherwise only the first
        // element is returned.
        if (autoExportData is null || autoExportData.Count < 1) return null;

        return autoExportData[0];
    }

    public async Task<IList<TicketStatusInfo?>?> GetTicketStatus(IList<int> ticketIds)
    {
        JsonContent content = JsonContent.Create(ticketIds);
        return await DigiTicketApiRequestBase<IList<TicketStatusInfo?>?>(
            API_PATH_GET_TICKET_STATUS, HttpMethod.Get, content);
    }

    public async Task<IList<TicketStatusInfo?>?> UpdateTicketStatus(IList<TicketStatusInfo> ticketStatusInfos)
    {
        JsonContent content = JsonContent.Create(ticketStatusInfos);
        return await DigiTicketApiRequestBase<IList<TicketStatusInfo?>?>(
            API_PATH_UPDATE_TICKET_STATUS, HttpMethod.Put, content);
    }

    public async Task<bool?> UpdateAutoExportStatus(UpdateAutoExportStatusRequest updateAutoExportStatusRequest)
    {
        JsonContent content = JsonContent.Create(updateAutoExportStatusRequest);
        // Called with non-nullable bool, so an empty body gives false rather than null.
        return await DigiTicketApiRequestBase<bool>(
            API_PATH_UPDATE_AUTO_EXPORT_STATUS, HttpMethod.Put, content);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Throws HttpRequestException on a non-2xx status, and JsonException if the body is not valid
    /// JSON for T.
    /// </summary>
    private async Task<T?> DigiTicketApiRequestBase<T>(string path, HttpMethod method, JsonContent jsonContent)
    {
        UriBuilder uriBuilder = new(_DigiTicketUrl);
        uriBuilder.Path += path;

        using HttpClient httpClient = new();
        _Logger.LogInformation("Sending {httpMethod} request to {uri}", method, uriBuilder.Uri);

        using HttpRequestMessage request = new(method, uriBuilder.Uri);
        request.Headers.Authorization = new(AUTH_SCHEME, _AuthenticationParameter);
        request.Content = jsonContent;

        HttpResponseMessage response = await httpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();

        string jsonResponse = await response.Content.ReadAsStringAsync();
        // An empty body yields default(T), which is null for the list result types.
        return !string.IsNullOrEmpty(jsonResponse)
            ? JsonSerializer.Deserialize<T>(jsonResponse, _JsonSerializerOptions)
            : default;
    }
    #endregion
}
