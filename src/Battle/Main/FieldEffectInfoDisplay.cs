/*
 * Shows the stage's field effects in two labels. With no effects the display is hidden, and a
 * single effect is shown once. Several effects are cycled by a four-state timer on unscaled time
 * that fades the labels out, swaps in the next effect and fades them back in. SetDisplay writes
 * the text and picks the outline colour from the effect ID.
 */
using System;
using UnityEngine;
using UniRx;


namespace Battle.Main
{
	/// <summary>バトルメイン画面のバフ・デバフ一覧を更新するコンポーネントです。</summary>
	public class FieldEffectInfoDisplay : BattleMainListener
	{
		/// <summary>
		/// The states run in order Viewing, Fadeout, FlipDisplay, Fadein, then back to Viewing.
		/// </summary>
		private enum DisplayState
		{
			Viewing,
			Fadeout,
			FlipDisplay,
			Fadein
		}

		public Transform DisplayRoot;
		public UILabel InfoLabel;
		public UILabel TextLabel;

		/// <summary>
		/// Durations are in seconds of unscaled time, so time scale changes do not affect the
		/// cycle.
		/// </summary>
		private readonly float ViewingTime = 3f;
		private readonly float FadeinTime  = 0.5f;
		private readonly float FadeoutTime = 0.5f;

		CompositeDisposable mEventResources = new CompositeDisposable();


		public IDisposable StartListening()
		{
			FieldEffect[] effects = BattleMainScene.Instance.Context.StageInfo.FieldEffects;

			// With zero or one effect nothing changes over time, so no callback is registered and
			// an empty disposable is returned.
			if (effects.Length == 0)
			{
				DisplayRoot.gameObject.SetActive(false);
				return Disposable.Empty;
			}
			else if(effects.Length == 1)
			{
				SetDisplay(effects[0]);
				return Disposable.Empty;
			}

			DisplayState state = DisplayState.Viewing;
			// triggerTime is the absolute unscaled time at which the current state ends.
			float triggerTime = Time.unscaledTime + ViewingTime;	
			int currentIndex = 0;
			SetDisplay(effects[currentIndex]);
			return StartListening(
				(BattleMainScene main) => {
					
					if ( triggerTime <= Time.unscaledTime)
					{
						switch(state)
						{
						case DisplayState.Viewing:
						{
							// 表示完了。次の効果に切り替え開始
							state = DisplayState.Fadeout;
							triggerTime = Time.unscaledTime + FadeoutTime;
						}
							break;
						case DisplayState.Fadeout:
						{
							// No new trigger time is set here, so FlipDisplay lasts a single run.
							// That run swaps the text, and the next run, still past the trigger,
							// moves to Fadein.
							state = DisplayState.FlipDisplay;
						}
							break;
						case DisplayState.FlipDisplay:
						{
							state = DisplayState.Fadein;
							triggerTime = Time.unscaledTime + FadeinTime;
						}
							break;
						case DisplayState.Fadein:
						{
							// 切り替え完了。通常状態に戻る
							state = DisplayState.Viewing;
							triggerTime = Time.unscaledTime + ViewingTime;
						}
							break;
						}
					}
					
					if (state == DisplayState.Viewing)
					{
						InfoLabel.alpha = 1;
						TextLabel.alpha = 1;
					}
					else if (state == DisplayState.Fadeout)
					{
						// The switch above has already moved on once the trigger passes, so the
						// remaining time here is positive and the ratio falls from 1 toward 0;
						// 0.25 s left gives alpha 0.5.
						var ratio = (triggerTime - Time.unscaledTime) / FadeoutTime; 
						InfoLabel.alpha = ratio;
						TextLabel.alpha = ratio;
					}
					else if (state == DisplayState.FlipDisplay)
					{
						InfoLabel.alpha = 0;
						TextLabel.alpha = 0;
						// The index wraps: with three effects it goes 0, 1, 2, 0.
						currentIndex = (currentIndex + 1) % effects.Length;
						SetDisplay(effects[currentIndex]);
					}
					else if (state == DisplayState.Fadein)
					{
						var ratio = 1.0f - ((triggerTime - Time.unscaledTime) / FadeinTime);
						InfoLabel.alpha = ratio;
						TextLabel.alpha = ratio;
					}
				}
			).AddTo(mEventResources);
		}


		private void SetDisplay(FieldEffect effect)
		{
			InfoLabel.text = effect.Text;
			TextLabel.text = effect.Description;


			// IDs outside the listed groups keep the previous outline colour.
			switch (effect.EffectID)
			{
				// --------------------------------------------------
				// 赤系
				// --------------------------------------------------
				case 1:   // 自分の赤属性攻撃力up
				case 3:   // 自分の赤属性every_attackup
				case 5:   // 自陣にいる全ユニットの赤属性every_attackup
				case 7:   // 相手の赤属性フィールドは攻撃力down
				case 9:   // 相手の赤属性every_attackdown
				case 11:  // 相手陣にいる全ユニットの赤属性every_attackdown
					InfoLabel.effectColor = new Color32(188, 0x00, 0x02, 255);
					break;

				// --------------------------------------------------
				// 青系
				// --------------------------------------------------				
				case 2:   // 自分の青属性攻撃力up
				case 4:   // 自分の青属性every_attackup
				case 6:   // 自陣にいる全ユニットの青属性every_attackup
				case 8:   // 相手の青属性フィールドは攻撃力down
				case 10:  // 相手の青属性every_attackdown
				case 12:  // 相手陣にいる全ユニットの青属性every_attackdown
                    InfoLabel.effectColor = new Color32(0, 106, 226, 255);
					break;

				// --------------------------------------------------
				// 紫系
				// --------------------------------------------------	
				case 13:    // 時間が伸びる
				case 14:    // 時間が縮まる
					InfoLabel.effectColor = new Color32(153, 51, 255, 255);
					break;
			}
		}

		void OnDestroy()
		{
			mEventResources.Dispose();
			mEventResources.Clear();
		}
	}
}
