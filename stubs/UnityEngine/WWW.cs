// Stand-in for the game engine (UnityEngine): WWW over real HTTP (System.Net). The request runs on a
// background thread, which sets only this object's own fields and then isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		readonly string mUrl;
		volatile bool done;
		string mError;
		byte[] mBytes;
		Dictionary<string, string> mHeaders = new Dictionary<string, string>();
		AssetBundle bundle;
		readonly int cacheVersion;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, -1) { }

		WWW(string url, byte[] postData, Dictionary<string, string> headers, int version)
		{
			mUrl = url;
			cacheVersion = version;
			var requestHeaders = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
			new Thread(() => Run(postData, requestHeaders)) { IsBackground = true }.Start();
		}

		public string url { get { return mUrl; } }
		public bool isDone { get { return done; } }
		/// <summary>
		/// Only 0 or 1 here; Unity also reports partial progress.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? mError : null; } }
		public byte[] bytes { get { return done ? mBytes ?? new byte[0] : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return done ? mHeaders : new Dictionary<string, string>(); } }

		/// <summary>
		/// A fresh blank texture named after the URL; unlike Unity, the downloaded bytes are not
		/// decoded into it.
		/// </summary>
		public Texture2D texture { get { return new Texture2D { name = mUrl }; } }

		public AssetBundle assetBundle
		{
			get
			{
				if (!done || mError != null) return null;
				return bundle ?? (bundle = new AssetBundle(mBytes) { name = mUrl });
			}
		}

		void Run(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(mUrl);
				foreach (var h in headers)
				{
					if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
					else if (string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = h.Value;
					else request.Headers[h.Key] = h.Value;
				}
				if (postData != null)
				{
					request.Method = "POST";
					if (request.ContentType == null) request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = postData.Length;
					using (var s = request.GetRequestStream()) s.Write(postData, 0, postData.Length);
				}
				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException e)
				{
					response = e.Response as HttpWebResponse;
					if (response == null) throw;
					mError = (int)response.StatusCode + " " + response.StatusDescription;
				}
				using (response)
				{
					mHeaders["STATUS"] = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
					foreach (string key in response.Headers.AllKeys) mHeaders[key] = response.Headers[key];
					using (var s = response.GetResponseStream())
					using (var m = new MemoryStream())
					{
						var buffer = new byte[8192];
						int n;
						while ((n = s.Read(buffer, 0, buffer.Length)) > 0) m.Write(buffer, 0, n);
						mBytes = m.ToArray();
					}
				}
				if (mError == null && cacheVersion >= 0) Caching.Add(mUrl, cacheVersion);
			}
			catch (Exception e)
			{
				mError = e.Message;
			}
			done = true;
		}

		/// <summary>
		/// Does nothing here, whereas Unity's Dispose aborts a request still running.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		// Downloads the bundle and marks (url, version) cached once it has come.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return LoadFromCacheOrDownload(url, version, 0);
		}

		/// <summary>
		/// crc is ignored here; Unity checks the bundle against a nonzero crc.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url, null, null, version);
		}
	}

	// A form posted as application/x-www-form-urlencoded.
	public class WWWForm
	{
		readonly StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0) fields.Append('&');
			fields.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
