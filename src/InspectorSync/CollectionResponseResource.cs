/*
 * Holds a deserialized collection response whose items arrive in the JSON "values" array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace InspectorSync
{
    public class CollectionResponseResource<T> : LinkResourceCollection
    {
        [JsonProperty("values")]
        public List<T> Values { get; set; }

        public override string LinkId => "";
    }
}
