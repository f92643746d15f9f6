/*
 * Static HTTP trace hooks; both method bodies are empty, so calls change nothing.
 */
using System.Net.Http;

namespace CyveTix.Diagnostics
{
	public static class HttpTraceHelper
	{
		public static void WriteRequest(HttpRequestMessage request, string postData = "")
		{
		}

		public static void WriteResponse(HttpResponseMessage response, string data)
		{
		}
	}
}
