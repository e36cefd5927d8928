using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UniRx;
using UniLinq;
using Battle;
using Battle.Pvp;
using WebAPI;
using BeginPvpBattleResponse = WebAPI.Gen.BeginPvpBattle.BeginPvpBattleResponse;
using EndPvpBattleResponse = WebAPI.Gen.EndPvpBattle.EndPvpBattleResponse;
using GetPvpTmpBattleResponse = WebAPI.Gen.GetPvpTmpBattle.GetPvpTmpBattleResponse;

//==============================================================================
/// バトルシーン
//==============================================================================
public partial class BattlePvpScene : MonoBehaviour, IScene, IScene<BattlePvpSceneContext>
{
  public const int SAVEDATA_CURRENT_VERSION = 1;
  const int CRYPT_BLOCK_SIZE = 256;
  const int CRYPT_KEY_SIZE = 256;
  protected const int DEFAULT_SPEED_INDEX = 0;  // 等速
  protected readonly float[] SPEED_TO_TIMESCALE_TABLE = new float[] {      // ※要素の制限はないが、可読性を考慮して要素数は３までを推奨
    1.0f,
  };

  // 大会開始時にダイアログを表示して処理を続行するエラーコード
  public static readonly int[] BEGIN_PVP_BATTLE_ALLOW_ERROR_CODES = new int[] {
    100027,
    100001,
    100002,
    100005,
    100016,
    100034,
  };

  public enum DialogType
  {
    Pause = 0,
    Result,
    Reward,
    Opponent,
  }

  [SerializeField] public Camera MainCamera = null;
  [SerializeField] public GameObject[] Dialogs = null;
  [SerializeField] protected GameObject FieldPanel = null;
  [SerializeField] public GameObject[] PlayerStandPositions = null;
  [SerializeField] public GameObject[] OpponentStandPositions = null;
  [SerializeField] protected Animator SpectatorsAnimator = null;
  [SerializeField] protected GameObject SkillCutinRoot = null;
  [SerializeField] protected Camera[] Cameras = null;
  [SerializeField] protected UITexture GroundTexture = null;
  [SerializeField] protected GameObject BodyObject = null;
  [SerializeField] protected GameObject DamageEffectPrefab = null;
  [SerializeField] protected GameObject DamagePopupPrefab = null;
  [SerializeField] protected GameObject CharacterHpPrefab = null;
  [SerializeField] public UnisonAttackButton PlayerUnisonButton = null;
  [SerializeField] public OpponentUnisonGauge OpponentUnisonGauge = null;
  [SerializeField] protected GameObject ParamFluctuateEffectPrefab = null;
  [SerializeField] public GameObject BadStatusPrefab = null;
  [SerializeField] public Animator CameraWiggleAnimator = null;
  [SerializeField] public Animator TimeWarningAnimator = null;
  [SerializeField] protected TweenAlpha[] AttributeLight = null;
  [SerializeField] protected GameObject SpeedChangeButton = null;

  // 静的データ
  protected static BattlePvpScene mInstance = null;
  public static BattlePvpScene Instance
  {
    get { return mInstance; }
  }

  protected BattlePvpSceneContext mContext = null;
  public BattlePvpSceneContext Context
  {
    get { return mContext; }
  }

  protected Battle.Pvp.PvpController mController = null;
  public Battle.Pvp.PvpController Controller 
  {
    get { return mController; }
  }

  protected IDisposable mUpdateStream = null;

  // イベント用リソース
  protected CompositeDisposable mEventResources = new CompositeDisposable();

  // コンテンツ共通ヘッダー、フッター
  protected GameObject mHeader = null;
  protected GameObject mFooter = null;

  // ゲーム終了後の遷移先を通知するためのデータ
  protected static int mLastErrorCode = 0; // 0 - 正常, -1 - 致命的なエラー, その他 - 正常に処理を完了しているが、エラー相当の処理を行った

  //--------------------------------------
  /// クライマックス度
  /// 1 - 通常時
  /// 2 - 撃破数が1以上
  /// 3 - 撃破数が4以上
  /// 4 - 撃破数が8以上
  //--------------------------------------
  protected int mClimaxLevel = 1;

  // シーン上で再生するエフェクト群
  protected Battle.DamagePopupManager mDamagePopupManager = null;
  protected Battle.DamageEffectManager mDamageEffectManager = null;
  protected Battle.ParamFluctuateEffectManager mParamFluctuateEffectManager = null;

