/*
 * Maps one row of the EChargingServiceMessage table onto an object and formats it as a one-line
 * log string. InitializeFromReader fills the properties from the current SqlDataReader row,
 * looking each column up by the property's name, so renaming a property also changes the column it
 * reads. ToString then prints the message level followed by only the non-empty fields.
 */
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceCustomer
{
    public class EChargingServiceMessage : DatabaseObject<EChargingServiceMessage>
    {
        public const string TABLE_NAME = nameof(EChargingServiceMessage);

        [DatabaseColumn("1.0")]
        public string Code { get; set; }

        /// <summary>
        /// This property has no DatabaseColumn attribute, and InitializeFromReader never sets it;
        /// only the EChargingResponseId key is loaded from the row.
        /// </summary>
        public EChargingResponse EChargingResponse { get; set; }

        [DatabaseColumn("1.0")]
        public int EChargingResponseId { get; set; }

        [DatabaseColumn("1.0")]
        [DatabaseIdentityColumn]
        public int EChargingServiceMessageId { get; set; }

        [DatabaseColumn("1.0")]
        public string Field { get; set; }

        [DatabaseColumn("1.0")]
        public string FieldIndex { get; set; }

        [DatabaseColumn("1.0")]
        public string MessageLevel { get; set; } = string.Empty;

        [DatabaseColumn("1.0")]
        public string Text { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            // A schema older than MINIMUM_VERSION is refused with NotSupportedException rather
            // than read partially.
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException($"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                this.EChargingServiceMessageId = reader.GetInt32(reader.GetOrdinal(nameof(this.EChargingServiceMessageId)));

                var eChargingResponseIdOrdinal = reader.GetOrdinal(nameof(this.EChargingResponseId));
                // Nullable columns are checked first, so on NULL the property keeps its current
                // value (null for the strings, 0 for this id on a new object).
                if (!reader.IsDBNull(eChargingResponseIdOrdinal))
                {
                    this.EChargingResponseId = reader.GetInt32(eChargingResponseIdOrdinal);
                }

                // MessageLevel is read without a NULL check, so this column must hold a value or
                // GetString throws.
                this.MessageLevel = reader.GetString(reader.GetOrdinal(nameof(this.MessageLevel)));

                var fieldIndexOrdinal = reader.GetOrdinal(nameof(this.FieldIndex));
                if (!reader.IsDBNull(fieldIndexOrdinal))
                {
                    this.FieldIndex = reader.GetString(fieldIndexOrdinal);
                }

                var fieldOrdinal = reader.GetOrdinal(nameof(this.Field));
                if (!reader.IsDBNull(fieldOrdinal))
                {
                    this.Field = reader.GetString(fieldOrdinal);
                }

                var textOrdinal = reader.GetOrdinal(nameof(this.Text));
                if (!reader.IsDBNull(textOrdinal))
                {
                    this.Text = reader.GetString(textOrdinal);
                }

                var codeOrdinal = reader.GetOrdinal(nameof(this.Code));
                if (!reader.IsDBNull(codeOrdinal))
                {
                    this.Code = reader.GetString(codeOrdinal);
                }
            }
        }

        public override string ToString()
        {
            // Example: with MessageLevel "Error", Field "Name", and FieldIndex, Text and Code
            // empty, the result is "[Error] Field: Name " with a trailing space after each part.
            var state = new System.Text.StringBuilder($"[{this.MessageLevel}] ");

            if (!string.IsNullOrEmpty(this.FieldIndex))
            {
                state.Append($"FieldIndex: {this.FieldIndex} ");
            }

            if (!string.IsNullOrEmpty(this.Field))
            {
                state.Append($"Field: {this.Field} ");
            }

            if (!string.IsNullOrEmpty(this.Text))
            {
                state.Append($"Text: \"{this.Text}\" ");
            }

            if (!string.IsNullOrEmpty(this.Code))
            {
                state.Append($"Code: {this.Code} ");
            }

            return state.ToString();
        }
    }
}
