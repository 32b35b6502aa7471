/*
 * Represents an inspector account, whether read from the service or built from a directory user.
 * Equality compares the UPN case-insensitively under the current culture. The display name is
 * compared exactly as well, unless display-name syncing is turned off.
 */
using System;

namespace InspectorSync
{
    class Inspector : LinksResource
    {
        public Guid ID { get; set; }

        public string Upn { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// The value is written and read as the enum name, such as "ADFS", rather than as a number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public LoginType LoginType { get; set; }
        

        public override bool Equals(object obj)
        {
            var inspector = obj as Inspector;
            if (inspector == null)
            {
                return false;
            }
            var upnMatch = string.Compare(Upn, inspector.Upn, StringComparison.CurrentCultureIgnoreCase) == 0;
            var displayNameMatch = true;
            if (Program.SyncDisplayNames)
            {
                displayNameMatch = string.Equals(DisplayName, inspector.DisplayName);
            }
            return upnMatch && displayNameMatch;
        }
    }
}