  public Battle.DamageEffectManager DamageEffectManager
  {
    get { return mDamageEffectManager; }
  }

  public Battle.ParamFluctuateEffectManager ParamFluctuateEffectManager
  {
    get { return mParamFluctuateEffectManager; }
  }

  public Battle.DamagePopupManager DamagePopupManager
  {
    get { return mDamagePopupManager; }
  }

  // 速度変更
  protected int mSpeed = DEFAULT_SPEED_INDEX;

  // ポーズ中
  protected bool mIsPaused = false;
  public bool IsPaused { get {return mIsPaused; } }
  protected PauseDialog mPauseDialog = null;

  public void SetContext(BattlePvpSceneContext context)
  {
    mContext = context;
  }

  //----------------------------------------------------------------------------
  /// コントローラを初期化
  //----------------------------------------------------------------------------
  public IEnumerator Init()
  { 
    var context = mContext;
    mHeader = GameObjectEx.FindParentObject<Header>();
    mFooter = GameObjectEx.FindParentObject<Footer>();
    EnableCommonUI(false);
    EnableCameras(false);
    yield return null;

    // シーンコンテキスト内に例外が登録されていた場合は、大会の結果取得に失敗していた場合なので
    // シーン遷移せずエラーに応じたダイアログを表示し、マイページに戻る
    if (null != context.Exception)
    {
      if (IsFatalError(
        context.Exception, 
        BEGIN_PVP_BATTLE_ALLOW_ERROR_CODES, 
        (c) => SetLastErrorCode(c)))
      {
        SceneManager.ErrorHandler(context.Exception);
      }
      else // 致命的なエラーではない
      {
        LazyTask<Unit> dialog = Observable.FromCoroutine(ShowErrorMessage).ToLazyTask();
        yield return dialog.Start();
        ExitScene();
      }
      yield break;
    }  
    EnableCameras(true);

    // 速度変更ボタンを押せなく
    SpeedChangeButton.SetActive(false);

    // 観覧席の光のアニメーションを制御
    Battle.Productor.Instance.SetSpectatorsEffect(1);
    mClimaxLevel = 1;

    mSpeed = DEFAULT_SPEED_INDEX;
    RestoreTimeScale();
    Battle.Productor.Instance.UnisonCutin.SetAnimationEventCallback(
        (go , message)=> UnisonCutinAnimationEvent(go, message));

    // ポーズを解除しておく（タイムスケール設定後に行うこと）
    Unpause();

    // コントローラ作成
    var controller = mController = new PvpController(this, mContext);

    // プレイヤーと対戦相手のリストを取得
    var playerList = context.PlayerList.Where(c=>null != c).ToList();
    var opponentList = context.OpponentList.Where(c=>null != c).ToList(); 

    // コントローラがヘッダコントローラのアクションを登録できるようにコントローラを渡す
    controller.OnChangeHeader = OnChangeHeader;

    // アニメーションイベントのアクションを登録する
    CharacterAbstract.OnAttack = controller.NormalAttackAnimationEvent;
    CharacterAbstract.OnUnisonAttack = controller.UnisonAttackAnimationEvent;
    CharacterAbstract.OnSpecialAttack = controller.SpecialAttackAnimationEvent;
    CharacterInfoPanel.OnClickInfoPanel = OnClickInfoPanel;

    // 地面の画像を出す
    GroundTexture.mainTexture = context.BackGroundImage;

    // プレイヤーをバトルフィールドに配置する
    playerList.ForEach(c =>
      {
        c.SetParent(FieldPanel, null, "BattleMiddle");
        c.SetSkillCutinParent(SkillCutinRoot);
        c.AttachHpGauge(CharacterHpPrefab);
      });
    opponentList.ForEach(c =>
      {
        c.SetParent(FieldPanel, null, "BattleMiddle");
        c.SetSkillCutinParent(SkillCutinRoot);
        c.AttachHpGauge(CharacterHpPrefab);
      });
    
    // UI初期化
    PvpHeader.Instance.Initialize(controller);
    PvpFooter.Instance.Initialize(controller);
    CircleController.Instance.Initialize(controller);

    // ダメージポップアップ用インスタンスを生成
    var damagePopManager = mDamagePopupManager = new Battle.DamagePopupManager(DamagePopupPrefab, 30, BodyObject);
    for (var i = 0; i < 30; ++i)
    {
      damagePopManager.CreateObject(i);
      if (0 == i % 5)
      {
        yield return null;
      }
    }

    // ダメージエフェクト用インスタンスを生成
    var damageEffectManager = mDamageEffectManager = new Battle.DamageEffectManager(DamageEffectPrefab, 30, BodyObject);
    for (var i = 0; i < 30; ++i)
    {
      damageEffectManager.CreateObject(i);
      if (0 == i % 5)
      {
        yield return null;
      }
    }

    // パラメータ変動エフェクト用インスタンスを生成
    var paramFluctuateEffectManager = mParamFluctuateEffectManager = new Battle.ParamFluctuateEffectManager(ParamFluctuateEffectPrefab, 20, BodyObject);
    for (var i = 0; i < 20; ++i)
    {
      paramFluctuateEffectManager.CreateObject(i);
      yield return null;
    }
    
    // 敵の属性に対して光る背景を発行
    int attr = context.BeginBattleResponse.pvp_info.pvp_attribute_bonus.attribute_type - 1;
    // 属性チェック 範囲外なら none
    if(0 > attr || attr >= 5)
    {
      attr = 5;
    }
    // 一旦すべてのライトを消灯
    for (int i = 0; i < 5; i ++)
    {
      AttributeLight[i].from = 0f;
    }
    // 点灯
    if(5 != attr) //none 以外
    {
      AttributeLight[attr].from = 1.0f;
    }

    Debug.Log("[BattlePvpScene] BeginBattleResult AI Type = " + context.BeginBattleResponse.rival_action_id);
    
    // ゲーム開始
    mUpdateStream = Observable.FromCoroutine(controller.Process)
      .Subscribe(
        _ => { },
        ex => 
        {
          Debug.LogError(ex.StackTrace);
        },
        () => 
        {
          ExitScene();
        });      
  }

