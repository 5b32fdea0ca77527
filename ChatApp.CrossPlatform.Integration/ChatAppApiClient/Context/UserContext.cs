/*
 * Covers the user-side calls of the chat API: fetching a user, requesting a token, clearing a
 * token and registering a device. Each method builds an HttpRequestMessage through
 * ChatAppApiClient and attaches a body where the endpoint takes one. It then awaits
 * pApiClient.Execute for the typed reply and returns it in a new ApiClientResponse. The class
 * holds no state, and nothing in it keeps the token that Get_Token returns; the caller receives it
 * only through Data. As in the other contexts, errors are caught and recorded on the response
 * instead of being thrown.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class UserContext
    {
        #region GET METHODS
        public static async Task<ApiClientResponse<User>> Get_User(ChatAppApiClient pApiClient, Guid pUserID)
        {
            ApiClientResponse<User> mReturnResponse = new ApiClientResponse<User>();
            // GET users/{userId}. This is the only call here that carries a user id in its path;
            // the token and device calls use fixed paths.
            string mResource = string.Format("users/{0}", pUserID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<User>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_User", typeof(UserContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_User (UserContext.cs)", typeof(UserContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion

        #region POST METHODS
        public static async Task<ApiClientResponse<UserAuthenticationResponse>> Get_Token(ChatAppApiClient pApiClient, UserAuthenticationRequest pAuthRequest)
        {
            ApiClientResponse<UserAuthenticationResponse> mReturnResponse = new ApiClientResponse<UserAuthenticationResponse>();

            try
            {
                // The token endpoint has a fixed path with no ids. The UserAuthenticationRequest
                // travels only in the body added on the next line.
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest("tokens", HttpMethod.Post);
                mRequest.AddBody(pAuthRequest);

                var mResponse = await pApiClient.Execute<UserAuthenticationResponse>(mRequest);
                // The reply is read as a UserAuthenticationResponse and placed in Data unchanged.
                // Nothing in this method stores it on pApiClient.
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Token", typeof(UserContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Token (UserContext.cs)", typeof(UserContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<bool>> Clear_Token(ChatAppApiClient pApiClient)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();

            try
            {
                // tokens/clear is posted with no body, so no particular token is named in this
                // request. The bool result is the API's reply and stays unassigned when an
                // exception is caught.
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest("tokens/clear", HttpMethod.Post);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Clear_Token", typeof(UserContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Clear_Token (UserContext.cs)", typeof(UserContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<bool>> Update_UserDevice(ChatAppApiClient pApiClient, UserDevice pUserDevice)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();
            
            try
            {
                // The UserDevice record goes in the body to the fixed path users/devices. Unlike
                // Get_User, no user id appears in the path.
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest("users/devices", HttpMethod.Post);
                mRequest.AddBody(pUserDevice);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                // As elsewhere, the helper receives the method name and UserContext's type, and
                // may replace the response through the ref argument.
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Update_UserDevice", typeof(UserContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Update_UserDevice (UserContext.cs)", typeof(UserContext));
                mReturnResponse.HandleException(mException);
            }
            
            return mReturnResponse;
        }
        #endregion
    }
}
