/*
 * Sends requests built by Get_RestRequest and turns each HTTP reply into either a deserialized
 * value or an exception. Get_RestRequest sets the URL from the configured base format string, a
 * JSON Accept header, the API key and the API version. Execute adds the optional user token and
 * then sorts the status: 400 and 404 become ApiClientException, 500 becomes a plain Exception,
 * success codes are deserialized, and anything else becomes ApiClientException. The context
 * classes catch both kinds of exception and fold them into an ApiClientResponse.
 */
using ChatApp.CrossPlatform.Shared;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient
{
    public class ChatAppApiClient
    {
        private HttpClient ApiClient;
        /// <summary>
        /// Optional; when it is null or empty, no UserToken header is sent.
        /// </summary>
        private readonly string USER_TOKEN;

        public ChatAppApiClient(string pUserToken = null)
        {
            this.ApiClient = new HttpClient();
            this.USER_TOKEN = pUserToken;
        }

        public async Task<T> Execute<T>(HttpRequestMessage pRequestMessage) where T : new()
        {

            // The header is added to the caller's request object just before it is sent.
            if (!string.IsNullOrEmpty(USER_TOKEN))
            {
                pRequestMessage.Headers.Add("UserToken", USER_TOKEN);
            }

            var mResponse = await this.ApiClient.SendAsync(pRequestMessage);

            if (mResponse == null || mResponse.Content == null)
            {
                Logging.LogInformation("Null response detected in Chat App API Call.", typeof(ChatAppApiClient));
                throw new Exception("Null response detected in Chat App Call.", new Exception());
            }

            var mResponseContent = await mResponse.Content.ReadAsStringAsync();

            // The body is read first so the server's text travels in the exception message, which
            // ContextHelper shows for these two codes.
            if (mResponse.StatusCode == HttpStatusCode.NotFound || mResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new ApiClientException(mResponse.StatusCode, mResponseContent);
            }

            if (mResponse.StatusCode == HttpStatusCode.InternalServerError)
            {
                Logging.LogInformation("Code 500: Internal Server Error returned on Chat App API Call.", typeof(ChatAppApiClient));
                // This is a plain Exception rather than an ApiClientException, so context methods
                // handle a 500 through their general catch and HandleException.
                throw new Exception("Internal Server Error in Chat App Api.", new Exception(mResponseContent));
            }

            if (mResponse.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(mResponseContent);
            }

            throw new ApiClientException(mResponse.StatusCode, mResponseContent);
        }

        public static HttpRequestMessage Get_RestRequest(String pResource, HttpMethod pMethod)
        {
            var mRequest = new HttpRequestMessage()
            {
                RequestUri = new Uri(string.Format(StaticReference.CHATAPP_API_BASE_URL(), pResource)),
                Method = pMethod,
            };

            mRequest.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            mRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("apikey", StaticReference.CHATAPP_API_KEY());
            mRequest.Headers.Add("ApiVersion", StaticReference.CHATAPP_API_VERSION());

            return mRequest;
        }
    }
}
