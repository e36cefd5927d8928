// Stand-in for the unity-webview plug-in: WebViewObject, a native web view over the game's screen.
// It shows nothing; the last URL loaded, the visibility and the margins are kept for the host.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	Action<string> callback;

	public string Url { get; private set; }
	public bool Visible { get; private set; }
	public int[] Margins { get; private set; }

	public void Init(Action<string> cb)
	{
		callback = cb;
	}

	public void LoadURL(string url)
	{
		Url = url;
	}

	public void SetVisibility(bool v)
	{
		Visible = v;
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		Margins = new[] { left, top, right, bottom };
	}
}

// MaintenanceScene imports this namespace; the web view itself is global, as its callers use it.
namespace UnityWebView
{
	internal static class Namespace { }
}
