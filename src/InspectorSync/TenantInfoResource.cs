/*
 * Public tenant information from the tenancy service: a production flag, alias, id, identity
 * domain, registered applications and services. Program uses the identity domain as the base of
 * the token endpoint and takes the TaskServices entry from Services. LinkId is the tenant id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace InspectorSync
{
    public class TenantInfoResource : LinkResourceCollection
    {
        [JsonProperty("isProductionTenant")]
        public bool IsProductionTenant { get; set; }

        [JsonProperty("tenantAlias")]
        public string TenantAlias { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("auth0Domain")]
        public string Auth0Domain { get; set; }

        [JsonProperty("auth0Apps", NullValueHandling = NullValueHandling.Ignore)]
        public List<Auth0AppInfoResource> Auth0Apps { get; set; }

        [JsonProperty("services", NullValueHandling = NullValueHandling.Ignore)]
        public List<ServiceResource> Services { get; set; }

        public override string LinkId => TenantId;
    }
}
