// Stand-in for Facebook's Unity SDK: it sends nothing and prints each call on one line, and its
// MiniJSON hands on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; set; }

		public static void Init()
		{
			// Marks the SDK ready at once and takes no callback, unlike the real FB.Init, which
			// finishes later and then calls its completion callback.
			IsInitialized = true;
			Console.WriteLine("FB.Init");
		}

		public static void LogPurchase(float price, String currency = null, Dictionary<String, object> parameters = null)
		{
			Console.WriteLine("FB.LogPurchase " + price + " " + currency + " " + MiniJSON.Json.Serialize(parameters));
		}

		public static void LogAppEvent(String eventName, float? valueToSum = null, Dictionary<String, object> parameters = null)
		{
			Console.WriteLine("FB.LogAppEvent " + eventName + " " + valueToSum + " " + MiniJSON.Json.Serialize(parameters));
		}
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		private static readonly JsonSerializerOptions options =
			new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static String Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj, options);
		}
	}
}
