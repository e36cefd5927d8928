/*
 * Displays one gacha banner: a title image, a term label and a set of background images that
 * cross-fade in a loop. SetData must run first, since it loads the textures, creates the tap
 * stream and fills the term label. StartLoopImage then runs the loop coroutine, replacing any
 * earlier one, and StopLoopImage cancels it and shows the first image again. Each step of the loop
 * advances on a tap or after six seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class GashaView : MonoBehaviour
{
	/// <summary>終了期限表示フォーマット</summary>
	private const string TERM_FORMAT = "yyyy/M/d H:mm";

	/// <summary>ループ画像</summary>
	public UITexture LoopImageBack;
	/// <summary>ループ画像</summary>
	public UITexture LoopImageFront;

	/// <summary>ガシャのタイトル画像</summary>
	public UITexture GashaTitle;

	/// <summary>終了期限を表示するラベル</summary>
	public UILabel TermLabel;

	/// <summary>ループ画像(アセットロード済み)</summary>
	private List<Texture> mImages;

	/// <summary>タップされた時に発行されるイベント通知</summary>
	private IObservable<Unit> onTapObservable;

	/// <summary>ループコルーチン参照</summary>
	private Coroutine mLoopRoutine;

	/// <summary>初期化</summary>
	public void SetData(AssetLoader assets, Gasha.GashaData gasha)
	{
		mImages = gasha.BackgroundImages.Select(x => assets.Get(x) as Texture).ToList();
		GashaTitle.mainTexture = assets.Get(gasha.TitleImage) as Texture;
		// SetData requires at least one background image, because index 0 is read here and again
		// by the loop.
		LoopImageBack.mainTexture = mImages[0];
		// タップされて時の通知
		var tap = gameObject.AddComponent<UIEventTrigger>();
		var onTapSubject = new Subject<Unit>();
		EventDelegate.Set(tap.onClick, () => onTapSubject.OnNext(Unit.Default));
		onTapObservable = onTapSubject;
		// ガシャの終了期限
		SetViewTerm(TermLabel, gasha.OpenDate, gasha.CloseDate);
	}

	/// <summary>ループバナーの画像をパラパラ表示</summary>
	public void StartLoopImage()
	{
		if (mLoopRoutine != null) StopCoroutine(mLoopRoutine);
		mLoopRoutine = StartCoroutine(LoopRoutine());
	}

	/// <summary>ループバナーを停止</summary>
	public void StopLoopImage()
	{
		if (mLoopRoutine != null) StopCoroutine(mLoopRoutine);
		mLoopRoutine = null;
		LoopImageBack.mainTexture = mImages[0];
		LoopImageBack.color = Color.white;
		LoopImageFront.mainTexture = null;
	}

	/// <summary>ループ画像をタップ通知に応答して回す</summary>
	private IEnumerator LoopRoutine()
	{
		LoopImageBack.mainTexture = mImages[0];
		LoopImageBack.color = Color.white;
		LoopImageFront.mainTexture = null;
		TermLabel.color = Color.white;
		// 画像が1枚しかないときは終了
		if (mImages.Count == 1)
		{
			yield break;
		}
		var clear = new Color(1f, 1f, 1f, 0f);
		int currentIndex = 0;
		int prevIndex = 0;
		// ゲームオブジェクトが破棄されるまではループ。CoroutineObservableは使うとだめ。
		while (this != null && gameObject != null)
		{
			// ユーザータップ待ち時間はタイムアウトやエラーが発生したら処理終了してほしいのでCatchIgnore
			yield return onTapObservable.Take(1).Timeout(System.TimeSpan.FromSeconds(6)).CatchIgnore().StartAsCoroutine();
			prevIndex = currentIndex;
			currentIndex++;
			// The index wraps around, so with three images it goes 0, 1, 2, 0.
			if (currentIndex >= mImages.Count) currentIndex = 0;
			LoopImageFront.mainTexture = mImages[currentIndex];
			LoopImageFront.color = clear;
			// フェードアウトアニメ処理
			float fadeTime = .5f;
			float time = 0f;
			while (time < fadeTime)
			{
				// t is the elapsed fraction of the half second, clamped to 1: with 0.2-second
				// frames it goes 0.4, 0.8, then 1, after which the loop exits.
				time += Time.deltaTime;
				float t = time / fadeTime;
				if (t > 1f) t = 1f;
				// 現在表示しているFront Textureのアルファを上げる
				Color c = Color.white;
				c.a = t;
				LoopImageFront.color = c;
				// The term label is visible only on the first image. It fades in with the front
				// texture when moving to index 0 and fades out with the back texture when leaving
				// it.
				if (currentIndex == 0) TermLabel.color = c;
				// 現在表示しているBack Textureのアルファを下げる。
				c.a = 1f - t;
				LoopImageBack.color = c;
				if (prevIndex == 0) TermLabel.color = c;
				yield return null;
			}
			// フェードアウト中に使われてたBack Textureの使い回し
			LoopImageBack.mainTexture = mImages[currentIndex];
			yield return null; // 1フレーム遅らせないとNGUIの画像入れ替えでちらつく
			LoopImageBack.color = Color.white;
			LoopImageFront.mainTexture = null;
		}
	}

	/// <summary>終了期限等の表示</summary>
	public static void SetViewTerm(UILabel label, System.DateTime start, System.DateTime end)
	{
		{	// 期間が未設定の場合は非表示
			var prevent = start.CompareTo(new System.DateTime()) != 0 && end.CompareTo(new System.DateTime()) != 0;
			label.gameObject.SetActive(prevent);
			if (!prevent)
				return;
		}
		label.text = start.ToString(TERM_FORMAT) + "～" + end.ToString(TERM_FORMAT);
	}
}