  //----------------------------------------------------------------------------
  ///コントローラをアンロード
  //----------------------------------------------------------------------------
  public IEnumerator Unload()
  {
    yield break;
  }

  //----------------------------------------------------------------------------
  ///コントローラを破棄
  //----------------------------------------------------------------------------
  public IEnumerator Dispose()
  {
    //最後が２倍速じゃちょっと気持ち悪いので忘れる前に解除しておく
    UnityEngine.Time.timeScale = 1.0f;

    // 地面の画像を消す
    GroundTexture.mainTexture = null;

    // event resource を破棄
    mEventResources.Dispose();
    mEventResources.Clear();
    
    // コントローラのストリーム破棄
    if (null != mUpdateStream)
    {
      mUpdateStream.Dispose();
      mUpdateStream = null;
    }
    yield return null;

    // コントローラ破棄
    if (null != mController)
    {
      mController.Dispose();
      mController = null;
    }

    if (null != mContext)
    {
      mContext.Dispose();
      mContext = null;
    }
    
    // UIを破棄
    PvpFooter.Instance.Dispose();
    PvpHeader.Instance.Dispose();
    
    // ダメージポップアップを破棄
    if (null != mDamagePopupManager)
    {
      mDamagePopupManager.Dispose();
      mDamagePopupManager = null;
    }

    // ダメージエフェクトを破棄
    if (null != mDamageEffectManager)
    {
      mDamageEffectManager.Dispose();
      mDamageEffectManager = null;
    }

    // パラメータ変動エフェクトを破棄
    if (null != mParamFluctuateEffectManager)
    {
      mParamFluctuateEffectManager.Dispose();
      mParamFluctuateEffectManager = null;
    }

    // コモンUIを有効化
    EnableCommonUI(true);

    // プロデューサーの破棄
    Battle.Productor.Instance.Dispose();
  }

  //----------------------------------------------------------------------------
  /// 初期化処理
  //----------------------------------------------------------------------------
  public void Awake()
  {
    mInstance = this;
    BattleContext.Contents = BattleContext.ContentType.PVP;
  }

  //----------------------------------------------------------------------------
  /// コンポーネントが有効になった時に呼ばれる処理
  //----------------------------------------------------------------------------
  public void Start()
  {
    // ダイアログ類を初期化
    Battle.GameObjectEx.SetActive(Dialogs, false);
    
    // 前回開いたままのダイアログがあれば位置を戻す
    Dialogs.Where(go => null != go).ToList().ForEach(go => go.transform.position = Vector3.zero);
  }

  //----------------------------------------------------------------------------
  /// コンポーネントが削除される時に呼ばれる処理
  //----------------------------------------------------------------------------
  public void OnDestroy()
  {
    mInstance = null;
  }

