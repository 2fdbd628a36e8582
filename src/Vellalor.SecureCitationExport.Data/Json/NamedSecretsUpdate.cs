/*
 * Named secrets to set by key, and keys to delete; either may be null.
 */
using System.Collections.Generic;

namespace Vellalor.SecureCitationExport.Data.Json
{
    public class NamedSecretsUpdate
    {
        public Dictionary<string, string>? Update { get; set; }
        public List<string>? Delete { get; set; }
    }
}
