/*
 * Shows load progress and a tip panel. Awake hides both and resets the gauge and label to zero.
 * SetTips fills the tip panel once. SetAssetLoader starts a coroutine that copies an AssetLoader's
 * progress into the gauge and a percentage label each frame until progress reaches 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UniRx;

using Data.Gen;

public class LoadingDisplay : MonoBehaviour
{
    public Transform ProgressBar;
    public UISprite ProgressGauge;
    public UILabel ProgressLabel;

    public Transform TipsPanel;
    public UISprite TipsChara;
    public UILabel TipsLabel;

    /// <summary>
    /// Maps a tip's image number to a navigator sprite name; only keys 1 to 4 exist.
    /// </summary>
    private static readonly Dictionary<int, string> NaviCharaTable = new Dictionary<int, string>
    {
        { 1, "tips_navichara_sinoa" },
        { 2, "tips_navichara_mituba" },
        { 3, "tips_navichara_guren" },
        { 4, "tips_navichara_sayuri" }
    };

    void Awake()
    {
        ProgressBar.gameObject.SetActive(false);
        ProgressGauge.fillAmount = 0.0f;
        ProgressLabel.text = "0.00%";

        TipsPanel.gameObject.SetActive(false);
        TipsLabel.text = string.Empty;
    }

    public void SetTips(MstTips tips)
    {
        // Once the panel is active, later tips are ignored, so only the first call after Awake has
        // any effect.
        if (TipsPanel.gameObject.activeSelf)
        {
            return;
        }

        TipsPanel.gameObject.SetActive(true);

        if (NaviCharaTable.ContainsKey((int)tips.mti_image))
        {
            TipsChara.spriteName = NaviCharaTable[(int)tips.mti_image];
        }
        else
        {
            // An unknown image number logs an error and keeps the current sprite, but the tip text
            // is still set below.
            Debug.LogError("tips.mt_image=" + tips.mti_image + " is invalid!");
        }
        
        TipsLabel.text = tips.mti_text;
    }

    public void SetAssetLoader(AssetLoader loader)
    {
        ProgressUpdate(loader)
            .ToObservable()
            .TakeWhile(_ => (this != null && gameObject != null))
            .Subscribe();
    }
    
    private System.Collections.IEnumerator ProgressUpdate(AssetLoader loader)
    {
        ProgressBar.gameObject.SetActive(true);

        while (loader.progress <= 1.0f)
        {
            if (ProgressGauge != null)
            {
                ProgressGauge.fillAmount = loader.progress;
            }

            if (ProgressLabel != null)
            {
                // For example, progress 0.5 gives a fillAmount of 0.5 and the label 50.00%.
                ProgressLabel.text = string.Format("{0:0.00}%", loader.progress * 100.0f);
            }

            // The break comes after the full value is drawn, so 100.00% is shown before the loop
            // ends; progress above 1 never enters the loop.
            if (loader.progress >= 1.0f)
            {
                break;
            }

            yield return null;
        }
    }
}