  //----------------------------------------------------------------------------
  /// アプリがポーズなどで隠れる時、もしくは解除されるときに呼ばれる処理
  //----------------------------------------------------------------------------
  public void OnApplicationPause(bool isPause)
  {
    if (isPause && null != mController)
    {
      Pause();
    }
  }

  //----------------------------------------------------------------------------
  /// ポーズ
  //----------------------------------------------------------------------------
  public void OnClickPauseButton()
  {
    if (mIsPaused)
    {
      mPauseDialog.Close();
      mPauseDialog = null;
    }
    else
    {
      Pause();
    }
  }

  //--------------------------------------
  /// 情報パネルがクリックされた時
  //--------------------------------------
  public void OnClickInfoPanel(CharacterAbstract character)
  {
    mController.SkillAttack(character);
  }

  //--------------------------------------
  /// ユニゾンボタンがクリックされた時
  //--------------------------------------
  public void OnClickUnisonButton()
  {    
    var controller = mController;
    var playerParty = controller.PlayerParty;
    var playerList = playerParty.CharacterList;

    // バトル中、スライドショー終了直後、ポーズ中ではないこと
    if (controller.IsAcceptUserInput &&
        controller.IsAcceptCharacterAction &&
        !playerParty.IsRotating &&
        !playerParty.IsShuffling &&
        // ユニゾンポイントが満たされていること
        Const.MAX_UNISON_POINT <= controller.PlayerParty.UnisonPoint &&
        // ユニゾン可能なキャラクターが存在すること
        playerList.Any(c => c.IsAlive && !c.IsLockAttack))
    {
      controller.UnisonAttack(true);
    }
    else
    {
      SoundManager.Play(SoundID.SE_0007, false, 2);
    }
  }

  public void OnClickChangeSpeedButton()
  {
    SetNextSpeed();
  }

  //----------------------------------------------------------------------------
  /// キャラクターの回転
  /// dir : -1=左, 1=右
  //----------------------------------------------------------------------------
  public void OnRotatePlayers(int dir)
  {
    var controller = mController;
    var playerParty = controller.PlayerParty;

    // バトル中、スライドショー終了直後、ポーズ中ではないこと
    if (controller.IsAcceptUserInput &&
        controller.IsAcceptCharacterAction &&
        !playerParty.IsRotating &&
        !playerParty.IsShuffling &&
        // デッキ内が編成中以外のキャラクターで構成されていること
        !playerParty.IsSomeoneInSortieOrDead)
    {
      controller.RemoveSyncOpCommand();
      controller.PushOpCommand(OpCommand.Rotate(dir, true, null));
      controller.IsLockOpponentRotate = true;
    }
  }

  //----------------------------------------------------------------------------
  /// ヘッダーの変更
  //----------------------------------------------------------------------------
  protected void OnChangeHeader()
  {
    var header = PvpHeader.Instance;
    var controller = mController;

    var playerCount = controller.PlayerParty.DefeatingCount;
    header.SetPlayerStarCount(playerCount);
    header.SetOpponentStarCount(controller.OpponentParty.DefeatingCount);

    // 星の数に応じて観客が騒ぐ
    if (8 <= playerCount && 4> mClimaxLevel)
    {
      Battle.Productor.Instance.SetSpectatorsEffect(4);
      mClimaxLevel = 4;
    }
    else if (4 <= playerCount && 3 > mClimaxLevel)
    {
      Battle.Productor.Instance.SetSpectatorsEffect(3);
      mClimaxLevel = 3;
    }
    else if (1 <= playerCount && 2 > mClimaxLevel)
    {
      Battle.Productor.Instance.SetSpectatorsEffect(2);
      mClimaxLevel = 2;
    }
  }

  //----------------------------------------------------------------------------
  /// ポーズ
  //----------------------------------------------------------------------------
  public void Pause()
  {
    if ((mController.Status == PvpController.GameStatus.ON_GAME) && !mIsPaused)
    {
      SoundManager.Play(SoundID.SE_0015, false, 2);
      mIsPaused = true;

      // 時間を止める
      UnityEngine.Time.timeScale = 0.0f;

      PauseDialog dialog = mPauseDialog = DialogUtil.OpenModalDialogFromInstance<PauseDialog>(Dialogs[0]);
      dialog.Setup(
        null,
        () => 
        {
          Unpause();
        });
    }
    else
    {
      SoundManager.Play(SoundID.SE_0007, false, 2);
    }
  }

