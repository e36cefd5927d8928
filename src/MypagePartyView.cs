/*
 * Shows the party as a five-slot rotating carousel driven by a wrapped scroll. Init puts member
 * images on MemberTextures in MemberIndexes order, records each texture's start position, size and
 * depth as slot templates, and starts MemberMoveRoutine. Each frame the routine turns every scroll
 * object's x into a slot and fraction, and blends position, size, depth and tint between
 * templates. It also tells the status view when a new member reaches the centre. Tap or long press
 * opens the centred member's details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Data;
using Player = Data.Player;

public class MypagePartyView : MonoBehaviour {

	public List<UITexture> MemberTextures;
	public UICenterOnChild ScrollContent;
	public List<GameObject> ScrollObjects;
	List<Player.Card> members = null;
	MypageStatusView statusView = null;

	int centeredIndex = -1;
	Color backColor = new Color(0.3f, 0.3f, 0.3f);
	int itemWidth;

	List<Vector3> texturePositions;
	List<Vector2> textureSizes;
	List<int> depthArray;

	/// <summary>
	/// Display position i shows members[MemberIndexes[i]].
	/// </summary>
	static readonly List<int> MemberIndexes = new List<int>(new int[]{ 0, 1, 3, 4, 2 });

	public void Init(AssetLoader assets, List<Player.Card> members, MypageStatusView statusView)
	{
		this.members = members;
		this.statusView = statusView;

		// Expects five textures and at least five members. A null member gets an empty texture.
		foreach (var i in Enumerable.Range(0, 5))
		{
			var index = MemberIndexes[i];
			var member = members[index];
			var texture = MemberTextures[i];

			if(member == null)
			{
				texture.mainTexture = null;
			}
			else
			{
				texture.mainTexture = assets.Get(member.GetInfo().GetMypageImagePath()) as Texture;
			}

			var eventTrigger = texture.gameObject.AddMissingComponent<UIEventTrigger>();
			var longPress = texture.gameObject.AddMissingComponent<UILongPress>();

			EventDelegate.Set(eventTrigger.onClick, this.OpenDetailCentered);
			EventDelegate.Set(longPress.onLongPress, this.OpenDetailCentered);
		}

		var prevCentered = ScrollContent.centeredObject;
		ScrollContent.onCenter += (centered) => {
			if (prevCentered != centered) {
				SoundManager.Play (SoundID.SE_0005,false, 2);
				prevCentered = centered;
			}
		};

		itemWidth = ScrollContent.GetComponent<UIWrapContent>().itemSize;

		// These start values become per-slot templates indexed by slot number, with slot 0 as the
		// centre.
		texturePositions = MemberTextures.Select(x => x.transform.localPosition).ToList();
		textureSizes = MemberTextures.Select(x => (x as UIWidget).localSize).ToList();
		depthArray = MemberTextures.Select(x => x.depth).ToList();

		StartCoroutine(this.MemberMoveRoutine());
	}

	void OpenDetailCentered()
	{
		var card = this.members[MemberIndexes[this.centeredIndex]];
		if(card != null)
		{
			SoundManager.Play (SoundID.SE_0006,false, 2);
			CharacterDetailScene.Open(card);
		}
	}

	IEnumerator MemberMoveRoutine()
	{
		var pxTable = new[]{
			0.5f,	// 中央
			2f,	// 左隣（近）
			1f,	// 左隣（遠）
			0.5f,	// 右隣（近）
			2f,	// 右隣（遠）
		};
		while (this != null) {

			foreach (var index in Enumerable.Range(0, ScrollObjects.Count)) {
				// 中央が0、左が正

				// 現在位置を画面端を0、中央を1とした値に変換
				float p = (this.transform.worldToLocalMatrix * ScrollObjects[index].transform.position).x / -itemWidth;

				// 現在位置を上下から挟んだ画像セット番号
				int n = Mathf.FloorToInt(p);
				p -= n;
				if (p < 0) p += 1;

				n %= 5;
				if (n < 0) n += 5;

				int next = (n + 1) % 5;	// 現在位置からひとつ中央寄りが大きい
				// near is the closer of the two slots. For example, p = 2.3 gives n = 2, fraction
				// 0.3, next 3 and near 2.
				int near = p < 0.5f ? n : next;
				var target = MemberTextures[index];

				// 奥行きの順番も入れ換え
				target.depth = this.depthArray[near];
				// Only the centred texture receives taps.
				target.GetComponent<Collider>().enabled = (near == 0);

				// x eases with exponent pxTable[n] while y, z and size blend linearly. For slot 0,
				// p = 0.25 moves x halfway (0.5).
				var px = Mathf.Pow(p, pxTable[n]);

				target.transform.localPosition = new Vector3(
					texturePositions[n].x * (1 - px) + texturePositions[next].x * px,
					texturePositions[n].y * (1 - p) + texturePositions[next].y * p,
					texturePositions[n].z * (1 - p) + texturePositions[next].z * p
				);

				var size = Vector2.Lerp(textureSizes[n], textureSizes[next], p);

				// Tint fades between white and backColor only when moving into or out of the
				// centre slot; other slots stay dimmed.
				if (n == 0 || next == 0) {
					target.color = Color.Lerp(Color.white, backColor, (n == 0) ? p : (1 - p));
				} else {
					target.color = backColor;
				}

				target.SetDimensions(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));

				// メンバー変更通知
				if (near == 0 && centeredIndex != index) {
					centeredIndex = index;

					var member = members[MemberIndexes[index]];
					this.statusView.SetCard(member);
				}
			}
			yield return null;
		}
	}
}
