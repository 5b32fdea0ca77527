/*
 * Extension helpers that fill in an HttpRequestMessage before it is sent: one serializes any
 * object to UTF-8 JSON content, and the other appends a URL-encoded name=value pair to the request
 * URI.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace ChatApp.CrossPlatform.Integration
{
    public static class ApiRequestExtension
    {
        public static void AddBody(this HttpRequestMessage httpRequestMessage, object pObject, string pMediaType = "application/json")
        {
            var serializedObject = JsonConvert.SerializeObject(pObject);
            httpRequestMessage.Content = new StringContent(serializedObject, Encoding.UTF8, pMediaType);
        }

        public static void AddQueryStringParameter(this HttpRequestMessage httpRequestMessage, string pParameterName, string pParameterValue)
        {
            // Leaves the URI unchanged when its absolute form does not contain "http".
            if (!httpRequestMessage.RequestUri.AbsoluteUri.Contains("http"))
            {
                return;
            }

            pParameterValue = WebUtility.UrlEncode(pParameterValue);
            string requestParameter = string.Format("{0}={1}", pParameterName, pParameterValue);
            UriBuilder uriBuilder = new UriBuilder(httpRequestMessage.RequestUri);
            // UriBuilder.Query includes the leading "?", so it is stripped before joining. For
            // example, "?pagekey=x" plus messagecount=20 gives "pagekey=x&messagecount=20". A bare
            // "?" counts as empty.
            if (uriBuilder.Query != null && uriBuilder.Query.Length > 1)
                uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + requestParameter;
            else
                uriBuilder.Query = requestParameter;

            httpRequestMessage.RequestUri = uriBuilder.Uri;
        }
    }
}
