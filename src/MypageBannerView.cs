/*
 * Builds a looping banner carousel. Init creates a texture on BannerStage, a scroll child on
 * ContentStage and a page dot for each banner key in order, then hands centring to
 * UICenterOnChild. OnCenter moves the highlighted dot and schedules an automatic advance after
 * five seconds. Each frame, BannerMoveRoutine maps every scroll child's position onto the five
 * anchor transforms to place and tilt its texture, hiding those that fall outside them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Data.Gen;
using Data;

public class MypageBannerView : MonoBehaviour {

	public UITexture BannerPrefab;
	public UIWidget ContentChildPrefab;
	public UISprite DotPrefab;

	public Transform BannerStage;
	public Transform ContentStage;
	public UIGrid PageStage;

	public UIWidget CenterTransform;
	public UIWidget LeftNearTranform;
	public UIWidget LeftFarTransform;
	public UIWidget RightNearTranform;
	public UIWidget RightFarTransform;

	List<Transform> bannerTransforms;
	List<BannerContent> banners;
	UICenterOnChild contentCenter;
	int itemWidth;

	int centeredIndex;
	bool cancelPlaySE = false;

	static readonly string DotNormalSprite = "banner_point";
	static readonly string DotActiveSprite = "banner_point_select";
	IDisposable delayMoveSubscription;

	public void Init(MypageSceneContext context)
	{
		// Keys are sorted by each banner's order value.
		var infos = context.mypageInfoResponse.mypage_info.banner_list.Keys.ToList().OrderBy(x => context.mypageInfoResponse.mypage_info.banner_list[x].order).ToList();

		// One or two banners are padded to three or four entries: key A becomes A,A,A and keys A,B
		// become A,B,A,B.
		if (infos.Count == 1) {
			infos = Enumerable.Repeat(infos[0], 3).ToList();
		} else if (infos.Count == 2) {
			infos.Add(infos[0]);
			infos.Add(infos[1]);
		}

		// Anchors run far-left, near-left, centre, near-right, far-right, indexed 0 to 4 by
		// BannerMoveRoutine.
		bannerTransforms = new List<Transform>(new Transform[]{LeftFarTransform.transform, LeftNearTranform.transform, CenterTransform.transform, RightNearTranform.transform, RightFarTransform.transform});

		BannerPrefab.gameObject.SetActive(false);
		ContentChildPrefab.gameObject.SetActive(false);
		DotPrefab.gameObject.SetActive(false);

		banners = new List<BannerContent>();
		foreach(var i in Enumerable.Range(0, infos.Count))
		{
			var bannerKey = infos[i];
			var data = context.mypageInfoResponse.mypage_info.banner_list[bannerKey];

			var texture = NGUITools.AddChild(BannerStage.gameObject, BannerPrefab.gameObject).GetComponent<UITexture>();
			texture.name = string.Format("Banner_{0}", bannerKey);
			texture.gameObject.SetActive(true);

			var tex = context.assets.Get(string.Format("{0}{1}", WebAPI.WebAPIConf.StorageServerPath, data.banner_img)) as Texture;
			if (tex != null) {
				tex.filterMode = FilterMode.Bilinear;
				tex.wrapMode = TextureWrapMode.Clamp;
			}
			texture.mainTexture = tex;

			var content = NGUITools.AddChild(ContentStage.gameObject, ContentChildPrefab.gameObject).GetComponent<UIWidget>();
			// Content children are named by two-digit position, so SortAlphabetically below keeps
			// them in list order even when keys repeat.
			content.name = string.Format("Banner_{0:00}", i);
			content.gameObject.SetActive(true);

			// A repeated key reuses the first entry's dot, so there is one dot per distinct
			// banner.
			var haveBanner = banners.Find(x => x.key == bannerKey);
			UISprite dot;
			if (haveBanner != null)
			{
				dot = haveBanner.Dot;
			}
			else
			{
				dot = NGUITools.AddChild(PageStage.gameObject, DotPrefab.gameObject).GetComponent<UISprite>();
				dot.name = string.Format("Dot_{0:00}", i);
				dot.spriteName = DotNormalSprite;
				dot.gameObject.SetActive(true);
			}


			var banner = new BannerContent { key = bannerKey, data = data, Texture = texture, Content = content.gameObject, Dot = dot };
			banners.Add(banner);

			SetEvents(banner);
		}

		PageStage.Reposition();

		var wrapContent = ContentStage.GetComponent<UIWrapContent>();
		wrapContent.SortAlphabetically();
		// itemWidth is the spacing of scroll children and turns positions into slot units in
		// BannerMoveRoutine.
		itemWidth = wrapContent.itemSize;
		contentCenter = ContentStage.GetComponent<UICenterOnChild>();

		contentCenter.onCenter = OnCenter;
		// This first call marks the first dot and starts the auto-advance timer.
		OnCenter(banners[0].Content);
		StartCoroutine(this.BannerMoveRoutine());
	}

	void SetEvents(BannerContent banner)
	{
		var trigger = banner.Texture.gameObject.AddMissingComponent<UIEventTrigger>();
		EventDelegate.Set(trigger.onClick, () => this.OnTapBanner(banner));
	}

	void OnTapBanner(BannerContent banner)
	{
		SoundManager.Play (SoundID.SE_0006,false, 2);

		// A non-empty link_url opens externally. Otherwise link_id goes to WebViewScene, with
		// link_param as a string, or null when link_param is 0.
		if(!String.IsNullOrEmpty(banner.data.link_url))
		{
			Application.OpenURL(banner.data.link_url);
		}
		else
		{
			string param = null;
			if(banner.data.link_param != 0)
			{
				param = banner.data.link_param.ToString();
			}

			WebViewScene.ChangeScene(banner.data.link_id, param);
		}
	}

	void OnCenter(GameObject centered)
	{
		var dotSprite = banners.ElementAtOrDefault(centeredIndex).Dot;
		if (dotSprite != null) dotSprite.spriteName = DotNormalSprite;

		var prevIndex = centeredIndex;
		centeredIndex = banners.FindIndex(x => x.Content == centered);

		// cancelPlaySE is set by the auto-advance so that a centring it triggers plays no sound.
		// It is cleared on every call.
		if (prevIndex != centeredIndex && !cancelPlaySE) {
			SoundManager.Play (SoundID.SE_0005,false, 2);
		}
		cancelPlaySE = false;

		dotSprite = banners.ElementAtOrDefault(centeredIndex).Dot;
		if (dotSprite != null) dotSprite.spriteName = DotActiveSprite;

		// Each centring replaces the pending timer, so the carousel advances only after five quiet
		// seconds. The index wraps, so the last banner advances to the first.
		if (this.delayMoveSubscription != null) this.delayMoveSubscription.Dispose();
		this.delayMoveSubscription = Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(5)).Subscribe(_ => {
			if (this == null || this.gameObject == null) return;
			var nextCenter = banners[(centeredIndex + 1) % banners.Count].Content;

			cancelPlaySE = true;
			contentCenter.CenterOn(nextCenter.transform);
		});
	}

	IEnumerator BannerMoveRoutine()
	{
		while (gameObject != null) {
			foreach (var index in Enumerable.Range(0, banners.Count)) {
				var banner = banners[index];

				// p is the child's x offset in item widths. n becomes its whole slot modulo the
				// banner count, and p the fraction within it. For example, -1.25 gives n = -2 and
				// p = 0.75, and with four banners n becomes 2.
				float p = transform.InverseTransformPoint(banner.Content.transform.position).x / (float)this.itemWidth;
				int n = Mathf.FloorToInt(p);
				p -= n;
				if (p < 0) p++;

				n %= banners.Count;
				if (n < 0) n += banners.Count;

				// near is anchor (n + 1) mod count + 1, and next is the anchor after it. With four
				// banners, n = 2 gives near 4 and next 5, which is past the last anchor, so the
				// texture is hidden.
				var near = (n + 1) % banners.Count + 1;
				var next = near + 1;

				// Past the midpoint of that last slot, the texture instead blends far-left to
				// near-left, entering from the other side.
				if (near == banners.Count && p > 0.5f) {
					near = 0;
					next = 1;
				}

				if (next >= bannerTransforms.Count) {
					banner.Texture.gameObject.SetActive(false);
				} else {
					banner.Texture.gameObject.SetActive(true);
					banner.Texture.gameObject.SetActive(true);
					banner.Texture.transform.position = Vector3.Lerp(bannerTransforms[near].position, bannerTransforms[next].position, p);
					banner.Texture.transform.rotation = Quaternion.Lerp(bannerTransforms[near].rotation, bannerTransforms[next].rotation, p);
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// One carousel entry. Padded duplicates share key, data and Dot but have their own Texture and
	/// Content.
	/// </summary>
	class BannerContent
	{
		public string key;
		public WebAPI.Gen.GetMypageInfo.GetMypageInfoResponse.BannerList data;
		public UITexture Texture;
		public GameObject Content;
		public UISprite Dot;
	}
}
