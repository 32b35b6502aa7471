/*
 * An immutable hypermedia link with a relation, an href and a verb, whose values come only from
 * the constructor. It compares by value with another instance, or with a LinkResource that holds
 * the same three fields. Its hash is built from the same three fields.
 */
using System;
using Newtonsoft.Json;

namespace InspectorSync
{
    public class LinkResourceTenancy : IEquatable<LinkResource>
    {
        [JsonProperty("rel")]
        public string Rel { get; private set; }

        [JsonProperty("href")]
        public string HRef { get; private set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty("verb")]
        public HttpVerb Verb { get; private set; }

        public LinkResourceTenancy(string hRef, string rel, HttpVerb verb)
        {
            Verb = verb;
            Rel = rel;
            HRef = hRef;
        }

        /// <summary>
        /// Matches a LinkResource when Rel and HRef are ordinally equal and the Verb is the same.
        /// </summary>
        public bool Equals(LinkResource other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(Rel, other.Rel) && string.Equals(HRef, other.HRef) && Verb == other.Verb;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The runtime type must be exactly the same. A LinkResource therefore never equals
            // this object through this overload; it needs the typed Equals above.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            var other = (LinkResourceTenancy)obj;
            return string.Equals(Rel, other.Rel) && string.Equals(HRef, other.HRef) && Verb == other.Verb;
        }

        /// <summary>
        /// Each field is folded in turn by multiplying by 397 and XOR-ing, with a null string
        /// counting as 0. Equal Rel, HRef and Verb therefore always give equal hashes.
        /// </summary>
        public override int GetHashCode() =>
            ((Rel != null ? Rel.GetHashCode() : 0) * 397 ^ (HRef != null ? HRef.GetHashCode() : 0)) * 397 ^ (int)Verb;
    }
}
