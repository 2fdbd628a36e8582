/*
 * Carries one failed validation: the citation it concerns, the source that reported it, and the
 * message. The four constants are the source labels offered here, but the constructor accepts any
 * string, so Source is not limited to them.
 */
using Vellalor.SecureCitationExport.Data.Database.SceCustomer;

namespace Vellalor.SecureCitationExport.Data
{
    public class CitationValidationErrorResult
    {
        public const string SOURCE_SCE = "SCE";
        public const string SOURCE_BCA = "BCA";
        public const string SOURCE_ECHARGING = "eCharging";
        public const string SOURCE_NO_ID_ASSIGNED = "No Charging ID";

        public CitationValidationErrorResult(Citation citation, string source, string validationMessage)
        {
            Citation = citation;
            Source = source;
            ValidationMessage = validationMessage;
        }

        public Citation Citation { get; set; }
        public string Source { get; set; }
        public string ValidationMessage { get; set; }
    }
}
