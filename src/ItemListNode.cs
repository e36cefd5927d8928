/*
 * References to one item row's icon, name, count and description widgets, which the item list
 * fills.
 */
using UnityEngine;

public class ItemListNode : MonoBehaviour
{
	/// <summary>アイテムの画像テクスチャ</summary>
	public UITexture Texture;

	/// <summary>アイテムのラベル</summary>
	public UILabel Name;

	/// <summary>アイテムの個数ラベル</summary>
	public UILabel Count;

	/// <summary>アイテムの説明</summary>
	public UILabel Text;
}
