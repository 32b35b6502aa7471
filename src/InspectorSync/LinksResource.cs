/*
 * Base class for resources with an href and a list of links; the list starts empty.
 */
using System.Collections.Generic;

namespace InspectorSync
{
    public abstract class LinksResource
    {
        protected LinksResource()
        {
            Links = new List<LinkResource>();
        }

        public string HRef { get; set; }

        public List<LinkResource> Links { get; set; }
    }

}
