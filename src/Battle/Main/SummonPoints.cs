/*
 * Shows the scene's current and maximum summon points in two numeric labels. Awake blanks both
 * labels, and they are rewritten on every call of the callback given to BattleMainListener.
 */
using System;
using UniRx;
using UnityEngine;
using Battle;

using Debug = UnityEngine.Debug;

namespace Battle.Main {
    public class SummonPoints :  BattleMainListener {
        // ~ Member's ~  ~  ~  ~  ~  ~
        #region Member's

        [SerializeField]
            public Numerics CurrentLabel;           // 現在召喚ポイント
        [SerializeField]
            public Numerics MaxLabel;           // 最大召喚ポイント
        #endregion

        #region Disposable

        protected CompositeDisposable mEventResources = new CompositeDisposable();

        #endregion

        public void Awake() {
            CurrentLabel.Text = string.Empty;
            MaxLabel.Text = string.Empty;
        }

        // ~ Unit's listener ~
        public IDisposable StartListening() {
            return StartListening((main) => {

                CurrentLabel.Text = main.SummonPoints.ToString();
                MaxLabel.Text = main.MaxSummonPoints.ToString();
            }).AddTo(mEventResources);
        }
        public void OnDestroy() {
            // Disposing the group ends the subscription that StartListening added to it.
            mEventResources.Dispose();
            mEventResources.Clear();
        }
    }
};
