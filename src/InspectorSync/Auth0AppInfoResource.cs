/*
 * Describes one identity-provider application registered for a tenant, as read from JSON: its
 * name, environment, client id and secret, and an optional hash and RSA keys. LinkId is the
 * application name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace InspectorSync
{
    public class Auth0AppInfoResource : LinkResourceCollection
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("environment")]
        public string Environment { get; set; }

        /// <summary>
        /// This hides the base Links, and the base constructor does not set it. It therefore stays
        /// null unless the JSON supplies a non-null "links" array.
        /// </summary>
        [JsonProperty("links", NullValueHandling = NullValueHandling.Ignore)]
        public new List<LinkResourceTenancy> Links { get; set; }

        [JsonProperty("auth0ClientId")]
        public string Auth0ClientId { get; set; }

        [JsonProperty("auth0AppSecret")]
        public string Auth0AppSecret {get; set; }

        [JsonProperty("sha256HashAuth0AppSecret", NullValueHandling = NullValueHandling.Ignore)]
        public string Sha256HashAuth0AppSecret {get; set; }

        [JsonProperty("rsaPublicEncryptionKey", NullValueHandling = NullValueHandling.Ignore)]
        public string RsaPublicEncryptionKey {get; set; }
        
        [JsonProperty("rsaPrivateEncryptionKey", NullValueHandling = NullValueHandling.Ignore)]
        public string RsaPrivateEncryptionKey {get; set; }

        public override string LinkId => Name;
    }
}
