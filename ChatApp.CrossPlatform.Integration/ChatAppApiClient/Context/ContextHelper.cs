/*
 * Converts an ApiClientException into the failure state of a response of any payload type, and is
 * shared by every context method.
 */
using System;
using System.Net.Http;
using System.Net;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class ContextHelper
    {
        public static void HandleApiClientException<T>(ApiClientException pException, ref ApiClientResponse<T> pResponse, string pMethodName, Type pReportingObject)
        {
            pResponse.Success = false;
            pResponse.HTTPStatusCode = pException.HttpStatusCodeResult;
            // For 400 and 404 the message is the response body that Execute placed in the
            // exception, and nothing is logged. Other codes get the generic text plus a log entry
            // naming the method and type.
            if (pException.HttpStatusCodeResult == HttpStatusCode.BadRequest ||
                pException.HttpStatusCodeResult == HttpStatusCode.NotFound)
            {
                pResponse.Message = pException.Message;
            }
            else
            {
                pResponse.HandleUnexpectedStatusCode(pException.HttpStatusCodeResult.ToString());
                Shared.Logging.LogException(pException, String.Format("Unexpected status code returned: {0}. In {1} ({2}).", pException.HttpStatusCodeResult, pMethodName, pReportingObject.ToString() + ".cs"), pReportingObject);
            }
        }
    }
}
