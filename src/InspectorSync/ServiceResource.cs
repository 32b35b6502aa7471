/*
 * One service entry from the tenant information: its name, the client id used in token requests,
 * and its base URL.
 */
using Newtonsoft.Json;

using System;

namespace InspectorSync
{
    public class ServiceResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("auth0AppClientId")]
        public string Auth0AppClientId { get; set; }

        [JsonProperty("url")]
        public Uri Url { get; set; }
    }
}
