// Stand-in game server: the pieces a request handler works with.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
	/// <summary>
	/// Marks a Server method as the handler of one API path (the request class's url, such as
	/// "/game/check_game_version.php"). The method takes an ApiRequest and returns the reply's own
	/// fields; the server adds the common ones. With Session set (the default) the request must
	/// carry a known session_id, and ApiRequest.Player is its player.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ApiAttribute : Attribute
	{
		public readonly string Path;
		public bool Session = true;

		public ApiAttribute(string path)
		{
			Path = path;
		}
	}

	/// <summary>
	/// A failed request: the reply carries this error_code, which the client's screens branch on.
	/// </summary>
	public class ApiError : Exception
	{
		public readonly int Code;

		public ApiError(int code, string message = null)
			: base(message ?? "error_code " + code)
		{
			Code = code;
		}
	}

	/// <summary>
	/// One API request: its form, with PHP bracket names made into nested maps ("a[b]=1" is
	/// Form["a"]["b"], "a[]=1&amp;a[]=2" is a list), and the session's player.
	/// </summary>
	public class ApiRequest
	{
		public string Path;
		public Dictionary<string, object> Form = new Dictionary<string, object>();
		public PlayerState Player;

		/// <summary>The value at a path of names: Get("confirm_params", "party_info", "leader_id").</summary>
		public object Get(params string[] names)
		{
			object value = Form;
			foreach (var name in names)
			{
				var map = value as Dictionary<string, object>;
				if (map == null || !map.TryGetValue(name, out value))
				{
					return null;
				}
			}
			return value;
		}

		public string String(params string[] names)
		{
			return Get(names) as string;
		}

		/// <summary>The value as an int; a missing or non-numeric field fails the request (HTTP 500).</summary>
		public int Int(params string[] names)
		{
			int value;
			if (!int.TryParse(String(names), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				throw new FormatException("form field " + string.Join(".", names) + " is not an int");
			}
			return value;
		}
	}
}
