/*
 * Asset holding build settings, version name and code, server base addresses and the Android store
 * key, all reached through the static info field.
 */
using UnityEngine;

public class AppInfo : ScriptableObject {
	public static AppInfo info;

	public string bundleIdentifier = string.Empty;
	public string version = "1.0.0";
	public int versionCode = 1;

	public string APIServer = "http://dev-api.example/apphome/htdocs";
	public string S3Server = "https://storage.example/data/DEV1/JP";

	public string AndroidStorePublicKey = string.Empty;
}
