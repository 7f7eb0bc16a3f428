/*
 * Runs the initial user download as three ordered steps: all users, then the allowed organisation
 * configuration, then UserManager.SetupUserConfiguration. The first failing download ends the
 * sequence and its response is returned, so the configuration setup runs only after both downloads
 * succeed. The duration of each step is printed to the console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Realms;
using quaveTix.Core;
using quaveTix.Manager.Api.Request;
using quaveTix.Manager.Api.Response;
using quaveTix.Models;
using quaveTix.UI.Helper;


namespace quaveTix.Manager.data
{
    public class UsersManager : RealmDataManager
    {
        #region Functions

        #region Private methods

        private static readonly string TAG = typeof( UserManager ).Name;

        #endregion

        #region Internal methods

        private static readonly string API_IDENTIFIER = "User_Users";
        private static readonly string API_CONFIGURATION_IDENTIFIER = "Admin_Organisation";
        private static readonly string GET_CONFIGURATION = "getAllowedOrgs";

        /// <summary>
        /// Any exception turns the result into a failure carrying the exception message; here it is
        /// not passed to Logger.
        /// </summary>
        public async Task<SamResponse> HandlePreDownload() {
            SamResponse samResponse = new SamResponse();

            try {
                var parameters = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("action", "getAll"),
                };

                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                samResponse = await RequestFactory.Create( RequestType.Default )
                                                  .SetIsInitialDownload( true )
                                                  .Download<RUsers>( API_IDENTIFIER, parameters );
                watch.Stop();
                Console.WriteLine("User dl Time + Realm write Time: " + watch.Elapsed.ToString());

                // A failed user download skips the configuration request entirely.
                if ( !samResponse.Success )
                {
                    return samResponse;
                }

                parameters = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>( "action", GET_CONFIGURATION ),
                };

                // Reset before restarting so the second timing leaves out the first download.
                watch.Reset();
                watch.Start();
                
                samResponse = await RequestFactory.Create(RequestType.Default)
                                                  .SetIsInitialDownload(true)
                                                  .Download<RUserConfiguration> (API_CONFIGURATION_IDENTIFIER, parameters);
                watch.Stop();
                Console.WriteLine("User CONFIG dl Time + Realm write Time: " + watch.Elapsed.ToString());

                if (!samResponse.Success)
                {
                    return samResponse;
                }
                
                watch.Reset();
                watch.Start();
                // This step has no response of its own; the returned result is the one from the
                // configuration download.
                UserManager.SetupUserConfiguration();
                watch.Stop();
                Console.WriteLine("User UserManager.SetupUserConfiguration(); " + watch.Elapsed.ToString());
            } catch ( Exception e ) {
                samResponse.Success = false;
                samResponse.Message = e.Message;
            }

            return samResponse;
        }

        #endregion

        #endregion
    }
}
