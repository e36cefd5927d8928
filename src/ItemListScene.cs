/*
 * Shows the player's items. The context's PreLoad refreshes the player's item info, selects master
 * items whose start and end dates enclose the current server time, and loads their icons. Init
 * then adds one row per selected item with its owned count. PreLoad must complete before Init,
 * which reads its list and loaded icons, and Dispose releases those icons.
 */
using Data.Gen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class ItemListSceneContext : ISceneContext
{
	/// <summary>アイテムリストのロードに使われたアセットのキャッシュ</summary>
	public AssetLoader assets { get; private set; }

	/// <summary>アイテムリスト</summary>
	public List<MstItem> itemList { get; private set; }

	public IEnumerator PreLoad()
	{
		var getItemTask = PlayerDataManager.GetInfo(PlayerDataManager.InfoKey.Item).ToLazyTask();
		yield return getItemTask.Start();
		if (getItemTask.Exception != null)
		{
			throw getItemTask.Exception;
		}

		// マスターデータ(MstItem)をIDの昇順で取得する。期間内のアイテムだけを対象にする。
		itemList =
			(from item in MasterData.All<MstItem>().OrderBy(x => x.mi_id)
			 where DateTime.Parse(item.mi_startdate) < WebAPI.Time.Now && WebAPI.Time.Now < DateTime.Parse(item.mi_enddate)
			 select item).ToList();
		// UIで使うデータを先読みする
		this.assets = new AssetLoader();
		this.assets.Add(itemList.Select(x => x.GetIconPath()).ToArray());
		this.assets.Load();
		while (!this.assets.isDone)
		{
			yield return null;
		}
		if (this.assets.error != null)
		{
			throw this.assets.error;
		}
	}
}

public class ItemListScene : MonoBehaviour, IScene<ItemListSceneContext>
{
	/// <summary>リストを含むスクロールビュー</summary>
	public UIScrollView ItemListView;

	/// <summary> リストの項目のプレハブ</summary>
	public ItemListNode ListNodePrefab;

	/// <summary>データ</summary>
	private ItemListSceneContext mContext;

	public void SetContext(ItemListSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		// プレハブのオブジェクト（変数名からListNodePrefabだけ紛らわしい）
		ListNodePrefab.gameObject.SetActive(false);

		// 事前に用意しておいたリストを取りだして表示させる
		foreach (var item in mContext.itemList)
		{
			// 所持数は未所持なら０にしておく
			var count = 0;
			// Item IDs are strings in master data but integers in the player's inventory, so the
			// ID is parsed before the lookup.
			var itemID = int.Parse(item.Id);
			if (PlayerData.Item.ContainsKey(itemID))
			{
				count = PlayerData.Item[itemID].Count;
			}

			//リスト項目を生成し、各要素に渡す
			var node = NGUITools.AddChild(ItemListView.gameObject, ListNodePrefab.gameObject).GetComponent<ItemListNode>();
			node.name = string.Format("Item_{0}", itemID); // 便利なので書いておくだけ
			node.Texture.mainTexture = mContext.assets.Get(item.GetIconPath()) as Texture;
			node.Name.text = item.mi_name;
			// Rows show the count as ×N, for example ×12.
			node.Count.text = string.Format("×{0}", count);
			node.Text.text = item.mi_text;
			// 作ったものを表示させる
			node.gameObject.SetActive(true);
		}

		// コンテナ(判定してくれる人)をアップデート
		ItemListView.GetComponent<UIGrid>().Reposition();
		CommonUI.BackButton.AddCallback(OnTapBack, true);
		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		// Releases the loader created in the context's PreLoad, which Init used for the row
		// textures.
		mContext.assets.Dispose();
		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		SceneManager.ChangeScene("RecordMenuScene");
	}
}
