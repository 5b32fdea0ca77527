/*
 * Checks that AddQueryStringParameter appends to an existing query with & and encodes the value,
 * turning a space into + and & into %26.
 */
using System;
using System.Net.Http;
using ChatApp.CrossPlatform.Integration;
using Xunit;

namespace ChatApp.Tests.Integration
{
	public class ApiRequestExtensionTests
	{
		[Fact]
		public void QueryParametersAreJoinedAndTheirValuesEncoded()
		{
			var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/users/1/directmessagetargets?a=1");

			request.AddQueryStringParameter("searchterm", "Ann & Bo");

			Assert.Equal("http://127.0.0.1/users/1/directmessagetargets?a=1&searchterm=Ann+%26+Bo", request.RequestUri.AbsoluteUri);
		}
	}
}