  //----------------------------------------------------------------------------
  /// ポーズの解除
  //----------------------------------------------------------------------------
  public void Unpause()
  {
    if (true == mIsPaused)
    {
      SoundManager.Play(SoundID.SE_0015, false, 2);
      RestoreTimeScale();
      mIsPaused = false;
    }
  }

  //----------------------------------------------------------------------------
  /// 速度変更
  //----------------------------------------------------------------------------
  protected void SetNextSpeed()
  {
    if (mController.Status == PvpController.GameStatus.ON_GAME)
    {
      mSpeed = (mSpeed + 1) % SPEED_TO_TIMESCALE_TABLE.Length;
      RestoreTimeScale();
    }
  }

  //----------------------------------------------------------------------------
  /// 速度を速度レベルに合わせてバトルの速さを元に戻す
  //----------------------------------------------------------------------------
  protected void RestoreTimeScale()
  {
    UnityEngine.Time.timeScale = SPEED_TO_TIMESCALE_TABLE[mSpeed];
  }

  //----------------------------------------------------------------------------
  /// バトルシーン終了
  //----------------------------------------------------------------------------
  protected void ExitScene()
  {
    if (0 == mLastErrorCode)
    {
      SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), false);
    }
    else if (-1 != mLastErrorCode)
    {
      SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
    }
  }

  //------------------------------------------------------------
  /// カメラの有効化と無効化
  //------------------------------------------------------------
  protected void EnableCameras(bool state)
  {
    var cameras = Cameras;
    for(int i = 0, n = cameras.Length; i < n; ++i)
    {
      cameras[i].enabled = state;
    }
  }

  //----------------------------------------------------------------------------
  /// コモンUIの表示と非表示
  //----------------------------------------------------------------------------
  protected void EnableCommonUI(bool state)
  {
    var commonUi = CommonUI.Instance;
    if (null != commonUi)
    {
      GameObjectEx.SetActive(new GameObject[] { mHeader, mFooter }, state);
    }
  }

  //----------------------------------------------------------------------------
  /// バトル情報を保存する
  //----------------------------------------------------------------------------
  public static bool SaveData<T>(T savedata, string aesKey, string aesInitVector)
  {
    bool isSuccess = false;

    using (RijndaelManaged aesService = new RijndaelManaged())
    {
      aesService.Padding = PaddingMode.PKCS7;
      aesService.Mode = CipherMode.CBC;
      aesService.KeySize = CRYPT_KEY_SIZE; // 鍵長
      aesService.BlockSize = CRYPT_BLOCK_SIZE; // block長.
      var key = new byte[16]; // 鍵バイト配列.
      Array.Copy(Encoding.UTF8.GetBytes(aesKey), key, 16); // 鍵をセット.
      var init = new byte[32]; // 初期化ベクトルバイト配列.
      Array.Copy(Encoding.UTF8.GetBytes(aesInitVector), init, 32); // 初期化ベクトルをセット.

      using (var encryptor = aesService.CreateEncryptor(key, init))
      using (var ms = new MemoryStream())
      using (var cryptStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
      {
        var packer = new MsgPack.ObjectPacker();
        var data = packer.Pack(savedata);            
        cryptStream.Write(data, 0, data.Length);
        cryptStream.FlushFinalBlock();

        DataStorage.Prefs.Write("battle_pvp_tmp_data", ms.ToArray());
        isSuccess = true;
      }
    }
    return isSuccess;    
  }

  //----------------------------------------------------------------------------
  /// バトル情報を取得する
  //----------------------------------------------------------------------------
  public static T LoadData<T>(string aesKey, string aesInitVector) where T : class
  {
    T dat = null as T;
    using (RijndaelManaged aesService = new RijndaelManaged())
    {
      aesService.Padding = PaddingMode.PKCS7;
      aesService.Mode = CipherMode.CBC;
      aesService.KeySize = CRYPT_KEY_SIZE; // 鍵長
      aesService.BlockSize = CRYPT_BLOCK_SIZE; // block長.
      var key = new byte[16]; // 鍵バイト配列.
      Array.Copy(Encoding.UTF8.GetBytes(aesKey), key, 16); // 鍵をセット.
      var init = new byte[32]; // 初期化ベクトルバイト配列.
      Array.Copy(Encoding.UTF8.GetBytes(aesInitVector), init, 32); // 初期化ベクトルをセット.

      var src = DataStorage.Prefs.Load("battle_pvp_tmp_data");
      if (null != src)
      {
        using (var decryptor = aesService.CreateDecryptor(key, init))
        using (var ms = new MemoryStream(src))
        using (var cryptStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
        {
          var data = new byte[src.Length];
          cryptStream.Read(data, 0, data.Length);

          try 
          {
            var packer = new MsgPack.ObjectPacker();
            dat = packer.Unpack<T>(data);
          }
          catch(Exception)
          {
#if UNITY_EDITOR || DEVELOPMENT_BUILD
            UnityEngine.Debug.LogError("Battle data can't load.");
#endif // UNITY_EDITOR || DEVELOPMENT_BUILD   
          }
        }
      }
    }
    return dat;
  }

  //----------------------------------------------------------------------------
  /// バトル情報を削除する
  //----------------------------------------------------------------------------
  public static void DeleteData()
  {
    DataStorage.Prefs.Delete("battle_pvp_tmp_data");
  }

  //--------------------------------------
  /// ダメージポップの表示
  //--------------------------------------
  public void ShowDamagePop(int damage, GameObject parent, bool isLarge = false)
  {
    var pop = mDamagePopupManager.GetNextInstance();
    if (null != pop)
    {
      pop.Show(damage, parent, isLarge);
    }
  }

  //--------------------------------------
  /// ミスポップの表示
  //--------------------------------------
  public void ShowMissPop(GameObject parent)
  {
    var pop = mDamagePopupManager.GetNextInstance();
    if (null != pop)
    {
      pop.ShowSprite(parent, "miss");
    }
  }

  //--------------------------------------
  /// ステータス変化の表示
  //--------------------------------------
  public void PlayParamFluctuateEffect(Battle.Pvp.CharacterAbstract character, string effectName)
  {
    var effect = mParamFluctuateEffectManager.GetNextInstance();
    effect.gameObject.SetActive(true);
    effect.Show(effectName, character.gameObject);
  }

  //--------------------------------------
  /// ユニゾンカットインのアニメーションイベント
  //--------------------------------------
  public void UnisonCutinAnimationEvent(GameObject go, string message)
  {
    var list = !Controller.IsPlayersUnisonCutin
      ? Controller.OpponentParty.CharacterList
      : Controller.PlayerParty.CharacterList;

    // スキルカットインのSE
    int id = -1;
    
    // IDが来た時は該当キャラクターが生存していればSEを再生する
    if (int.TryParse(message, out id))
    {
      var character = list.FirstOrDefault( c => c.LocalId == id && c.IsAlive );
      if (character != null)
      {
        SoundManager.Play(SoundID.SE_0041, false, 2);
      }
    }
    else if (message == "PlayVoice")
    {
      list.Where(c => c.IsAlive)
          .Select(p => p.VoiceUnisonAttack)
          .Where(clip => clip != null)
          .ToList()
          .ForEach(clip => SoundManager.Play(clip, false, 2));
    }
  }

  //--------------------------------------
  /// ボイスの再生
  //--------------------------------------
  public static void PlayVoice(AudioClip clip, bool withoutOverlap = false, int overlapCount = 2)
  {
    if (null != clip)
    {
      SoundManager.Play(clip, withoutOverlap, overlapCount);
    }
  }

  //--------------------------------------
  /// ボイスの再生
  //--------------------------------------
  public static void PlayVoice(string key)
  {
    SoundManager.Play(key, true, 1);
  }

  //--------------------------------------
  /// ランダムでボイスの再生
  //--------------------------------------
  public static void PlayVoiceRandom(params string[] key)
  {
    SoundManager.Play(key[UnityEngine.Random.Range(0, key.Length)], false, 2);
  }

  // ランダムでボイスの再生
  public static void PlayVoiceRandom(AudioClip[] clip)
  {
    if (0 < clip.Length)
    {
      int Temp = UnityEngine.Random.Range(0, clip.Length);
      SoundManager.Play(clip[Temp], false, 2);
    }
  }

  /// <summary>
  /// チュートリアル
  /// </summary>
  public static IEnumerator TutorialRoutine()
  {
    // TutorialFlag.SlideshowPvp1 を処理
    LazyTask<Unit> flagSender = TutorialController.SendFinishFlag(TutorialFlag.SlideshowPvp1).ToLazyTask();
    yield return flagSender.Start();
    if (null != flagSender.Exception) throw flagSender.Exception;
  }

  /// <summary>
  /// バトルを開始しサーバー側の情報をした結果を取得する
  /// </summary>
  /// <param name="playerPartyLv">プレイヤーのパーティのLV値</param>
  /// <param name="opponentId">対戦相手</param>
  /// <param name="opponentPartyLv">対戦相手のパーティのLV値</param>
  /// <param name="isUseSpItem">スぺアイテムを利用しているか</param>
  /// <returns>実行結果</returns>
  public static LazyTask<BeginPvpBattleResponse> CallBeginBattle(int playerPartyLv, int opponentId, int opponentPartyLv, 
                                                                 Dictionary<int, int> items, bool isUseSpItem = false)
  {
    var api = new WebAPI.Gen.BeginPvpBattle(playerPartyLv, 
                                            opponentId, 
                                            opponentPartyLv,
                                            items, 
                                            isUseSpItem == true ? 1 : 0);
    api.Call();
    return api.ToObservable().Select(r => r).ToLazyTask();
  }

  /// <summary>
  /// バトル開始レスポンスデータキャッシュからデータ取得
  /// </summary>
  /// <returns>実行結果</returns>
  public static LazyTask<BeginPvpBattleResponse> CallGetTmpBattle()
  {
    //--------------------------------------------------
    // プレイヤーVS相手の情報を取得しキャッシュする
    //--------------------------------------------------
    // バトル開始レスポンスと同等のものを一時保存バトルのレスポンスからコンストラクトしている
    var api = new WebAPI.Gen.GetPvpTmpBattle();
    api.Call();
    return api.ToObservable().Select(r =>
      {
        var packer = new MsgPack.ObjectPacker();
        var response = packer.Unpack<BeginPvpBattleResponse>(packer.Pack(r));

        var src = api.result.player_battle_info.pvp_party.party_info;
        var dst = response.player_battle_info.pvp_party.party_info;
        foreach (KeyValuePair<string, GetPvpTmpBattleResponse.PartyInfo> pair in src)
        {
          dst.Add(pair.Key, packer.Unpack<BeginPvpBattleResponse.PartyInfo>(packer.Pack((GetPvpTmpBattleResponse.PartyInfo)pair.Value)));
        }
        src = api.result.rival_battle_info.pvp_party.party_info;
        dst = response.rival_battle_info.pvp_party.party_info;
        foreach (KeyValuePair<string, GetPvpTmpBattleResponse.PartyInfo> pair in src)
        {
          dst.Add(pair.Key, packer.Unpack<BeginPvpBattleResponse.PartyInfo>(packer.Pack((GetPvpTmpBattleResponse.PartyInfo)pair.Value)));
        }
        var srcItem = api.result.use_item_info;
        if (null != srcItem)
        {
          var dstItem = response.use_item_info;
          foreach (KeyValuePair<string, GetPvpTmpBattleResponse.UseItemInfo> pair in srcItem)
          {
            var useItemInfo = pair.Value;
            dstItem.Add(pair.Key, packer.Unpack<BeginPvpBattleResponse.UseItemInfo>(packer.Pack((GetPvpTmpBattleResponse.UseItemInfo)useItemInfo)));
          }
        }
        return response;
      }).ToLazyTask();
  }

  /// <summary>
  /// バトルを終了しサーバー側の情報をした結果を取得する
  /// </summary>
  /// <param name="totalGiveDamage">与えたダメージ量</param>
  /// <param name="totalIncomingDamage">受けたダメージ量</param>
  /// <param name="comboCount">コンボ数</param>
  /// <param name="maxDamage">キャラクターが出した一撃で出した最大のダメージ</param>
  /// <returns>処理結果</returns>
  public static LazyTask<EndPvpBattleResponse> CallEndBattle(int opponentPlayerId, int pvpId, int leagueId, int timeLeft, 
                                                             int defeatCount, int downCount, int totalGiveDamage, 
                                                             int totalIncomingDamage, int comboCount, int maxDamage, 
                                                             int useBondsPoint)
  {
    var api = new WebAPI.Gen.EndPvpBattle(opponentPlayerId, 
                                          pvpId, 
                                          leagueId, 
                                          timeLeft, 
                                          defeatCount, 
                                          downCount, 
                                          totalGiveDamage,
                                          totalIncomingDamage, 
                                          comboCount, 
                                          maxDamage, 
                                          useBondsPoint);

    // 日付変更のチェックは行わない
    api.checkCrossDateLine = false;

    api.Call();
    return api.ToObservable().Select(r=> r).ToLazyTask();
  }

  /// <summary>
  /// 大会でのエラーチェック
  /// </summary>
  /// <param name="ex">エラー詳細情報</param>
  /// <param name="permittedCodes">ダイアログを表示せず処理を続行するエラーコードのリスト</param>
  /// <param name="callback">エラーコード不一致時に通知されるコールバック</param>
  /// <returns>致命的なエラーか否か</returns>
  public static bool IsFatalError(Exception ex, int[] permittedCodes, Action<int> callback = null)
  {
    bool isFatal = true;
    WebAPIException wex = ex as WebAPIException;
    if (null != wex && null != permittedCodes && permittedCodes.Length > 0)
    {
      if (-1 != Array.IndexOf(permittedCodes, wex.ErrorCode))
      {
        if (null != callback)
        {
          callback(wex.ErrorCode);
        }
        isFatal = false;
      }
    }
    else if (null != callback)
    {
      callback(-1);
    }

    return isFatal;
  }

  /// <summary>
  /// 終了後の画面遷移を通知するためのデータを設定する
  /// </summary>
  /// <param name="code">エラーコード</param>
  public static void SetLastErrorCode(int code)
  {
    mLastErrorCode = code;
  }

  /// <summary>
  /// エラーメッセージを表示
  /// </summary>
  /// <returns>コルーチン</returns>
  public static IEnumerator ShowErrorMessage()
  {
    DialogUtil dialogUtil = DialogUtil.Instance;
    switch (mLastErrorCode)
    {
      // メンテナンス中
      case 100027:
        var buttonAction = new DialogUtil.ButtonAction[] {
          new DialogUtil.ButtonAction("OK", () =>
          {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), true);
          })
        };
        yield return dialogUtil.OpenMessageDialog(
          "お知らせ",
	"現在、一時的にプレイできない状態となって\r\nおります。\r\n\r\n" +
	"大変申し訳ございませんが、再開までしばら\r\nくお待ちください。\r\n\r\nＯＫボタンをタップすると、マイページに戻\r\nります。",
          buttonAction,
          true).Start();
        break;
      // 開催終了後もしくは開催前
      case 100001:
      case 100002:
        var buttonAction1 = new DialogUtil.ButtonAction[] {
          new DialogUtil.ButtonAction("OK", () =>
          {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), true);
          })
        };
        yield return dialogUtil.OpenMessageDialog(
          "大会開催期間外",
          "大会開催期間外となりましたので、マイペー\r\nジに戻ります。",
          buttonAction1,
          true).Start();
        break;
      // パーティ不備
      case 100005:
        var buttonAction2 = new DialogUtil.ButtonAction[] {
          new DialogUtil.ButtonAction("キャンセル", () => 
          {
            SoundManager.Play(SoundID.SE_0003, false, 2);
            SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), true);
          }),
          new DialogUtil.ButtonAction("部隊編成へ", () => 
          {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), true);
          })
        };
        yield return dialogUtil.OpenMessageDialog(
          "部隊編成エラー",
	"「日本帝鬼軍・特務演習」で対戦可能な部隊\r\nが準備されていません。\r\n" +
	"「特務部隊編成」にて、５人編成の特務部隊\r\nを作成してください。",
          buttonAction2,
          true).Start();
        break;
      // 相手が無効
      case 100016:
      case 100034:
        var buttonAction3 = new DialogUtil.ButtonAction[] {
          new DialogUtil.ButtonAction("OK", () => 
          {
            SoundManager.Play(SoundID.SE_0002, false, 2);
            SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), true);
          })
        };
        yield return dialogUtil.OpenMessageDialog(
          "対戦相手情報更新",
          "時間経過により対戦相手の情報が更新されま\r\nしたので、マイページに戻ります。",
          buttonAction3,
          true).Start();
        break;
    }
    yield break;
  }

  /// <summary>
  /// 特定の WebAPIException と全く同じての生成方法がわからないので、
  /// 独自に定義したエラーコードを使うように１つのメソッドに纏めた
  /// </summary>
  /// <param name="errorCode">エラーコード</param>
  /// <param name="message">メッセージ(現状は使用していない。)</param>
  /// <returns></returns>
  public static WebAPIException CreatePseudoWebAPIException(int errorCode, string message = null)
  {
      var response = new WebAPI.CommonResponse();
      response.error_code = errorCode;
      return new WebAPIException(message, response);
  }
}
