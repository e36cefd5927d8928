using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using MiniJSON;
using UniRx;
using UnityEngine;

namespace WebAPI
{
	/// <summary>
	/// Base of every request in WebAPI.Gen. The subclass's constructor sets url, useSession and the
	/// form fields; Call() posts the form to WebAPIConf.ServerPath + url, and the reply (a JSON
	/// object) fills a TResponse. Afterwards isDone is true and either result or error is set;
	/// ToObservable() gives the same outcome as one value and completion, or an error.
	/// </summary>
	public class GenAPI<TResponse> where TResponse : CommonResponse, new()
	{
		/// <summary>
		/// A map that the server sends as a JSON object keyed by id strings.
		/// </summary>
		public class HashResponse<U> : Dictionary<string, U>
		{
		}

		/// <summary>Sends the kept session id (SessionResponse.session_id) as the form field "session_id".</summary>
		protected bool useSession;

		/// <summary>Path of the request under WebAPIConf.ServerPath, starting with '/'.</summary>
		protected string url;

		/// <summary>
		/// When set, the request fails with CrossDateLineException if the server's date is not the
		/// date of the last request made with it cleared. Requests made with it cleared (login and
		/// data refreshes) set that date.
		/// </summary>
		public bool checkCrossDateLine = true;

		/// <summary>Asks the server for a deflate-compressed reply (form field "compress").</summary>
		public bool compressResult = false;

		public bool isDone { get; private set; }

		public Exception error { get; private set; }

		public TResponse result { get; private set; }

		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		private readonly AsyncSubject<TResponse> subject = new AsyncSubject<TResponse>();

		protected void AddFormField(string name, int value)
		{
			fields.Add(new KeyValuePair<string, string>(name, value.ToString(CultureInfo.InvariantCulture)));
		}

		protected void AddFormField(string name, string value)
		{
			fields.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
		}

		/// <summary>Sent PHP-style as name[]=value, one field per element.</summary>
		protected void AddFormField(string name, string[] values)
		{
			if (values == null)
			{
				return;
			}
			foreach (var value in values)
			{
				AddFormField(name + "[]", value);
			}
		}

		/// <summary>Sent PHP-style as name[]=value, one field per element.</summary>
		protected void AddFormField(string name, int[] values)
		{
			if (values == null)
			{
				return;
			}
			foreach (var value in values)
			{
				AddFormField(name + "[]", value);
			}
		}

		/// <summary>Sent PHP-style as name[key]=value, one field per entry.</summary>
		protected void AddFormField(string name, Dictionary<int, int> values)
		{
			if (values == null)
			{
				return;
			}
			foreach (var pair in values)
			{
				AddFormField(string.Format("{0}[{1}]", name, pair.Key), pair.Value);
			}
		}

		public void Call()
		{
			MainThreadDispatcher.StartCoroutine(Request());
		}

		public IObservable<TResponse> ToObservable()
		{
			return subject;
		}

		private IEnumerator Request()
		{
			var form = new WWWForm();
			foreach (var field in fields)
			{
				form.AddField(field.Key, field.Value);
			}
			if (useSession)
			{
				form.AddField("session_id", WebAPIController.sessionId ?? string.Empty);
			}
			if (AppInfo.info != null)
			{
				form.AddField("app_version", AppInfo.info.version);
			}
			if (compressResult)
			{
				form.AddField("compress", "1");
			}

			using (var www = new WWW(WebAPIConf.ServerPath + url, form))
			{
				while (!www.isDone)
				{
					yield return null;
				}
				Complete(www);
			}
		}

		private void Complete(WWW www)
		{
			if (!string.IsNullOrEmpty(www.error))
			{
				Fail(new WWWErrorException(www));
				return;
			}

			TResponse response;
			try
			{
				var text = compressResult ? Inflate(www.bytes) : www.text;
				var json = Json.Deserialize(text) as Dictionary<string, object>;
				if (json == null)
				{
					throw new FormatException("The reply to " + url + " is not a JSON object: " + text);
				}
				response = (TResponse)ResponseReader.ReadObject(json, typeof(TResponse));
			}
			catch (Exception ex)
			{
				Fail(ex);
				return;
			}

			var exception = Check(response);
			if (exception != null)
			{
				Fail(exception);
				return;
			}
			result = response;
			isDone = true;
			subject.OnNext(response);
			subject.OnCompleted();
		}

		/// <summary>
		/// Takes the clock and the session from the reply, and returns the error it stands for, if any.
		/// </summary>
		private Exception Check(TResponse response)
		{
			Time.Sync(response.server_time);

			var session = response as SessionResponse;
			if (session != null && !string.IsNullOrEmpty(session.session_id))
			{
				WebAPIController.sessionId = session.session_id;
			}

			if (response.error_code != 0
				|| response.game_status != (int)ServerStatus.Open
				|| (response.version_update && !WebAPIController.forceDisableVersionCheck))
			{
				return new WebAPIException(null, response);
			}

			var date = response.server_time.Date;
			if (!checkCrossDateLine)
			{
				WebAPIController.baseDate = date;
			}
			else if (WebAPIController.baseDate.HasValue && WebAPIController.baseDate.Value != date)
			{
				return new CrossDateLineException(WebAPIController.baseDate.Value, response.server_time);
			}
			return null;
		}

		private void Fail(Exception exception)
		{
			error = exception;
			isDone = true;
			subject.OnError(exception);
		}

		private static string Inflate(byte[] bytes)
		{
			using (var input = new DeflateStream(new MemoryStream(bytes), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				var buffer = new byte[4096];
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
				}
				return Encoding.UTF8.GetString(output.ToArray());
			}
		}
	}
}
