using UnityEngine;

namespace Battle.Pvp
{
	/// <summary>
	/// PVPヘッダー。
	/// </summary>
	public class PvpHeader : MonoBehaviour
	{
		/// <summary>
		/// プレイヤーランクアイコン。
		/// </summary>
		[SerializeField] protected UISprite PlayerGradeIcon;
		
		/// <summary>
		/// 対戦相手ランクアイコン。
		/// </summary>
		[SerializeField] protected UISprite OpponentGradeIcon;

		/// <summary>
		/// プレイヤー1名前ラベル。
		/// </summary>
		[SerializeField] protected UILabel PlayerUserName;
		
		/// <summary>
		/// プレイヤー2名前ラベル。
		/// </summary>
		[SerializeField] protected UILabel OpponentUserName;

		/// <summary>
		/// パーティー1名前ラベル。
		/// </summary>
		[SerializeField] protected UILabel PlayerPartyName;
		
		/// <summary>
		/// パーティー2名前ラベル。
		/// </summary>
		[SerializeField] protected UILabel OpponentPartyName;
		
		/// <summary>
		/// プレイヤーキル数。
		/// </summary>
		[SerializeField] protected UISprite[] PlayerKillsCount;
		
		/// <summary>
		/// 対戦相手キル数。
		/// </summary>
		[SerializeField] protected UISprite[] OpponentKillsCount;

		/// <summary>
		/// プレイヤースターエフェクトオブジェクト。
		/// </summary>
		[SerializeField] protected GameObject[] PlayerStarEffectObject;
		
		/// <summary>
		/// オポースターエフェクトオブジェクト。
		/// </summary>
		[SerializeField] protected GameObject[] OpponentStarEffectObject;

		/// <summary>
		/// 残り時間。
		/// </summary>
		[SerializeField] protected Numerics TimeLeft;

		/// <summary>
		/// 必殺技ゲージ。
		/// </summary>
		[SerializeField] protected Gauge UnisonAttackGauge;

		/// <summary>
		/// インスタンス。
		/// </summary>
		protected static PvpHeader mInstance;

		/// <summary>
		/// 残り時間警告フラグ(すでに警告が始まってるか)。
		/// </summary>
		protected bool mIsAlert;

		/// <summary>
		/// インスタンス。
		/// </summary>
		public static PvpHeader Instance { get { return mInstance; } }
	

		/// <summary>
		/// 起動処理。
		/// </summary>
		protected void Awake()
		{
			mInstance = this;
		}

		/// <summary>
		/// 開放処理。
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// 初期化処理。
		/// </summary>
		public void Initialize(PvpController controller)
		{
			BattlePvpSceneContext context = controller.Main.Context;

			// Grade ids are offset by 401000 and shown as two digits, e.g. 401003 gives
			// "rank_icon_03".
			OpponentGradeIcon.spriteName = string.Format("rank_icon_{0:00}",context.OpponentStatus.Grade - 401000);
			OpponentUserName.text = context.OpponentStatus.Name;								// 対戦相手名前　
			OpponentPartyName.text = context.OpponentStatus.ForceName;						// 対戦相手パーティー名　
			SetOpponentStarCount(0);


			PlayerGradeIcon.spriteName = string.Format("rank_icon_{0:00}",  context.PlayerStatus.Grade - 401000);
			PlayerUserName.text = context.PlayerStatus.Name;									// プレイヤー名前　
			PlayerPartyName.text = context.PlayerStatus.ForceName;								// プレイヤーパーティー名　
			SetPlayerStarCount(0);

			TimeLeft.IsZeroFix = true;
		}

		/// <summary>
		/// プレイヤーのスター数設定
		/// </summary>
		/// <param name="num">スター表示数</param>
		public void SetPlayerStarCount(int num)
		{
			SetStarCount(PlayerKillsCount,PlayerStarEffectObject,num);
		}

		/// <summary>
		/// 対戦相手のスター数セット
		/// </summary>
		/// <param name="num">スター表示数</param>		
		public void SetOpponentStarCount(int num)
		{
			SetStarCount(OpponentKillsCount,OpponentStarEffectObject,num);
		}

		/// <summary>
		/// 必殺技ポイント設定
		/// </summary>
		/// <param name="value">必殺技ポイント</param>		
		public void UnisonAttackValue(int value)
		{
			UnisonAttackGauge.Current = value;
		}

		/// <summary>
		/// 残り時間を設定
		/// </summary>
		/// <param name="time">残り時間</param>
		public void SetTimeLeft(int time)
		{
			// 警告が始まってない && 現在の残り時間が警告始める時刻付近
			if(time <= Const.PVP_BATTLE_ALERT_TIME && false == mIsAlert){
				BattlePvpScene scene = BattlePvpScene.Instance;
				
				TimeLeft.SetColor(new Color(1.0f, 0.0f, 0.0f));

				mIsAlert = true;
				
				scene.TimeWarningAnimator.SetTrigger("PvpTimeWarning");

				SoundManager.Play(SoundID.SE_0023, false, 2);
			}
			// Negative times show as 0, but still count toward the alert check above.
			if( time < 0 ){
				time = 0;
			}
			TimeLeft.Text = time.ToString();
		}

		/// <summary>
		/// エフェクトのオンオフ
		/// </summary>
		protected void SetStarCount(UISprite[] stars,GameObject[] effectObjects ,int num)
		{
			int looping = 10;

			// At most ten stars are handled; effectObjects must be at least as long as the stars
			// handled.
			if(stars.Length <= 10){ looping = stars.Length; }else{ looping = 10; }
	
			for (int i = 0; i < looping; i++) {
				if (num > i) {
					//スター表示
					if(stars[i].enabled == false){
						effectObjects[i].SetActive(true);
					}
					stars [i].enabled = true;
				}else{
					stars [i].enabled = false;
				}
			}
		}
	}
}
