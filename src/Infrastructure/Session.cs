/*
 * Holds the signed-in user's API tokens, organization, e-mail and IDs, plus Salesforce tokens,
 * service URL and username. It is marked serializable, and every value is a public settable
 * property with no checks. ClearSession wipes it on sign-out without replacing the instance.
 */
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using System;
using System.Net.Http;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure
{
    /// <summary>
    /// Model which represent the current authorized session for the logged in user for interacting with the API
    /// </summary>
    [Serializable]
    public class Session
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string Organization { get; set; }

        public string UserEmail { get; set; }

        public string SalesforceAccessToken { get; set; }

        public string SalesforceRefreshToken { get; set; }

        public string SalesforceServiceUrl { get; set; }

        public string SalesforceUsername { get; set; }

        public string OwnerId { get; set; }

        /// <summary>
        /// The only non-string member; ClearSession leaves it unchanged.
        /// </summary>
        public int InstanceId { get; set; }

        public string UserId { get; set; }

        public string SearchAlgorithm { get; set; }

        /// <summary>
        /// Clear all property in session class.
        ///</summary>
        public void ClearSession()
        {
            // Sets all eleven string properties to null; InstanceId, an int, keeps its value.
            AccessToken = null;
            RefreshToken = null;
            Organization = null;
            UserEmail = null;
            UserId = null;
            SalesforceServiceUrl = null;
            SalesforceUsername = null;
            OwnerId = null;
            SalesforceRefreshToken = null;
            SalesforceAccessToken = null;
            SearchAlgorithm = null;
        }
    }
}
