/*
 * Names the HTTP methods a link can declare for its target.
 */
namespace InspectorSync
{
   
    public enum HttpVerb
    {
        Get,
        Post,
        Put,
        Delete,
        Head,
        Option,
        Patch,
        Trace
    }
}
