/*
 * Extends the core settings with the values the app keeps between runs: credentials and sign-in
 * mode flags with their authority, client and redirect values, the server address and certificate
 * choice, cached user, server and Synergy settings, and counters and flags for the feedback prompt
 * and startup.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers.Collections;
using System.Net;

namespace CyveTix.Synergy.DataSources
{
    public interface ISettingsDataSource : ICoreSettings
    {
        NetworkCredential Credentials { get; set; }

        bool IsAuthZero { get; set; }

        bool IsWaad { get; set; }

        string Authority { get; set; }

        string ClientId { get; set; }

        string WaadResource { get; set; }

        string RedirectUri { get; set; }

        string SynergyAddress { get; set; }

        bool UseDemo { get; set; }

        bool AllowSelfSignedCertificates { get; set; }

        Models.UserInfo UserInfo { get; set; }

        Models.ServerInfo ServerInfo { get; set; }

        SynergySettingsCollection SynergySettings { get; set; }
        
        bool ShowAllAccountsInNearBy { get; set; }

        int StartupsForFeedbackStars { get; set; }

        bool HasLeftFeedback { get; set; }  

        bool CameFromStartUp { get; set; }

        
    }
}
