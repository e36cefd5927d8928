/*
 * Plays background music, sound effects and voices as AudioSource children of one persistent
 * GameObject, which also holds the AudioListener and a monitor component. An ID's prefix decides
 * its kind, its resource folder, whether it loops and which saved volume applies. Clips load
 * asynchronously from Resources and play once loaded. One BGM is current at a time, and a new one
 * stops the old; other sources go to the monitor, which destroys each once it stops playing.
 * Sources played without overlap share one list that stops the oldest beyond a limit, and the
 * monitor pauses and resumes BGM with the application.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UniLinq;

using UniRx;

//
// 音楽・SE・ボイスのコントローラ
//
public class SoundManager
{
    /// <summary>
    /// Describes one ID, with kind and path fixed at construction. For example
    /// "sysvoice_001_001_001" does not start with bgm but does start with sysvoice, so it is a
    /// voice at Sound/voice/sysvoice_001_001_001, while "se_0001" gives Sound/se/se_0001.
    /// </summary>
    private class Sound
    {
        public Sound(string id)
        {
            ID = id;
            IsBGM = id.StartsWith("bgm");
            IsVoice = !IsBGM && id.StartsWith("sysvoice");
            IsSE = !IsBGM && !IsVoice;
            Path = string.Format("Sound/{0}/{1}", IsBGM ? "bgm" : (IsVoice ? "voice" : "se"), id);
        }

        public string ID { get; private set; }
        public bool IsSE { get; private set; }
        public bool IsBGM { get; private set; }
        public bool IsVoice { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// Read from PlayerOption.Load on every access, so it reflects the latest saved setting at
        /// play time.
        /// </summary>
        public float Volume
        {
            get
            {
                var option = PlayerOption.Load();
                if (IsBGM)
                {
                    return option.BgmVolume;
                }
                if (IsVoice)
                {
                    return option.VoieVolume;
                }
                return option.SeVolume;
            }
        }
    }

    /// <summary>
    /// Play modes, passed to Play as its overlapCount.
    /// </summary>
    public enum PlayID
    {
        FirstPlay = 2,
    }

    //
    // 同時発音数設定
    //
    private static readonly List<AudioSource> NotOverlapList = new List<AudioSource>();

    // リスナー取得
    private static AudioListener Listener;
    /// <summary>
    /// Creates the host object on first use and reuses it afterward. Every source becomes its
    /// child, which is how Stop finds a sound by name, and DontDestroyOnLoad keeps sounds alive
    /// across scene changes.
    /// </summary>
    private static AudioListener GetListener()
    {
        if (Listener != null) return Listener;

        var gameObject = new GameObject();
        gameObject.name = "SoundManager";
        GameObject.DontDestroyOnLoad(gameObject);

        Listener = gameObject.AddComponent<AudioListener>();

        gameObject.AddComponent<UnityMonitor>();
        return Listener;
    }

    /// <summary>
    /// The looping source now playing as BGM, or null; Play replaces it and StopBGM clears it.
    /// </summary>
    private static AudioSource CurrentBGM;

    private static UnityMonitor GetMonitor()
    {
        return GetListener().GetComponent<UnityMonitor>();
    }

    //
    // Private methods
    //

    private static IEnumerator GetResource<T>(IObserver<T> observer, string path)
        where T : Object
    {
        // Emits the loaded asset, or null when nothing of type T exists at the path, and then
        // completes, so each subscriber gets one value.
        var req = Resources.LoadAsync<T>(path);
        yield return req;

        observer.OnNext(req.asset as T);
        observer.OnCompleted();
    }

    //
    // Static methods
    //

    /// <summary>
    /// Preload sound by ID
    /// </summary>
    public static IObservable<Unit> Preload(params string[] ids)
    {
        // Loads one ID after another with Concat and emits a single Unit once the last has loaded;
        // the clips are not kept here.
        return ids.Select(id =>
        {
                return Observable.FromCoroutine<AudioClip>(x => GetResource<AudioClip>(x, new Sound(id).Path));
        })
            .Concat()
            .Last()
            .Select(_ => Unit.Default);
    }


    /// <summary>
    /// Play sound by ID
    /// </summary>
    public static void Play(string id, bool withoutOverlap = false, int overlapCount = 2)
    {
        Debug.Log(string.Format("Sound.Play({0})", id));

        // Only a BGM can match, since only BGM sources are stored here; its source is named after
        // the clip, whose Resources name is the ID.
        if (CurrentBGM != null && CurrentBGM.name == id)
        {
            return;
        }

        var sound = new Sound(id);
        Observable.FromCoroutine<AudioClip>(x => GetResource<AudioClip>(x, sound.Path))
            .Subscribe(clip =>
            {
                if (clip == null)
                {
                    return;
                }

                // The source is created only after the load finishes, so playback starts a frame
                // or more after the call.
                var source = GetListener().gameObject.AddChild<AudioSource>();
                source.name = clip.name;
                source.clip = clip;
                source.loop = sound.IsBGM;
                source.volume = sound.Volume;
                source.Play();

                // The new BGM starts before the old one is stopped, and StopBGM clears CurrentBGM,
                // so the new source is assigned after that call.
                if (sound.IsBGM)
                {
                    StopBGM();
                    CurrentBGM = source;
                }
                else
                {
                    // SE and voice sources are handed to the monitor, which destroys each once it
                    // finishes, so no one-shot source lingers.
                    GetMonitor().AddMonitoringSource(source);

                    if (withoutOverlap)
                    {
                        ShiftOverlap(source, overlapCount);
                    }
                }
            });
    }


    /// <summary>
    /// Clip から再生
    /// </summary>
    public static SoundHandle Play(AudioClip clip, bool withoutOverlap = false, int overlapCount = 2)
    {
        // Works like the ID overload minus the BGM case: the clip never loops, always uses the
        // voice volume, and the returned handle can stop it early.
        if (clip == null)
        {
            return SoundHandle.Default;
        }

        var source = GetListener().gameObject.AddChild<AudioSource>();
        source.name = clip.name;
        source.clip = clip;
        source.loop = false;
        source.volume = PlayerOption.Load().VoieVolume;
        source.Play();

        GetMonitor().AddMonitoringSource(source);

        if (withoutOverlap)
        {
            ShiftOverlap(source, overlapCount);
        }

        return new SoundHandle(source);
    }

    /// <summary>
    /// Clipから再生する場合のハンドル.
    /// プレイヤー終了時は強制的に再生停止するには Stop() を使用する。
    /// </summary>
    public class SoundHandle
    {
        /// <summary>
        /// Handle returned for a null clip; calling Stop on it does nothing.
        /// </summary>
        public static readonly SoundHandle Default = new SoundHandle(null);

        private AudioSource source;

        public SoundHandle(AudioSource source)
        {
            this.source = source;
        }

        public void Stop()
        {
            if (source != null)
            {
                // The field is cleared first, so a second Stop does nothing; a source the monitor
                // already destroyed compares equal to null and is skipped.
                var instance = source;
                source = null;
                instance.Stop();
                UnityEngine.Object.Destroy(instance.gameObject);
            }
        }
    }

    /// <summary>
    /// Overlap する AudioSource を shift する.
    /// </summary>
    private static void ShiftOverlap(AudioSource source, int limit)
    {
        // Appends to one oldest-first list shared by all calls. For example, with limit 2 and A, B
        // in the list, adding C gives count 3, so the first one (A) is stopped and removed,
        // leaving B and C.
        NotOverlapList.Add(source);

        if (NotOverlapList.Count <= limit)
        {
            return;
        }

        // Stopped sources are not destroyed here; the monitor destroys them on its next Update
        // because they are no longer playing.
        foreach (var x in NotOverlapList.Take(NotOverlapList.Count - limit))
        {
            if (x != null)
            {
                x.Stop();
            }
        }

        // With a limit of 0 or less, every entry, the new one included, is stopped, and the list
        // is left as it is.
        if (limit >= 1)
        {
            NotOverlapList.RemoveRange(0, NotOverlapList.Count - limit);
        }
    }

    public static void Stop(string id)
    {
        // Finds the first child whose name is id; sources are named after their clip, so this
        // matches an ID only when its clip file has that name.
        var go = GetListener().transform.Find(id);

        if (go == null)
        {
            return;
        }

        var source = go.GetComponent<AudioSource>();
        if (source == null)
        {
            return;
        }

        source.Stop();
        GameObject.Destroy(source.gameObject);
    }


    public static void StopBGM()
    {
        // CurrentBGM is cleared before stopping, so later calls find nothing to stop.
        var source = CurrentBGM;
        CurrentBGM = null;

        if (source == null)
        {
            return;
        }

        source.Stop();
        GameObject.Destroy(source.gameObject);
    }

    /// <summary>
    /// SE のボリュームを変更する.
    /// </summary>
    public static void SetSeVolume(float volume)
    {
        // Only saves the value: SE sources already playing keep the volume they started with.
        var option = PlayerOption.Load();
        option.SeVolume = volume;
        option.Save();
    }


    /// <summary>
    /// BGM のボリュームを変更する.
    /// </summary>
    public static void SetBgmVolume(float volume)
    {
        var option = PlayerOption.Load();
        option.BgmVolume = volume;
        option.Save();

        // Unlike SE and voice volume changes, this one also updates the current BGM at once.
        if (CurrentBGM != null)
        {
            CurrentBGM.volume = volume;
        }
    }

    public static void SetVoiceVolume(float volume)
    {
        var option = PlayerOption.Load();
        option.VoieVolume = volume;
        option.Save();
    }

    //
    // Behavior for sound trigger
    //   OnApplicationPause で停止を制御
    //
    private class UnityMonitor : MonoBehaviour
    {
        /// <summary>
        /// Sources to destroy once they finish; BGM sources are never added, so a paused BGM is not
        /// destroyed here.
        /// </summary>
        private readonly List<AudioSource> monitoringSources = new List<AudioSource>();

        public void AddMonitoringSource(AudioSource source)
        {
            monitoringSources.Add(source);
        }

        /// <summary>
        /// Each frame drops entries already destroyed and destroys the GameObject of any source
        /// that is not playing, including sources stopped by ShiftOverlap.
        /// </summary>
        private void Update()
        {
            monitoringSources.RemoveAll(source =>
            {
                if (source == null || source.gameObject == null)
                {
                    return true;
                }

                if (!source.isPlaying)
                {
                    Destroy(source.gameObject);
                    return true;
                }

                return false;
            });
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log(string.Format("SoundManager.OnApplicationPause({0})", pauseStatus));

            if (Listener == null)
            {
                return;
            }

            // The listener is disabled while paused and re-enabled on resume; of all sources, only
            // the BGM is paused and resumed here.
            Listener.enabled = !pauseStatus;

            if (pauseStatus)
            {
                if (CurrentBGM != null)
                {
                    CurrentBGM.Pause();
                }
            }
            else
            {
                if (CurrentBGM != null)
                {
                    // The sample position is read before the one-frame delay and written back
                    // right after Play, so the track continues from where it was paused.
                    var time = CurrentBGM.timeSamples;

                    // バックグラウンドから復帰時に Pause 状態のまま音を止めないように、事後的に play する
                    Observable.Return(Unit.Default)
                        .DelayFrame(1)
                        .Subscribe(_ =>
                        {
                            CurrentBGM.Play();
                            CurrentBGM.timeSamples = time;
                        });
                }
            }
        }
    }
}
