/*
 * On click, plays a sound and switches to the ranking select scene.
 */
using UnityEngine;

public class QuestRankingButton : MonoBehaviour {
    void OnClick()
    { 
        SoundManager.Play(SoundID.SE_0002, false, 2);
        SceneManager.ChangeScene("RankingSelectScene", new RankingSelectSceneContext(), false);
    }
}
