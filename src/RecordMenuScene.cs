/*
 * Record menu hub: each tap plays a sound and switches scenes. Ranking, collection and item scenes
 * each get a new context to preload, while the grade scene is opened without one. Back returns to
 * MypageScene.
 */
using UnityEngine;
using System.Collections;

public class RecordMenuScene : MonoBehaviour, IScene {
	public IEnumerator Init() {
		CommonUI.BackButton.AddCallback(OnTapBack, true);
		yield break;
	}

	public IEnumerator Unload() {
		yield break;
	}

	public IEnumerator Dispose() {
		yield break;
	}

	public void OnTapBack() {
		SoundManager.Play(SoundID.SE_0003, false, 2);
		// Also called when the common back button is used, because Init registers it there.
		SceneManager.ChangeScene<MypageSceneContext> ("MypageScene", new MypageSceneContext(), false);
	}

	public void OnTapRanking() {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		SceneManager.ChangeScene<RankingSelectSceneContext> ("RankingSelectScene", new RankingSelectSceneContext(), false);
	}

	public void OnTapGrade() {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		SceneManager.ChangeScene ("GradeScene");
	}

	public void OnTapCollection() {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		SceneManager.ChangeScene<CollectionSceneContext> ("CollectionScene", new CollectionSceneContext(), false);
	}

	public void OnTapItem() {
		SoundManager.Play(SoundID.SE_0002, false, 2);
		SceneManager.ChangeScene<ItemListSceneContext> ("ItemListScene", new ItemListSceneContext(), false);
	}

    GameObject IScene.gameObject { get { return this.gameObject; } }
}
