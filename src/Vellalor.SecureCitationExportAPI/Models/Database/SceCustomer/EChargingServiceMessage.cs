/*
 * Holds one service message attached to an e-charging response and renders it as a readable line.
 * InitializeFromReader fills the row from a SqlDataReader. Only the identity and MessageLevel are
 * required; the other columns keep their defaults on NULL. ToString starts from MessageLevel and
 * adds only the parts that are non-empty.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExportAPI.Models.Database.SceCustomer
{
    public class EChargingServiceMessage : DatabaseObject<EChargingServiceMessage>
    {
        [DatabaseColumn("1.0")]
        public string? Code { get; set; }

        /// <summary>
        /// Navigation property without a column attribute; InitializeFromReader links the parent
        /// only through EChargingResponseId.
        /// </summary>
        public EChargingResponse? EChargingResponse { get; set; }

        [DatabaseColumn("1.0")]
        public int EChargingResponseId { get; set; }

        [DatabaseColumn("1.0"), DatabaseIdentityColumn]
        public int EChargingServiceMessageId { get; set; }

        [DatabaseColumn("1.0")]
        public string? Field { get; set; }

        [DatabaseColumn("1.0")]
        public string? FieldIndex { get; set; }

        /// <summary>
        /// Required column: it is read without an IsDBNull check, so a NULL MessageLevel makes the
        /// load throw.
        /// </summary>
        [DatabaseColumn("1.0")]
        public string MessageLevel { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string? Text { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                EChargingServiceMessageId = reader.GetInt32(reader.GetOrdinal("EChargingServiceMessageId"));

                // A NULL response id leaves the int at 0.
                var ord = reader.GetOrdinal("EChargingResponseId");
                if (!reader.IsDBNull(ord))
                {
                    EChargingResponseId = reader.GetInt32(ord);
                }

                MessageLevel = reader.GetString(reader.GetOrdinal("MessageLevel"));

                ord = reader.GetOrdinal("FieldIndex");
                if (!reader.IsDBNull(ord))
                {
                    FieldIndex = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("Field");
                if (!reader.IsDBNull(ord))
                {
                    Field = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("Text");
                if (!reader.IsDBNull(ord))
                {
                    Text = reader.GetString(ord);
                }

                ord = reader.GetOrdinal("Code");
                if (!reader.IsDBNull(ord))
                {
                    Code = reader.GetString(ord);
                }
            }
        }

        /// <summary>
        /// Each part present adds a label and a trailing space, so the result always ends in a
        /// space. For example, level Error, Field Name and Text Required give "[Error] Field: Name
        /// Text: "Required" ". A null or empty MessageLevel still yields the "[] " prefix.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder($"[{MessageLevel}] ");

            if (!string.IsNullOrEmpty(FieldIndex))
            {
                sb.Append($"FieldIndex: {FieldIndex} ");
            }

            if (!string.IsNullOrEmpty(Field))
            {
                sb.Append($"Field: {Field} ");
            }

            if (!string.IsNullOrEmpty(Text))
            {
                sb.Append($"Text: \"{Text}\" ");
            }

            if (!string.IsNullOrEmpty(Code))
            {
                sb.Append($"Code: {Code} ");
            }

            return sb.ToString();
        }
    }
}
