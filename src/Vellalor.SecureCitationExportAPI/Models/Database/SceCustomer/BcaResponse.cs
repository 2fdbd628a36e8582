using Microsoft.Data.SqlClient;
using System;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
  /// <summary>
  /// Specific object that represents a single record from the BcaResponse table.
  /// </summary>
  internal class BcaResponse : DatabaseObject<BcaResponse>
  {
    /// <summary>
    /// Gets or sets the value returned from BCA for CorrelationId property.
    /// </summary>
    [DatabaseColumn("1.0")]
    public string? BcaCorrelationId { get; set; }
    /// <summary>
    /// Marked as the identity column, so it is the value used to find this row.
    /// </summary>
    [DatabaseColumn("1.0")]
    [DatabaseIdentityColumn]
    public int BcaResponseId { get; set; }
    /// <summary>
    /// Gets or sets the timestamp indicating when the BCA response was received.
    /// </summary>
    [DatabaseColumn("1.0")]
    public DateTime ReceivedDate { get; set; }
    /// <summary>
    /// Gets or sets the category of the response, indicating whether it was successful or an error.
    /// </summary>
    [DatabaseColumn("1.0")]
    public string? ResponseCategory { get; set; }
    /// <summary>
    /// Gets or sets the full XML content of the response received from BCA.
    /// </summary>
    [DatabaseColumn("1.0")]
    public string? ResponseXml { get; set; }
    /// <summary>
    /// Gets or sets the source application identifier from BCA response.
    /// </summary>
    [DatabaseColumn("1.0")]
    public string? SourceApplication { get; set; }
    /// <summary>
    /// The message ID that accompanied the submission to BCA.
    /// </summary>
    [DatabaseColumn("1.0")]
    public string? SubmittedMessageId { get; set; }

    protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
    {
      // Rows from schemas older than the minimum are refused instead of being read with columns
      // that may not exist.
      if (schemaVersion < new Version(MINIMUM_VERSION)) throw new NotSupportedException($"Schema version {schemaVersion} is not supported");

      if (schemaVersion >= new Version(MINIMUM_VERSION))
      {
        BcaResponseId = reader.GetInt32(reader.GetOrdinal(nameof(BcaResponseId)));

        // Each optional text column is checked for NULL first; a NULL leaves the property null
        // instead of throwing.
        var submittedMessageIdOrdinal = reader.GetOrdinal(nameof(SubmittedMessageId));
        if (!reader.IsDBNull(submittedMessageIdOrdinal)) SubmittedMessageId = reader.GetString(submittedMessageIdOrdinal);

        var bcaCorrelationIdOrdinal = reader.GetOrdinal(nameof(BcaCorrelationId));
        if (!reader.IsDBNull(bcaCorrelationIdOrdinal)) BcaCorrelationId = reader.GetString(bcaCorrelationIdOrdinal);

        var sourceApplicationOrdinal = reader.GetOrdinal(nameof(SourceApplication));
        if (!reader.IsDBNull(sourceApplicationOrdinal)) SourceApplication = reader.GetString(sourceApplicationOrdinal);

        var responseCategoryOrdinal = reader.GetOrdinal(nameof(ResponseCategory));
        if (!reader.IsDBNull(responseCategoryOrdinal)) ResponseCategory = reader.GetString(responseCategoryOrdinal);

        var responseXmlOrdinal = reader.GetOrdinal(nameof(ResponseXml));
        if (!reader.IsDBNull(responseXmlOrdinal)) ResponseXml = reader.GetString(responseXmlOrdinal);

        // ReceivedDate is required: it is read without a NULL check and marked as UTC, matching
        // the other timestamps read in these models.
        ReceivedDate = DateTime.SpecifyKind(reader.GetDateTime(reader.GetOrdinal(nameof(ReceivedDate))), DateTimeKind.Utc);
      }
    }
  }
}
