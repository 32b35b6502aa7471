/*
 * Base class for resources that carry an href and a list of links. The list starts empty, and
 * subclasses must supply an identifier that is excluded from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace InspectorSync
{
    public abstract class LinkResourceCollection
    {
        [JsonProperty("href")]
        public string HRef { get; set; }

        [JsonProperty("links")]
        public List<LinkResourceTenancy> Links { get; set; }

        [JsonIgnore]
        public abstract string LinkId { get; }

       

        protected LinkResourceCollection() => Links = new List<LinkResourceTenancy>();
    }
}
