/*
 * Checks two parts of Program: how GetListChanges sorts service and directory inspectors into
 * remove, update and add lists, and how Main answers bad command lines with exit codes and usage
 * text. Main is reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace InspectorSync.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Program.Main is non-public and static, so reflection finds it. The args array is wrapped
        /// in an object array so that it arrives as the one string[] parameter and is not spread
        /// out. The boxed return value is cast back to the exit code.
        /// </summary>
        internal static int Main(params string[] args) =>
            (int)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

        [Fact]
        public void GetListChanges_AddsRemovesAndUpdatesByUpnWithoutRegardToCase()
        {
            // This is static shared state, so the test sets it itself. It must be on for the
            // display-name-only difference on Bob to count as an update.
            Program.SyncDisplayNames = true;
            var id = Guid.NewGuid();
            var links = new List<LinkResource> { new LinkResource { Rel = "Update", HRef = "http://tasks/api/Inspectors/1", Verb = HttpVerb.Put } };
            var service = new List<Inspector>
            {
                new Inspector { ID = id, Upn = "bob@example.com", DisplayName = "Bob Smyth", LoginType = LoginType.ADFS, Links = links },
                new Inspector { Upn = "carl@example.com", DisplayName = "Carl Berg", LoginType = LoginType.ADFS },
                new Inspector { Upn = "eve@example.com", DisplayName = "Eve Park", LoginType = LoginType.ADFS },
            };
            var directory = new List<Inspector>
            {
                new Inspector { Upn = "ann@example.com", DisplayName = "Ann Lee" },
                new Inspector { Upn = "BOB@example.com", DisplayName = "Bob Smith" },
                new Inspector { Upn = "Eve@Example.com", DisplayName = "Eve Park" },
            };

            // Matching goes by Upn without regard to case. Carl is only in the service list, so he
            // is removed. Ann is only in the directory, so she is added. BOB matches bob but his
            // name differs, so he is updated. Eve matches with an equal name, so she gives no
            // change at all.
            Program.GetListChanges(service, directory, out var remove, out var update, out var add);

            Assert.Equal(new[] { "carl@example.com" }, remove.Select(i => i.Upn));
            var added = Assert.Single(add);
            Assert.Equal("ann@example.com", added.Upn);
            // A directory entry carries no LoginType, yet the added inspector comes out as ADFS.
            Assert.Equal(LoginType.ADFS, added.LoginType);
            var updated = Assert.Single(update);
            Assert.Equal("Bob Smith", updated.DisplayName);
            Assert.Equal(id, updated.ID);
            // The update reuses the service inspector's own Links list instance rather than
            // building a new one.
            Assert.Same(links, updated.Links);
        }

        [Fact]
        public void Main_ShowsUsageWithoutGroupOrDomain_AndFailsOnOptionWithoutValue()
        {
            // This redirects Console output for the whole process, so the usage and error text can
            // be searched.
            var output = new StringWriter();
            Console.SetOut(output);

            // Leaving out either the group or the domain gives exit code 3. An option with no
            // value gives exit code 2.
            Assert.Equal(3, Main("-d", "DC=example,DC=com"));
            Assert.Equal(3, Main("-g", "CN=Inspectors,OU=Groups"));
            Assert.Contains("Usage: InspectorSync", output.ToString());
            Assert.Equal(2, Main("-d", "DC=example,DC=com", "-g"));
            Assert.Contains("Missing required value for option '-g'", output.ToString());
        }
    }
}
