/*
 * Runs Program.Main end to end against a local node server that is loaded from sync.json. It then
 * reads the resulting inspector list back over HTTP. The constructor starts the server and waits
 * for it to say it is ready, and Dispose kills it. xUnit builds a new instance for each test, so
 * each test starts from the same server data. Parallel runs are turned off for the assembly
 * because the tests share port 8080, Console output and the static Program and Settings values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using InspectorSync.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InspectorSync.Tests
{
    // Each test runs Program.Main against the stand-ins of stubs/server.js, started on sync.json and stopped after.
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// Five levels up from the test binary's base directory, where stubs and tests are both
        /// expected to be found.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        static readonly string[] SignIn = { "-o", "acme", "-u", "sync@acme.example", "-d", "DC=example,DC=com" };
        static readonly string[] Groups = { "-g", "CN=Inspectors,OU=Groups", "-g", "CN=Auditors,OU=Groups" };
        /// <summary>
        /// The server's starting inspectors, written in the same format and sorted order that
        /// ServiceInspectors returns.
        /// </summary>
        static readonly string[] Before =
            { "bob@example.com Bob Smyth ADFS", "carl@example.com Carl Berg ADFS", "dana@example.com Dana White MicrosoftAccount", "eve@example.com Eve Park ADFS" };

        readonly Process standIn;

        public SyncTests()
        {
            Program.SyncDisplayNames = true;
            // Settings.Default is shared, so every test points the program at the local server.
            Settings.Default.TenancyServiceUrl = "http://localhost:8080";
            standIn = Process.Start(new ProcessStartInfo("node", $"\"{Root}/stubs/server.js\" \"{Root}/tests/InspectorSync.Tests/sync.json\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the server prints its first line. No request is sent before then,
            // and any other first line fails the test.
            Assert.Equal("listening", standIn.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            standIn.Kill();
            // Waiting for the exit makes sure port 8080 is free before the next test starts its
            // own server.
            standIn.WaitForExit();
        }

        /// <summary>
        /// For example, Sync("s3cret", "-r") passes the sign-in options, then "-p s3cret", then
        /// both -g groups, then "-r".
        /// </summary>
        static int Sync(string password, params string[] options) =>
            ProgramTests.Main(SignIn.Concat(new[] { "-p", password }).Concat(Groups).Concat(options).ToArray());

        static List<string> ServiceInspectors()
        {
            using (var client = new WebClient())
            {
                // This sign-in uses fixed good credentials, whatever password the test under way
                // passed. That lets the list be read back even after a failed run.
                var token = JObject.Parse(client.UploadString("http://localhost:8080/oauth/ro",
                    "client_id=acme-task-services&username=sync%40acme.example&password=s3cret"))["id_token"];
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                // Each inspector becomes "upn name logintype". Sorting makes the comparison
                // independent of the server's order. An empty display name leaves two spaces.
                return JsonConvert.DeserializeObject<List<Inspector>>(client.DownloadString("http://localhost:8080/api/Inspectors"))
                    .Select(i => $"{i.Upn} {i.DisplayName} {i.LoginType}").OrderBy(i => i).ToList();
            }
        }

        [Fact]
        public void Sync_AddsUpdatesAndRemovesAsTheDirectorySays()
        {
            // Carl is removed, Ann is added and Bob's name is corrected, while Dana and Eve stay
            // as they were.
            Assert.Equal(0, Sync("s3cret"));
            Assert.Equal(new[] { "ann@example.com Ann Lee ADFS", "bob@example.com Bob Smith ADFS", "dana@example.com Dana White MicrosoftAccount", "eve@example.com Eve Park ADFS" },
                ServiceInspectors());
        }

        [Fact]
        public void Sync_Recursive_AddsMembersOfNestedGroups()
        {
            Assert.Equal(0, Sync("s3cret", "-r"));
            Assert.Contains("nick@example.com Nick Ford ADFS", ServiceInspectors());
        }

        [Fact]
        public void Sync_NoDisplayName_LeavesDisplayNameOnlyChanges()
        {
            // With -n, Bob keeps "Smyth" while Ann is still added and Carl is still removed.
            Assert.Equal(0, Sync("s3cret", "-n"));
            Assert.Equal(new[] { "ann@example.com Ann Lee ADFS", "bob@example.com Bob Smyth ADFS", "dana@example.com Dana White MicrosoftAccount", "eve@example.com Eve Park ADFS" },
                ServiceInspectors());
        }

        [Fact]
        public void Sync_TakesMembersWithoutDisplayName_AndSkipsThoseWithoutUpn()
        {
            // The second run compares the member without a display name with the inspector the first one added.
            Assert.Equal(0, Sync("s3cret", "-g", "CN=Temps,OU=Groups"));
            Assert.Equal(0, Sync("s3cret", "-g", "CN=Temps,OU=Groups"));
            // Fay was added without a display name, and the second run neither fails on her nor
            // changes her.
            Assert.Equal(new[] { "ann@example.com Ann Lee ADFS", "bob@example.com Bob Smith ADFS", "dana@example.com Dana White MicrosoftAccount", "eve@example.com Eve Park ADFS", "fay@example.com  ADFS" },
                ServiceInspectors());
        }

        [Fact]
        public void Sync_WrongPassword_Fails_AndChangesNothing()
        {
            // A failed sign-in gives exit code 1, and the service list stays exactly as Before.
            Assert.Equal(1, Sync("wrong"));
            Assert.Equal(Before, ServiceInspectors());
        }
    }
}
