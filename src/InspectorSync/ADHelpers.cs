/*
 * Searches the directory under a given root for user accounts that belong to a group, and returns
 * every match. The group DN is escaped before it goes into the filter.
 */
using System.DirectoryServices;
using System.Text;

namespace InspectorSync
{
    internal class ADHelpers
    {
        public static SearchResultCollection GetUsers(DirectoryEntry adRoot, string groupDn,bool recursive)
        {
            // When recursive is set, the memberOf test uses Active Directory's in-chain matching
            // rule, so members of nested groups also match; otherwise only direct members match.
            var ds = new DirectorySearcher(adRoot)
            {
                SearchScope = SearchScope.Subtree,
                Filter =
                    $@"(&(objectCategory=person)(objectClass=user)(memberOf{(recursive ? @":1.2.840.113556.1.4.1941:=" : @"=")}{EscapeFilterValue(groupDn)}))",
            };
            
            return ds.FindAll();
        }

        /// <summary>
        /// Each filter metacharacter becomes a backslash plus two hex digits, so "a(b)" becomes
        /// "a\28b\29". A null value comes back as null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null)
                return null;
            var builder = new StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': builder.Append(@"\5c"); break;
                    case '*': builder.Append(@"\2a"); break;
                    case '(': builder.Append(@"\28"); break;
                    case ')': builder.Append(@"\29"); break;
                    case '\0': builder.Append(@"\00"); break;
                    default: builder.Append(ch); break;
                }
            }
            return builder.ToString();
        }
    }
}
