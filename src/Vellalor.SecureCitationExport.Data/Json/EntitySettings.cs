/*
 * Settings shape with a version, a map of arbitrary values and a map of named secrets, all
 * required when constructed.
 */
using System.Collections.Generic;

namespace Vellalor.SecureCitationExport.Data.Json
{
    public class EntitySettings
    {
        public required string Version { get; set; }
        public required Dictionary<string, object> Values { get; set; }
        public required Dictionary<string, string> NamedSecrets { get; set; }
    }
}
