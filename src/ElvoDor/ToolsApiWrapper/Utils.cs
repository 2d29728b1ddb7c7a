using System;
using Autodesk.Revit;
using MID.RevitAddin.Common.Utils;

namespace ElvoDor.ToolsApiWrapper
{
    /// <summary>What the DC content calls need: the signed-in user's token and the DC services address.</summary>
    public static class Utils
    {
        /// <summary>The OAuth2 access token of the user signed in to Autodesk in Revit.</summary>
        public static string GetAccessToken()
        {
            AdWebServicesBase loginService = AdWebServicesBase.GetInstance();
            // Every DC request needs this token, so a signed-out user gets a sign-in message here
            // before any HTTP call is made.
            if (!loginService.IsLoggedIn())
            {
                throw new InvalidOperationException("Not signed in: sign in to your Autodesk account to use Informed Design.");
            }

            return loginService.GetOAuth2AccessToken();
        }

        /// <summary>The DC services base URL (ending in "/") from CloudConfiguration.json, for the server the user is signed in to.</summary>
        public static string DcApiURL =>
            WebAppConfiguration.GetDCServicesUrl(AdWebServicesBase.GetInstance().IsUsingStagingServer())
            ?? throw new InvalidOperationException("dc_services is not configured in CloudConfiguration.json.");
    }
}
