/*
 * Checks URL scheme support through a native plugin call on iOS only; every other platform gets
 * false.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public static class URLSchemeSupport
{
	[DllImport("__Internal")]
	private static extern bool _isURLSchemeSupported(string urlScheme);

	public static bool isURLSchemeSupported(string urlScheme)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return _isURLSchemeSupported(urlScheme);
		}
		return false;
	}
}
