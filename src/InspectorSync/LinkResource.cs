/*
 * A hypermedia link made of a relation name, a target address and an HTTP verb. The verb is
 * serialized as its name.
 */
using Newtonsoft.Json;

namespace InspectorSync
{
    public class LinkResource
    {
        public string Rel { get; set; }

        public string HRef { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public HttpVerb Verb { get; set; }

    }
}
