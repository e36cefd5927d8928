// Stand-in for UniRx: ObservableWWW (a WWW request as an observable, polled from a coroutine on
// MainThreadDispatcher) and WWWErrorException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace UniRx
{
	public static class ObservableWWW
	{
		// The response text; an HTTP or network error gives WWWErrorException.
		public static IObservable<string> Get(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
		{
			return Observable.FromCoroutine<string>(o => Fetch(new WWW(url, null, headers), progress, o, www => www.text));
		}

		// The finished WWW itself; an HTTP or network error gives WWWErrorException.
		public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
		{
			return Observable.FromCoroutine<WWW>(o => Fetch(new WWW(url, null, headers), progress, o, www => www));
		}

		static IEnumerator Fetch<T>(WWW www, IProgress<float> progress, IObserver<T> observer, Func<WWW, T> result)
		{
			using (www)
			{
				while (!www.isDone)
				{
					if (progress != null) progress.Report(www.progress);
					yield return null;
				}
				if (progress != null) progress.Report(www.progress);
				if (!string.IsNullOrEmpty(www.error))
				{
					observer.OnError(new WWWErrorException(www));
					yield break;
				}
				observer.OnNext(result(www));
				observer.OnCompleted();
			}
		}
	}

	public class WWWErrorException : Exception
	{
		public WWWErrorException(WWW www) : base(www.error)
		{
			WWW = www;
			RawErrorMessage = www.error;
			// The error starts with the status code, e.g. "404 Not Found".
			var code = (RawErrorMessage ?? "").Split(' ')[0];
			int status;
			if (int.TryParse(code, out status))
			{
				HasResponse = true;
				StatusCode = (HttpStatusCode)status;
			}
		}

		public WWW WWW { get; private set; }
		public string RawErrorMessage { get; private set; }
		public bool HasResponse { get; private set; }
		public HttpStatusCode StatusCode { get; private set; }

		public string Text
		{
			get { return WWW.text; }
		}

		public override string ToString()
		{
			var text = Text;
			if (string.IsNullOrEmpty(text)) return RawErrorMessage;
			return RawErrorMessage + " " + text;
		}
	}
}
