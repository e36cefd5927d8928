/*
 * Collects asset paths per requested type, loads them in one run and keeps each result in a
 * per-type reactive cache keyed by path. Load turns every listed path not yet cached into a
 * request, and LoadProcessor groups these by bundle key, or by path when there is none. It runs up
 * to four groups at a time, from an asset bundle, a web URL or Resources, and writes each asset
 * into the cache. Callers read results through Get, GetAsync, the Add callback, the While
 * coroutine or LoadAsync. isDone, error and progress all come from the processor of the latest
 * Load. Decoded bundles stay in mBundles until UnloadAllLoadedAsset or Dispose.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UniRx;

/// <summary>アセット取得機構</summary>
public class AssetLoader : IDisposable
{
    /// <summary>解放フラグ</summary>
    private bool isDisposed;
    
    /// <summary>アセットリスト (Type ⇒ HashSet)</summary>
    private IDictionary<Type, Manifest> mManifests;
    
    /// <summary>アセットキャッシュ (Type, Path ⇒ Object)</summary>
    ///
    /// <remarks>
    /// ロード中に解放することもあり得るため、
    /// そのまま値を返すのではなく ReactiveProperty を返却する設計とした。
    /// ReactiveProperty の発行前に解放することも可能。
    /// 
    /// 上記特性から、
    /// Get は ReactiveProperty ではなく Observable を返却する。
    /// </remarks>
    private IDictionary<Type, ReactiveDictionary<string, UnityEngine.Object>> mAssets;
    
    /// <summary>読込プロセス</summary>
    private LoadProcessor mProcessor;
    
    /// <summary>フィルター</summary>
    private BinUtil.Filter mFilter;
    
    /// <summary>読込済みアセットバンドル (UnloadAllLoadedAsset か Dispose まで開いたまま)</summary>
    private List<AssetBundle> mBundles = new List<AssetBundle>();

    /// <summary>
    /// 読込進捗のUI表示を有効にする
    /// </summary>
    /// <value>The show loading progress.</value>
    public bool ShowLoadingProgress = true;

    /// <summary>コンストラクタ</summary>
    public AssetLoader()
    {
        // Both maps fill lazily, one entry per type. A path added under two types sits in two
        // manifests and is loaded and cached once for each type.
        mManifests = new Dictionary<Type, Manifest>();
        mAssets = new Dictionary<Type, ReactiveDictionary<string, UnityEngine.Object>>();
    }
    
    /// <summary>完了フラグ</summary>
    public bool isDone
    {
        // Before the first Load there is no processor, so isDone is false, error is null and
        // progress is 0.
        get { return mProcessor != null && mProcessor.isDone; }
    }
    
    /// <summary>例外</summary>
    public Exception error
    {
        get { return mProcessor == null ? null : mProcessor.error; }
    }
    
    /// <summary>進捗</summary>
    public float progress
    {
        get { return mProcessor == null ? 0 : mProcessor.progress; }
    }
    
    /// <summary>フィルター</summary>
    private BinUtil.Filter filter
    {
        get
        {
            // Built on first use from the configured key and IV, then reused for every bundle this
            // loader decodes.
            return mFilter ?? (mFilter = new BinUtil.Filter(AssetConf.BundleFilterKey, AssetConf.BundleFilterIV));
        }
    }

    /// <summary>解放</summary>
    public void Dispose()
    {
        // The flag is set first, so every later public call that checks it throws, even if the
        // cleanup below fails partway.
        isDisposed = true;
        
        foreach (var assets in mAssets.Values) { assets.Dispose(); }
        mManifests.Clear();
        mAssets.Clear();
        
        // Disposing the processor ends its merged subscription, so groups still loading stop and
        // write nothing more into the cache.
        if (mProcessor != null) { mProcessor.Dispose(); }
        mProcessor = null;
        UnloadAllLoadedAsset();
    }
    
    /// <summary>マニフェスト取得</summary>
    /// <typeparam name="T">オブジェクト型</typeparam>
    private Manifest GetManifest<T>() where T : UnityEngine.Object
    {
        var type = typeof(T);
        // A Manifest is a HashSet, so adding the same path twice under one type keeps one entry.
        if (!mManifests.ContainsKey(type)) { mManifests.Add(type, Manifest.Create<T>()); }
        return mManifests[type];
    }

    /// <summary>アセットキャッシュ取得</summary>
    /// <typeparam name="T">オブジェクト型</typeparam>
    private ReactiveDictionary<string, UnityEngine.Object> GetAssets<T>() where T : UnityEngine.Object
    {
        return GetAssets(typeof(T));
    }

    /// <summary>アセットキャッシュ取得</summary>
    /// <param name="type">オブジェクト型</param>
    private ReactiveDictionary<string, UnityEngine.Object> GetAssets(Type type)
    {
        // Untyped requests use the UnityEngine.Object entry, which is separate from the entries of
        // concrete types.
        if (!mAssets.ContainsKey(type)) { mAssets.Add(type, new ReactiveDictionary<string, UnityEngine.Object>()); }
        return mAssets[type];
    }

    /// <summary>アセットの取得リストに追加</summary>
    /// <param name="path">ファイルパス</param>
    public void Add(string path)
    {
        // Untyped adds go into the UnityEngine.Object manifest, so only the untyped Get and
        // GetAsync find their results.
        Add<UnityEngine.Object>(path);
    }
    
    /// <summary>アセットの取得リストに追加</summary>
    /// <typeparam name="T">アセット型</typeparam>
    /// <param name="path">ファイルパス</param>
    public void Add<T>(string path) where T : UnityEngine.Object
    {
        ThrowIfDisposed();
        GetManifest<T>().Add(path);
    }
    
    /// <summary>アセットの取得リストに追加(複数可)</summary>
    /// <param name="path">ファイルパス</param>
    public void Add(params string[] path)
    {
        // The cast picks the IEnumerable overload; passing the array as it is would bind back to
        // this params overload.
        Add((IEnumerable<string>)path);
    }
    
    /// <summary>アセットの取得リストに追加(複数可)</summary>
    /// <typeparam name="T">アセット型</typeparam>
    /// <param name="path">ファイルパス</param>
    public void Add<T>(params string[] path) where T : UnityEngine.Object
    {
        Add<T>((IEnumerable<string>)path);
    }
    
    /// <summary>アセットの取得リストに追加(複数可)</summary>
    /// <param name="paths">ファイルパスの列挙可能オブジェクト</param>
    public void Add(IEnumerable<string> paths)
    {
        Add<UnityEngine.Object>(paths);
    }
    
    /// <summary>アセットの取得リストに追加(複数可)</summary>
    /// <typeparam name="T">アセット型</typeparam>
    /// <param name="paths">ファイルパスの列挙可能オブジェクト</param>
    public void Add<T>(IEnumerable<string> paths) where T : UnityEngine.Object
    {
        ThrowIfDisposed();
        // UnionWith enumerates paths at once and drops duplicates, so changing the source
        // collection later has no effect.
        GetManifest<T>().UnionWith(paths);
    }

    /// <summary>アセット取得</summary>
    /// <returns>アセットオブジェクト</returns>
    /// <param name="path">ファイルパス</param>
    public UnityEngine.Object Get(string path)
    {
        return Get<UnityEngine.Object>(path);
    }

    /// <summary>アセット取得</summary>
    /// <returns>アセットオブジェクト</returns>
    /// <typeparam name="T">アセット型</typeparam>
    /// <param name="path">ファイルパス</param>
    public UnityEngine.Object Get<T>(string path) where T : UnityEngine.Object
    {
        ThrowIfDisposed();
        // Looks only in T's cache. null means either not loaded yet or stored as null, as happens
        // after a failed web fetch or a missing Resources asset.
        return GetAssets<T>().ContainsKey(path) ? GetAssets<T>()[path] : null;
    }
    
    /// <summary>アセット取得</summary>
    /// <returns>アセットオブジェクト</returns>
    /// <param name="path">ファイルパス</param>
    public IObservable<UnityEngine.Object> GetAsync(string path)
    {
        return GetAsync<UnityEngine.Object>(path);
    }

    /// <summary>アセット取得</summary>
    /// <returns>アセットオブジェクト</returns>
    /// <typeparam name="T">アセット型</typeparam>
    /// <param name="path">ファイルパス</param>
    public IObservable<UnityEngine.Object> GetAsync<T>(string path) where T : UnityEngine.Object
    {
        ThrowIfDisposed();
        var assets = GetAssets<T>();
        
        // A cached path gives one value at once. Otherwise the observable waits for the first
        // insert of that key and then completes; writing over an existing key is not an add, and a
        // path that is never loaded never answers.
        if (assets.ContainsKey(path)) { return Observable.Return(assets[path]); }
        else
        {
            return assets
                .ObserveAdd()
                .Where(x => x.Key == path)
                .Select(x => (UnityEngine.Object)x.Value)
                .Take(1);
        }
    }
    
    /// <summary>アセットバンドル読込開始</summary>
    public void Load()
    {
        ThrowIfDisposed();
        
        // The UI is handed this loader before the new processor exists, so it first reads the
        // progress of the previous run, or 0.
        if (ShowLoadingProgress) CommonUI.SetAssetLoaderToLoading (this);
        
        // The query is lazy and runs in LoadProcessor's constructor, so the cache is checked once,
        // then. Paths cached by an earlier Load are skipped, and a second Load fetches only new
        // paths.
        var requests = mManifests.Values.SelectMany(manifest => {
            var assets = GetAssets(manifest.Type);
            return manifest.Where(path => !assets.ContainsKey(path)).Select(path => new RequestData(path, manifest));
        });
        
        // From here isDone, error and progress describe this run only.
        mProcessor = new LoadProcessor(this, requests);
        mProcessor.Run();
    }
    
    /// <summary>監視開始</summary>
    public IObservable<Unit> ToObservable()
    {
        // Reads mProcessor, so Load must have run first.
        return mProcessor.ToObservable();
    }
    
    /// <summary>読込済みアセット</summary>
    public class LoadedAsset
    {
        /// <summary>ファイルパス</summary>
        public string path { private set; get; }
        
        /// <summary>アセットオブジェクト (Web からの取得に失敗したときは null)</summary>
        public UnityEngine.Object asset { private set; get; }
        
        /// <summary>初期化</summary>
        public LoadedAsset(string path, UnityEngine.Object asset)
        {
            this.path = path;
            this.asset = asset;
        }
    }
    
    /// <summary>アセットの取得リストに追加 (取得時に通知)</summary>
    /// <param name="path">ファイルパス</param>
    /// <param name="onLoaded">取得時の通知</param>
    public void Add(string path, Action<LoadedAsset> onLoaded)
    {
        // The path is added untyped, so the callback is tied to the UnityEngine.Object cache.
        Add(path);
        // GetAsync answers as soon as the path is in the cache, which is at once when an earlier
        // load has fetched it already.
        GetAsync(path).Subscribe(asset => onLoaded(new LoadedAsset(path, asset)));
    }
    
    /// <summary>取得リストのアセット数</summary>
    public int assetNum
    {
        // A path listed under two types counts twice.
        get { return mManifests.Values.Sum(manifest => manifest.Count); }
    }
    
    /// <summary>アセットバンドル読込開始</summary>
    public void StartLoad()
    {
        Load();
    }
    
    /// <summary>完了フラグ</summary>
    public bool IsComplete()
    {
        return isDone;
    }
    
    /// <summary>例外取得</summary>
    /// <param name="path">ファイルパス (null はロード全体)</param>
    /// <remarks>
    /// The first error stops the whole load and is the only one kept, so every path, and null,
    /// gives that error.
    /// </remarks>
    public Exception GetError(string path)
    {
        return error;
    }
    
    /// <summary>読込開始して完了まで待機 (コルーチン)</summary>
    /// <remarks>The load's error is thrown at the end, so the routine that yields this fails with it.</remarks>
    public IEnumerator While()
    {
        Load();
        while (!isDone) { yield return null; }
        if (error != null) { throw error; }
    }
    
    /// <summary>非同期読込</summary>
    /// <param name="onLoaded">完了後、取得したアセットごとに呼ぶ (false を返すと残りは呼ばない)</param>
    /// <param name="onProgress">読込中、毎フレームの進捗</param>
    /// <param name="onError">失敗時の例外 (このときは onLoaded を呼ばない)</param>
    /// <param name="onComplete">最後に、成功でも失敗でも呼ぶ</param>
    public void LoadAsync(Func<UnityEngine.Object, bool> onLoaded, Action<float> onProgress, Action<Exception> onError, Action onComplete)
    {
        Load();
        // Load runs first, so the coroutine's first isDone check already sees the new processor.
        MainThreadDispatcher.StartCoroutine(LoadAsyncProcess(onLoaded, onProgress, onError, onComplete));
    }
    
    /// <summary>非同期読込の通知</summary>
    private IEnumerator LoadAsyncProcess(Func<UnityEngine.Object, bool> onLoaded, Action<float> onProgress, Action<Exception> onError, Action onComplete)
    {
        // onProgress runs on the first frame as well, before anything is checked.
        while (!isDone) { onProgress(progress); yield return null; }
        
        if (error != null) { onError(error); }
        else
        {
            // Paths that got no cache entry (the other paths of a bundle) are left out.
            var loaded = mManifests.Values.SelectMany(manifest => manifest.Where(path => GetAssets(manifest.Type).ContainsKey(path)).Select(path => GetAssets(manifest.Type)[path]));
            // Order follows dictionary and HashSet enumeration, which is not necessarily the order
            // paths were added. The list is taken before any callback runs.
            foreach (var asset in loaded.ToList()) {
                if (!onLoaded(asset)) { break; }
            }
        }
        // Runs after the error callback or after the loop, including when onLoaded stopped early.
        onComplete();
    }
    
    /// <summary>読込済みアセットバンドルの解放</summary>
    /// <remarks>
    /// The decoded bundles stay open after loading until this or Dispose closes them. The assets
    /// already taken from them stay in the cache, so Get still returns them.
    /// </remarks>
    public void UnloadAllLoadedAsset()
    {
        // Unload(false) closes the bundle but keeps the objects already loaded from it alive.
        foreach (var bundle in mBundles) { bundle.Unload(false); }
        mBundles.Clear();
    }
    
    /// <summary>ID検査</summary>
    private void ThrowIfDisposed()
    {
        // Every public entry point that loads or reads goes through here once Dispose has run.
        if (isDisposed) { throw new ObjectDisposedException(string.Empty); }
    }
    
    /// <summary>マニフェスト</summary>
    private class Manifest : HashSet<string>
    {
        /// <summary>型を取得</summary>
        public Type Type { private set; get; }
        
        /// <summary>アセット取得メソッドを取得</summary>
        public Func<AssetBundle, string, UnityEngine.Object> LoadAssetFunc { private set; get; }
        
        /// <summary>初期化</summary>
        public static Manifest Create<T>() where T : UnityEngine.Object
        {
            var manifest = new Manifest();
            manifest.Type = typeof(T);
            // The lambda captures T, so code that holds only a Manifest can load by name with the
            // right type.
            manifest.LoadAssetFunc = (bundle, name) => bundle.LoadAsset<T>(name);
            return manifest;
        }
    }
    
    /// <summary>取得クエリ</summary>
    private class RequestData
    {
        /// <summary>ファイルパス</summary>
        public string path;
        
        /// <summary>マニフェスト</summary>
        public Manifest manifest;
        
        /// <summary>パス情報</summary>
        public AssetProfile profile;

        /// <summary>初期化</summary>
        public RequestData(string path, Manifest manifest)
        {
            this.path = path;
            this.manifest = manifest;
            // The profile decides grouping through its BundleKey and the load source through its
            // category.
            this.profile = new AssetProfile(path);
        }
    }
    
    /// <summary>読込プロセス</summary>
    /// <remarks>
    /// バンドル名(相対パスは親ディレクトリ名)をキーにして、
    /// 取得クエリをグループ化し、最大4パラで取得実行する。
    /// </remarks>
    private class LoadProcessor : IDisposable
    {
        /// <summary>ローダー</summary>
        private AssetLoader loader;
        
        /// <summary>取得プロセス</summary>
        private List<IObservable<Unit>> processes;
        
        /// <summary>取得進捗</summary>
        private List<float> progresses;
        
        /// <summary>トランザクション</summary>
        private IDisposable transaction;
        
        /// <summary>変換中プロパティ</summary>
        private Subject<Unit> asObservable;
        
        /// <summary>初期化</summary>
        public LoadProcessor(AssetLoader loader, IEnumerable<RequestData> requests)
        {
            isDone = false;
            error = null;
            
            this.loader = loader;
            
            // Bundled paths that share a category and bundle form one group. For example, if
            // "chara" is a category, "chara/hero/face" and "chara/hero/body" both fall under
            // "chara/hero". Other paths form a group each under their own path. The index picks
            // the group's progress slot; the lambda reads progresses only during loading, after
            // the list below exists.
            processes = requests.GroupBy(x => string.IsNullOrEmpty(x.profile.BundleKey) ? x.path : x.profile.BundleKey).Select((xs, index) => {
                var onprogress = new Progress<float>(x => progresses[index] = x);
                // Parsing the group key again gives the same BundleKey and bundle file name, since
                // "chara/hero" yields BundleKey "chara/hero". For unbundled groups the key is the
                // path itself.
                return LoadProcess(new AssetProfile(xs.Key), xs, onprogress);
            }).ToList();
            // One slot per group, each going from 0 to 1.
            progresses = Enumerable.Repeat(0.0f, processes.Count).ToList();
        }
        
        /// <summary>完了フラグ</summary>
        public bool isDone { private set; get; }
        
        /// <summary>例外</summary>
        public Exception error { private set; get; }
        
        /// <summary>進捗</summary>
        public float progress
        {
            get
            {
                if (isDone) { return 1.0f; }
                // A plain average over groups, so four groups at 1, 1, 0.5 and 0 give 0.625. With
                // no groups, Run completes at once and the isDone branch returns 1.
                return progresses.Sum() / progresses.Count;
            }
        }

        /// <summary>処理開始</summary>
        public void Run()
        {
            // The four workers share one queue. Each takes a group, runs it, then Concat
            // subscribes dequeueProcess again to take the next group, and a worker completes when
            // the queue is empty. With ten groups, four run at once and each finished one starts
            // the next.
            var stack = new Queue<IObservable<Unit>>(processes);
            // Assigned before Create so the lambda captures the variable. When a worker
            // subscribes, the variable already holds the Create observable itself.
            IObservable<Unit> dequeueProcess = Observable.Empty<Unit>(); 
            dequeueProcess = Observable.Create<Unit>(observer => {
                if (stack.Count == 0) { observer.OnCompleted(); return Disposable.Empty; }
                return stack.Dequeue().Concat(dequeueProcess).Subscribe(observer);
            });
            
            transaction = Observable.Merge(Enumerable.Repeat(dequeueProcess, 4)).Subscribe(
                _ => { },
                error => {
                    // The first error ends the Merge and unsubscribes the other workers, so only
                    // this error is kept.
                    this.error = error;
                    isDone = true;
                    // The subject exists only if ToObservable was called before the run finished.
                    if (asObservable != null) { asObservable.OnError(error); asObservable.Dispose(); }
                }, () => {
                    isDone = true;
                    if (asObservable != null) { asObservable.OnNext(Unit.Default); asObservable.OnCompleted(); asObservable.Dispose(); }
                });
        }
        
        /// <summary>解放</summary>
        public void Dispose()
        {
            loader = null;
            processes.Clear();
            progresses.Clear();
            if (transaction != null) { transaction.Dispose(); }
        }
        
        /// <summary>監視開始</summary>
        public IObservable<Unit> ToObservable()
        {
            // Still running: one shared subject that fires on completion. Finished: either the
            // stored error or a single Unit.
            if (!isDone) { return asObservable ?? (asObservable = new Subject<Unit>()); }
            if (error != null) { return Observable.Throw<Unit>(error); }
            return Observable.ReturnUnit();
        }

        /// <summary>取得プロセス</summary>
        private IObservable<Unit> LoadProcess(AssetProfile profile, IEnumerable<RequestData> items, IProgress<float> progress)
        {
            // Bundle categories load from asset bundles unless UseResources is set, in which case
            // they fall through to Resources. Keys starting with "http" are fetched from the web,
            // and anything else comes from Resources.
            if (profile.IsBundledResource && !WebAPI.WebAPIConf.UseResources) { return FromAssetBundleProcess(profile, items, progress); }
            if (profile.Key.StartsWith("http")) { return FromWebProcess(profile, items, progress); }
            return FromResourcesProcess(profile, items, progress).ToObservable();
        }
        
        /// <summary>取得プロセス(Web)</summary>
        private IObservable<Unit> FromWebProcess(AssetProfile profile, IEnumerable<RequestData> items, IProgress<float> progress)
        {
            return Observable.Create<Unit>(observer => {
                return UniRx.ObservableWWW.GetWWW(profile.Key, null, progress)
                    .CatchIgnore((System.Exception error) => {
                        // The group is keyed by its URL. The error is swallowed so the rest of the
                        // load goes on, and the null entry still wakes GetAsync waiters.
                        loader.GetAssets(items.Single().manifest.Type)[profile.Key] = null; // nullを入れてオブザーブ対象の消去だけする
                    }).Subscribe(www => {
                        // The response body is stored as a texture under the URL.
                        loader.GetAssets(items.Single().manifest.Type)[profile.Key] = www.texture;
                    }, observer.OnError, observer.OnCompleted);
            });
        }
        
        /// <summary>取得プロセス(String/Text)</summary>
        private IEnumerator FromResourcesProcess(AssetProfile profile, IEnumerable<RequestData> items, IProgress<float> progress)
        {
            foreach (var item in items) {
                // 1要素ずつ処理する
                var type = item.manifest.Type;
                // Loaded one at a time in group order, with the manifest's type as the filter.
                var req = Resources.LoadAsync(item.path, type);
                while (!req.isDone) { progress.Report(req.progress); yield return null; }
                
                // When Resources finds nothing, the stored value is the request's null asset, and
                // waiters get null.
                loader.GetAssets(type)[item.path] = req.asset;
                // Each item reports again from 0 to 1, so the group's slot restarts for every
                // item.
                progress.Report(1);
            }
        }
        
        /// <summary>取得プロセス(AssetBundle)</summary>
        private IObservable<Unit> FromAssetBundleProcess(AssetProfile profile, IEnumerable<RequestData> items, IProgress<float> progress)
        {
            // 1まとめ単位で処理する
            return Observable.Create<Unit>(observer => {
                Debug.Log (String.Format ("Load {0} from {1}", profile.Key, profile.AssetBundleURL));
                // Up to three downloads: first with the current CRC table; then, after clearing
                // it, with a freshly fetched table; then with a random query on the URL. A CRC of
                // 0 is passed when CheckCRC is off, which skips Unity's check.
                return profile.GetCRC().SelectMany(crc => LoadFromCacheOrDownload(profile.AssetBundleURL, profile.Version, AssetConf.CheckCRC ? crc : 0, progress)).Catch((Exception error) => {
                    AssetProfile.ClearCRCTable();
                    return profile.GetCRC().SelectMany(crc => LoadFromCacheOrDownload(profile.AssetBundleURL, profile.Version, AssetConf.CheckCRC ? crc : 0, progress));
                }).Catch((Exception error) => {
                    // Third attempt adds a random query to the URL, so a stale cached response is
                    // not reused; the query becomes part of the cache key.
                    return profile.GetCRC().SelectMany(crc => LoadFromCacheOrDownload(profile.AssetBundleURL + "?" + UnityEngine.Random.Range(10000,  99999), profile.Version, AssetConf.CheckCRC ? crc : 0, progress));
                }).Select(bundle => {
                    // NOTE: yield return use to use TextAsset type due to android di not deliver bytes[] from LoadAsset
                    var textAsset = (TextAsset)bundle.mainAsset;
                    // The downloaded bundle's main asset is a TextAsset. Its bytes go through the
                    // loader's filter, and the result is opened below as a second bundle from
                    // memory.
                    var binary = textAsset.bytes;
                    var filtered = loader.filter.Return (binary);
                    // The outer bundle is no longer needed once its bytes are taken.
                    bundle.Unload (false);
                    return filtered;
                }).SelectMany(binary => Observable.Start(() => AssetBundle.CreateFromMemory(binary), Scheduler.CurrentThread).SelectMany(creation => {
                    return WaitYield(creation).ToObservable().Select(_ => creation);
                }).Select(creation => {
                    // A finished request with no bundle is turned into an error so that Retry sees
                    // it.
                    if (creation.assetBundle == null) { throw new Exception(profile.Key + " assetbundle creation error"); }
                    return creation.assetBundle;
                }).Retry(2)).Subscribe(bundle => {
                    // NOTE process to the first item or multiple items in the same asset bundle
                    foreach (var item in items) {
                    var type = item.manifest.Type;
                    // Each request's path is filled with an asset of its requested type (any
                    // asset for an untyped request); if there are several matches, the last one
                    // wins.
                    bundle.LoadAllAssets().Where(x => item.manifest.Type.IsInstanceOfType(x)).Select(x => {
                        // Stored under the request's own path in the cache of its manifest type.
                        loader.GetAssets(type)[item.path] = x;
                        return Unit.Default;
                    }).ToList();
                    }
                    // Kept open so UnloadAllLoadedAsset or Dispose can close it later.
                    loader.mBundles.Add(bundle);
                }, observer.OnError, observer.OnCompleted);
            });
        }

		/// <summary>
		/// Defer makes a new WWW for each subscription, so every Catch fallback starts a fresh
		/// request.
		/// </summary>
		private UniRx.IObservable<AssetBundle> LoadFromCacheOrDownload(string url, int version, uint crc, IProgress<float> progress)
		{
			return Observable.Defer(() => {
				var www = WWW.LoadFromCacheOrDownload(url, version, crc);

				return WaitWWW(www, progress).ToObservable().SelectMany(__ => {
					return string.IsNullOrEmpty(www.error) ? Observable.Return(www.assetBundle) : Observable.Throw<AssetBundle>(new WWWErrorException(www));
				}).Finally(www.Dispose);
			});
		}
        
        /// <summary>取得待機</summary>
        private IEnumerator WaitWWW(WWW www, IProgress<float> progress)
        {
            // Reports 1 at the end even when the request failed.
            while (!www.isDone) { progress.Report(www.progress); yield return null; }
            progress.Report(1);
        }
        
        /// <summary>汎用コルーチンインスタンス</summary>
        private IEnumerator WaitYield(YieldInstruction instruction)
        {
            // Lets a YieldInstruction such as an AssetBundleCreateRequest be awaited through
            // ToObservable.
            yield return instruction;
        }
    }
}
