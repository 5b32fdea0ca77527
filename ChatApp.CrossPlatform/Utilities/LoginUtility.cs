/*
 * Loads a signed-in session into the shared App.Instance state, either from a fresh authentication
 * response or from a session saved in Settings. Both paths end in the private overload. That
 * overload sets user, token, tenant and branding, applies platform instances, refreshes pages and
 * confirms the chat hub connection. It then marks the app authenticated and saves or clears the
 * stored session according to RememberLogin. The fresh-login path first re-reads the user from the
 * API with the new token and returns false, stopping there, if that fetch fails.
 */
using System;
using Xamarin.Forms;
using ChatApp.CrossPlatform.Integration;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Shared;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Utilities
{
    public class LoginUtility
    {
        public static async Task<bool> SetAppInstancesForLoginUser(UserAuthenticationResponse pAuthenticationResponse)
        {
            // The user is re-read from the API rather than taken from the response, and on success
            // it is already in App.Instance.CurrentUser, which the next call passes on.
            bool mUserRefreshed = await RefreshCurrentUser(pAuthenticationResponse.AuthenticatedUser.UserToken, pAuthenticationResponse.AuthenticatedUser.UserID);

            if (mUserRefreshed)
            {
                SetAppInstancesForLoginUser(App.Instance.CurrentUser, pAuthenticationResponse.AuthenticatedUser.Tenant, pAuthenticationResponse.AuthenticatedUser.UserToken, pAuthenticationResponse.AuthenticatedUser.TokenExpirationDate);
                return true;
            }
            return false;
        }


        public static void SetAppInstancesForLoginUserFromSettings()
        {
            // Nothing happens when no recreatable session is stored, and the cast below needs a
            // stored expiration date.
            if (Settings.CanRecreateSession)
            {
                User mUser = JsonConvert.DeserializeObject<User>(Settings.Session_CurrentUser);
                Tenant mTenant = JsonConvert.DeserializeObject<Tenant>(Settings.Session_Tenant);

                SetAppInstancesForLoginUser(mUser, mTenant, Settings.Session_AccessToken, (DateTime)Settings.Session_AccessTokenExpirationDate);
            }
        }

        public static async Task<bool> RefreshCurrentUser(string pCurrentUserToken, Guid pUserID)
        {
            ChatAppApiClient mApiClient = new ChatAppApiClient(pCurrentUserToken);

            ApiClientResponse<User> mUserResponse = await Integration.ChatAppApiClient.Context.UserContext.Get_User(mApiClient, pUserID);

            if (mUserResponse.Success)
            {
                // On failure App.Instance.CurrentUser keeps its previous value.
                App.Instance.CurrentUser = mUserResponse.Data.Value;
                // This writes the user to Settings even with RememberLogin off; on the login path
                // the private overload later nulls it in that case.
                Settings.Session_CurrentUser = JsonConvert.SerializeObject(App.Instance.CurrentUser);
                return true;
            }

            return false;
        }

        private static void SetAppInstancesForLoginUser(User pUser, Tenant pTenant, string pAccessToken, DateTime pAccessTokenExpirationDate)
        {
            App.Instance.CurrentUser = pUser;
            App.Instance.CurrentUserID = pUser.UserID;
            App.Instance.CurrentUserToken = pAccessToken;
            App.Instance.CurrentUserTokenExpiration = pAccessTokenExpirationDate;
            App.Instance.Tenant = pTenant;

            // Navigation bar colors come from fixed page constants, while primary and secondary
            // colors are parsed from the tenant's hex strings.
            App.Instance.Tenant.Branding = new Branding
            {
                NavigationPageBarBackgroundColor = Color.FromHex(PageConstants.SelectTenantBrandingBackgroundColor),
                NavigationPageBarTextColor = Color.FromHex(PageConstants.NavbarTextColor),
                PrimaryColor = Color.FromHex(pTenant.PrimaryColor),
                SecondaryColor = Color.FromHex(pTenant.SecondaryColor)
            };

            // Replacing the dictionary discards any earlier application resources, leaving only
            // TenantPrimaryColor.
            App.Instance.Resources = new ResourceDictionary();
            App.Instance.Resources.Add("TenantPrimaryColor", App.Instance.Tenant.Branding.PrimaryColor);

            DependencyService.Register<IAppInstances>();

            DependencyService.Get<IAppInstances>().ApplySpecificAppInstances();

            DataRefreshUtility.RefreshAllPages();
            ChatHubUtility.ConfirmConnection();

            // The app is marked authenticated only after branding, platform instances, page
            // refresh and hub connection have been set up.
            App.Instance.IsAuthenticated = true;

            if (Settings.RememberLogin)
            {
                Settings.Session_AccessToken = pAccessToken;
                Settings.Session_AccessTokenExpirationDate = pAccessTokenExpirationDate;
                Settings.Session_CurrentUser = JsonConvert.SerializeObject(pUser);
                Settings.Session_Tenant = JsonConvert.SerializeObject(pTenant);
            }
            else
            {
                // With RememberLogin off, all four stored session values are nulled, including
                // user JSON written earlier by RefreshCurrentUser.
                Settings.Session_AccessToken = null;
                Settings.Session_AccessTokenExpirationDate = null;
                Settings.Session_CurrentUser = null;
                Settings.Session_Tenant = null;
            }
        }
    }
}
