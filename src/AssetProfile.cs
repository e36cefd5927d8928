/*
 * Parses an asset key into bundle information. A key that starts with a configured category and
 * "/" is a bundled resource: the next segment names the bundle, and the rest is the key inside it.
 * The bundle file name comes from an MD5 of the salted BundleKey, written in URL-friendly Base64.
 * CRC lookups share one static table, fetched once and dropped again on failure or on request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

/// <summary>アセット情報クラス</summary>
public class AssetProfile
{
	private static readonly string FileNameSalt = "FILE_NAME_SALT_PLACEHOLDER";
    
    /// <summary>キー</summary>
    public string Key { private set; get; }
    
    /// <summary>アセット名</summary>
    public string AssetName { private set; get; }
    
    /// <summary>アセットバンドルリソースフラグ</summary>
    public bool IsBundledResource { private set; get; }
    
    /// <summary>カテゴリ</summary>
    public string Category { private set; get; }

    /// <summary>バンドル名</summary>
    public string BundleName { private set; get; }
    
    /// <summary>バンドルキー/// キーに対してバンドルが異なるのは、/// ディレクトリ区切りの場合があるから。拡張子も削除する</summary>
    public string BundleKey { private set; get; }
    
    /// <summary>バンドル内キー</summary>
    public string InternalKey { private set; get; }
    
    /// <summary>バンドルファイル名</summary>
    public string BundleFileName { private set; get; }
    
    /// <summary>アセットバンドルURL</summary>
    public string AssetBundleURL
    {
        get
        {
            // Unbundled keys have no bundle URL.
            if (!IsBundledResource) { return string.Empty; }
			return (string.Format ("{0}/AssetBundle/{1}/{2}/{3}", 
				WebAPI.WebAPIConf.StorageServerPath, 
				WebAPI.WebAPIConf.Platform, 
				"AssetBundles", 
				WWW.EscapeURL(BundleFileName)));
        }
    }
    
    /// <summary>アセットバンドルバージョン</summary>
    public int Version
    {
        // NOTE: Version管理は行わない
        get { return 0; }
    }
    
    /// <summary>キャッシュ済みフラグ</summary>
    public bool IsCached
    {
        get
        {
            if (!IsBundledResource) { return true; }
            return Caching.IsVersionCached(AssetBundleURL, Version);
        }
    }
    
    /// <summary>初期化</summary>
    /// <param name="key">キー</param>
    public AssetProfile(string key)
    {
        Key = key ?? string.Empty;
        // With no slash, LastIndexOf returns -1, so the whole key is the asset name.
        AssetName = Key.Substring(Key.LastIndexOf('/') + 1);

        // The first matching category wins.
        Category = AssetConf.BundleCategories.FirstOrDefault(x => Key.StartsWith(x + "/")) ?? string.Empty;
        IsBundledResource = !string.IsNullOrEmpty(Category);
        
        if (IsBundledResource) {
            // Example with category "chara": "chara/hero/face" gives postcat "hero/face",
            // BundleName "hero", BundleKey "chara/hero" and InternalKey "face". "chara/hero" gives
            // BundleName "hero", BundleKey "chara/hero" and an empty InternalKey.
            var postcat = Key.Substring(Category.Length + 1);
            var split = postcat.IndexOf('/');
            if (split < 0) { 
                BundleName = postcat;
                BundleKey = Key;
                InternalKey = string.Empty;
            } else { 
                BundleName = postcat.Substring(0, split);
                BundleKey = Category + "/" + BundleName;
                InternalKey = postcat.Substring(split + 1);
            }
            
            var md5bytes = BinUtil.GetMD5HashBytes(FileNameSalt + BundleKey);
            // '/' becomes '-' and '=' padding is dropped. '+' stays, which is why AssetBundleURL
            // escapes the name.
            var md5str = Convert.ToBase64String(md5bytes).Replace('/', '-').Replace("=", string.Empty);
            BundleFileName = md5str + ".unity3d";
        }
    }
    /// <summary>チェックサムキャッシュ</summary>
    private static IObservable<Dictionary<string, uint>> crcTable;
    
    /// <summary>チェックサムキャッシュリセット</summary>
    /// // NOTE: CRCエラー時にキャッシュクリアできられるようにメソッドを用意しておく
    public static void ClearCRCTable()
    {
        crcTable = null;
    }
    
    
    /// <summary>チェックサム取得</summary>
    public IObservable<uint> GetCRC()
    {
        // The first caller starts the download and later callers share the pending AsyncSubject.
        // Success replaces it with the parsed table, and failure resets it so the next call
        // fetches again. The random query keeps a cached response from being reused.
        if (crcTable == null) {
			string url = WebAPI.WebAPIConf.CRCTableURL + "?" + UnityEngine.Random.Range (10000, 99999);
			var www = UniRx.ObservableWWW.Get (url);
            var subject = new AsyncSubject<Dictionary<string, uint>>();
            crcTable = subject;
            
            www.Subscribe(textTable => {
                // Lines without a tab are skipped. The text before the first tab is the bundle
                // file name, and the rest is parsed as the CRC.
                var table = textTable.Split('\n').Where(x => x.Contains('\t')).ToDictionary(x => x.Substring(0, x.IndexOf('\t')), x => uint.Parse(x.Substring(x.IndexOf('\t') + 1)));
                crcTable = Observable.Return(table);
                subject.OnNext(table);
                subject.OnCompleted();
                subject.Dispose();
                subject = null;
            }, ex => {
                crcTable = null;
                subject.OnError(ex);
                subject.Dispose();
                subject = null;
            });
        }
        // Defer reads crcTable when subscribed, so it picks up the finished table. A file name
        // missing from the table gives 0.
        return Observable.Defer(() => crcTable.Select(table => !table.ContainsKey(BundleFileName) ? 0 : table[BundleFileName]));
    }
}
