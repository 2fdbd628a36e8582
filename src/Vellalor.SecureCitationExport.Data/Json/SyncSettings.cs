/*
 * Holds a required map from setting names to arbitrary values.
 */
using System.Collections.Generic;

namespace Vellalor.SecureCitationExport.Data.Json
{
    public class SyncSettings
    {
        public required Dictionary<string, object> Values { get; set; }
    }
}
