using UnityEngine;

/// <summary>
/// Shows tutorial slides one at a time; each tap goes to the next one, and after the last the
/// dialog deactivates itself, which is how the dialog that holds it sees it closed.
/// </summary>
public class TutorialSlideDialog : MonoBehaviour
{
	public UITexture Slide;

	Texture[] mSlides = new Texture[0];
	int mPage;

	public void StartSlideShow(Texture[] slides)
	{
		mSlides = slides ?? new Texture[0];
		mPage = 0;
		ShowPage();
	}

	public void OnTapSlide()
	{
		SoundManager.Play(SoundID.SE_0002);
		mPage++;
		ShowPage();
	}

	void ShowPage()
	{
		if (mPage >= mSlides.Length)
		{
			gameObject.SetActive(false);
			return;
		}
		Slide.mainTexture = mSlides[mPage];
	}
}
