/*
 * Maps one DigiTicketServiceAccount row holding an id, username, password and active flag.
 * InitializeFromReader copies all four columns from the current reader row and rejects schemas
 * below MINIMUM_VERSION.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Vellalor.SecureCitationExport.Data.Database.SceManagement
{
    public class DigiTicketServiceAccount :
        DatabaseObject<DigiTicketServiceAccount>
    {
        [DatabaseColumn(MINIMUM_VERSION)]
        public bool Active { get; set; }

        [DatabaseColumn(MINIMUM_VERSION)]
        [DatabaseIdentityColumn]
        public int DigiTicketServiceAccountId { get; set; }

        protected override void InitializeFromReader(SqlDataReader reader, Version schemaVersion)
        {
            if (schemaVersion < new Version(MINIMUM_VERSION))
            {
                throw new NotSupportedException(
                    $"Schema version {schemaVersion} is not supported");
            }

            if (schemaVersion >= new Version(MINIMUM_VERSION))
            {
                this.DigiTicketServiceAccountId = reader.GetInt32(reader.GetOrdinal("DigiTicketServiceAccountId"));
                // Username and Password are read without NULL checks, so a NULL in either column
                // makes GetString throw. These properties are declared further down; member order
                // within a class does not matter.
                this.Username = reader.GetString(reader.GetOrdinal("Username"));
                this.Password = reader.GetString(reader.GetOrdinal("Password"));
                this.Active = reader.GetBoolean(reader.GetOrdinal("Active"));
            }
        }

        [DatabaseColumn(MINIMUM_VERSION)]
        public string Password { get; set; } = String.Empty;

        [DatabaseColumn(MINIMUM_VERSION)]
        public string Username { get; set; } = String.Empty;

    }
}
