/*
 * A command-line tool that makes the service's list of ADFS inspectors match the users in one or
 * more directory groups. Main parses the options and reads the tenant's public information to find
 * the task service and the identity domain. It then trades the API key's username and password for
 * an id token and loads both the current inspectors and the directory users. GetListChanges sorts
 * these into removals, updates and additions, which are sent as DELETE, PUT and POST requests. The
 * exit code tells which stage failed.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using Mono.Options;
using InspectorSync.Properties;



namespace InspectorSync
{
    internal class Program
    {
        /// <summary>
        /// The media type sent as Content-Type on the inspector API requests.
        /// </summary>
        public static readonly string ContentType = @"application/vnd.zallanex-electric.orbit+json; version=1";

        /// <summary>
        /// Read by Inspector.Equals. The n switch sets it to false, so a difference only in display
        /// name counts as equal and produces no update.
        /// </summary>
        public static bool SyncDisplayNames = true;

        private static int Main(string[] args)
        {
            var show_help = false;
            var recursive = false;
            var groups = new List<string>();
            var domainDC = "";
            var username = "";
            var password = "";
            string token = "";
            string organizationName = "";

            // Options ending in "=" take a value, and g may be repeated, with each occurrence
            // adding one group. For the n and r flags the callback receives a non-null value when
            // the flag is present.
            var p = new OptionSet()
            {
                {"o=|organization=","Required: the {organization} name given to you by Zallanex Electric.", v=>organizationName=v },
                { "u=|username=","Required: the {username} of your apikey to use to authenticate to ArcFM Mobile Services.",v=>username=v },
                { "p=|password=","Required: the {password} of your apikey to use to authenticate to ArcFM Mobile Services.",v=>password=v },
                {"g=|groupDN=","Required: the {groupDN} of a group to get members.",v=>groups.Add(v) },
                {"d=|domainDC=","Required: the {domainDC} string that identifies your domain controller",v=>domainDC=v },
                {"n|noDisplayName","Don't sync if only display name is different",v=>SyncDisplayNames=(v==null) },
                {"r|recursive","recursivly search child groups for members",v=>recursive=(v!=null) },
                { "h|help","show this message and exit",v=>show_help=(v!=null) }
            };
            try
            {
                p.Parse(args);
            }
            catch (OptionException e )
            {

                Console.WriteLine(e.Message);
                Console.WriteLine(@"Try `--help' for more information.");
                return 2;
            }
            // This check runs before the help check, so --help without the required options also
            // exits with 3.
            if (groups.Count == 0 || String.IsNullOrEmpty(domainDC))
            {
                ShowHelp(p);
                return 3;
            }
            if (show_help)
            {
                ShowHelp(p);
                return 0;
            }

            var client = new WebClient();
            ServiceResource taskServices;

            //################ Get Token
            try
            {
                // The public tenant lookup sends no credentials. It returns the identity domain
                // and the service list, from which the entry named TaskServices is taken.
                var tenantInfoJson = client.DownloadString($"{Settings.Default.TenancyServiceUrl}/api/v1/tenants/{organizationName}/public");
                var info = Newtonsoft.Json.JsonConvert.DeserializeObject<TenantInfoResource>(tenantInfoJson);
                var identityServer = info.Auth0Domain;
                // If no entry is named TaskServices, Find returns null and the next access throws,
                // which ends in exit code 1.
                taskServices = info.Services.Find(t => t.Name == "TaskServices");

                client.Headers[HttpRequestHeader.ContentType] = @"application/x-www-form-urlencoded; charset=UTF-8";
                var tokenEndpoint = new Uri(new Uri(identityServer), "oauth/ro");
                // This is a password grant posted as form fields, with the username and password
                // URL-escaped. The id_token in the JSON reply becomes the bearer token.
                token = Newtonsoft.Json.Linq.JObject.Parse(client.UploadString(tokenEndpoint, $@"client_id={taskServices.Auth0AppClientId}&username={Uri.EscapeDataString(username)}&password={Uri.EscapeDataString(password)}&connection=Username-Password-Authentication&grant_type=password&scope=openid%20profile"))?["id_token"]?.ToString();
                // A reply without an id_token exits with 5. Any exception in this stage, such as a
                // network or JSON error, exits with 1.
                if (String.IsNullOrEmpty(token))
                {
                    return 5;
                }

            }
            catch (Exception)
            {

                return 1;
            }
            try
            {

                var api = new Uri(taskServices.Url, "api/Inspectors").ToString();

                // WebClient keeps this Authorization header for the later POST and PUT calls. The
                // DELETE calls use separate requests that set their own header.
                client.Headers.Add(HttpRequestHeader.Authorization, $@"Bearer {token}");
                client.Headers[HttpRequestHeader.ContentType] = ContentType;
                // Only ADFS inspectors are fetched, so other login types are never compared or
                // removed.
                var inspectors = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Inspector>>(client.DownloadString(api+"?LoginType=ADFS"));
                List<Inspector> directoryInspectors = new List<Inspector>();

                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainDC))
                {
                    foreach (var group in groups)
                    {
                        // The domain DN is appended to the group argument: "CN=Inspectors" with
                        // "DC=corp,DC=local" gives "CN=Inspectors,DC=corp,DC=local". A user found
                        // in several groups is listed once per group.
                        foreach (SearchResult member in ADHelpers.GetUsers(entry, group + "," + domainDC, recursive))
                        {
                            // Users without a userPrincipalName are skipped, because the UPN is
                            // the key used for matching.
                            if (!member.Properties.Contains("userPrincipalName"))
                                continue;
                            directoryInspectors.Add(new Inspector()
                            {
                                Upn = (string)member.Properties["userPrincipalName"][0],
                                DisplayName = member.Properties.Contains("displayname") ? (string)member.Properties["displayname"][0] : null
                            });

                        }
                    }
                }
                List<Inspector> itemsToRemove;
                List<Inspector> itemsToUpdate;
                List<Inspector> itemsToAdd;
                GetListChanges(inspectors, directoryInspectors, out itemsToRemove, out itemsToUpdate, out itemsToAdd);

                // Removals run first, then additions, then updates. Each failed request is logged
                // and the loop goes on, so the remaining records are still processed and the exit
                // code stays 0.
                foreach (var itemToRemove in itemsToRemove)
                {
                    try
                    {
                        // The target is the inspector's link with rel "Delete". If there is none,
                        // GetLink returns null, the access throws, and the failure is logged.
                        var request = WebRequest.Create(GetLink(itemToRemove.Links, "Delete").HRef);
                        request.Method = "DELETE";
                        request.Headers.Add(HttpRequestHeader.Authorization, $@"Bearer {token}");
                        request.ContentType = ContentType;
                        // GetResponse is what sends the request, and an error status throws a
                        // WebException.
                        request.GetResponse();
                    }
                    catch (Exception exception)
                    {
                        
                        Console.WriteLine(@"Remove failed: " + exception);
                    }
                    
                    
                }
                foreach (var itemToAdd in itemsToAdd)
                {
                    try
                    {
                        // The body carries the LoginType ADFS set by GetListChanges and is posted
                        // to the collection URL.
                        var body = Newtonsoft.Json.JsonConvert.SerializeObject(itemToAdd);
                        client.Headers[HttpRequestHeader.ContentType] = ContentType;
                        client.UploadString(api, body);
                    }
                    catch (Exception exception)
                    {
                         
                        Console.WriteLine(@"Add failed: " + exception);
                    }
                }
                foreach (var itemToUpdate in itemsToUpdate)
                {
                    try
                    {
                        var body = Newtonsoft.Json.JsonConvert.SerializeObject(itemToUpdate);
                        client.Headers[HttpRequestHeader.ContentType] = ContentType;
                        // The PUT goes to the "Update" link that GetListChanges copied over from
                        // the service record.
                        client.UploadString(GetLink(itemToUpdate.Links, "Update").HRef, "PUT", body);
                    }
                    catch (Exception exception)
                    {
                        
                        Console.WriteLine(@"Update failed: " + exception);
                    }
                
                }

                client.Dispose();

            }
            catch (Exception exception)
            {

                // Any failure while fetching inspectors or searching the directory lands here with
                // exit code 4.
                Console.WriteLine(@"Error syncing the inspectors, please try again in a few moments: " + exception);
                return 4;
            }

            return 0;
        }

        static void ShowHelp(OptionSet p)
        {
            Console.WriteLine(@"Usage: InspectorSync [OPTIONS]+ message");
            Console.WriteLine();
            Console.WriteLine(@"Options:");
            p.WriteOptionDescriptions(Console.Out);
        }
        /// <summary>
        /// Pairs each directory inspector with a service inspector by UPN, ignoring case. A matched
        /// service record leaves the removal list; if Equals sees a difference, the directory item
        /// is queued for update. Unmatched directory items are marked ADFS and queued for addition.
        /// For example, service {a, b} and directory {A, c} with the same display names give remove
        /// {b}, update {} and add {c}.
        /// </summary>
        public static void GetListChanges(List<Inspector> originalList, List<Inspector> newList
           , out List<Inspector> itemsToRemove, out List<Inspector> itemsToUpdate, out List<Inspector> itemsToAdd)
        {
            itemsToAdd = new List<Inspector>();
            // Starts as a copy of every service record and loses each one that gets matched, so
            // only unmatched records are left.
            itemsToRemove = new List<Inspector>(originalList);
            itemsToUpdate = new List<Inspector>();
            foreach (var item in newList)
            {
                var originalItem = originalList.Find(p=>string.Compare(p.Upn, item.Upn, StringComparison.CurrentCultureIgnoreCase)==0);

                if (originalItem != null)
                {
                    itemsToRemove.Remove(originalItem);
                    if (!item.Equals(originalItem))
                    {
                        // The update needs the service record's ID and links, and the links supply
                        // the URL that Main uses for the PUT.
                        item.ID = originalItem.ID;
                        item.Links = originalItem.Links;
                        item.LoginType = LoginType.ADFS;
                        itemsToUpdate.Add(item);
                    }
                }
                else if (originalList.Contains(item))
                {
                    itemsToRemove.Remove(item);
                }
                else
                {
                    item.LoginType = LoginType.ADFS;
                    itemsToAdd.Add(item);
                }
            }

        }

        /// <summary>
        /// Returns the first link whose Rel matches exactly and case-sensitively, or null when none
        /// does.
        /// </summary>
        private static LinkResource GetLink(List<LinkResource> links, string rel)
        {
            foreach (var linkResource in links)
            {
                if (linkResource.Rel == rel)
                    return linkResource; 
            }
            return null;
        }
    }

}
