/*
 * Wraps the sign-in, logout and device-registration API calls, each run as a job on the
 * processor's task queue. Sign-in builds its client without a token, since that call is what
 * obtains one. The logout and device calls reduce the reply to its success flag.
 */
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
	public class AuthenticationProcessor : BaseProcessor<AuthenticationProcessor>
	{
		public static readonly ProcessorEvent Event_Authenticate_API = new ProcessorEvent("Event_Authenticate_API");

		/// <summary>
		/// Returns the server's data on success, a response flagged IsVersionError when a
		/// failed reply's message mentions "apiversion" in any case, and null otherwise.
		/// </summary>
		public async Task<UserAuthenticationResponse> Authenticate(UserAuthenticationRequest pAuthenticationRequest)
		{
			return await TaskQueue.Enqueue_Async<UserAuthenticationResponse>(async () =>
			{
				var mApiClient = new ChatAppApiClient(null);

				var mResponse = await UserContext.Get_Token(mApiClient, pAuthenticationRequest);

				if (mResponse.Success)
				{
					// A successful reply that carries no data falls through to null, the same
					// result as an unexplained failure.
					if (mResponse.Data != null)
						return mResponse.Data.Value;
				}
				else if (mResponse.Message != null && mResponse.Message.ToLower().Contains("apiversion"))
					return new UserAuthenticationResponse() { IsVersionError = true };

				return null;
			});

		}

		public async Task<bool> Logout(string pCurrentUserToken)
		{
			return await TaskQueue.Enqueue_Async<bool>(async () =>
			{
				var mApiClient = new ChatAppApiClient(pCurrentUserToken);

				// Unlike the announcement calls, an unauthorized reply is not singled out here and
				// simply gives false.
				var mResponse = await UserContext.Clear_Token(mApiClient);

				if (mResponse.Success)
					return true;

				return false;

			});
		}

		public async Task<bool> Update_UserDevice(UserDevice pUserDevice, string pCurrentUserToken)
		{
			return await TaskQueue.Enqueue_Async<bool>(async () =>
			{
				var mApiClient = new ChatAppApiClient(pCurrentUserToken);

				var mResponse = await UserContext.Update_UserDevice(mApiClient, pUserDevice);

				if (mResponse.Success)
					return true;

				return false;

			});
		}
	}
}
