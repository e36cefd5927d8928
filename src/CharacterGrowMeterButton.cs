/*
 * A hold-to-fill gauge: while pressed, the meter fills at a speed that rises with each full bar,
 * and each time it reaches 1 it resets and counts one more bar, up to the limits given to
 * SetLimit. Releasing the press drains the meter and reports the final count. Update drives
 * UpdateMeter every frame, and UpdateMeter fires OnUpdate with a shared event-args object.
 * OnComplete fires on release after a press, and from CountUp when the count passes the limit with
 * no partial bar left. When both limits are 0, OnPress ignores all input.
 */
using UnityEngine;
using System;

public class CharacterGrowMeterButton : MonoBehaviour
{
    [SerializeField] private UISprite meterSprite;

    /// <summary>
    /// Current fill in the range 0 to 1; ClipMeter clamps it and CountUp resets it.
    /// </summary>
    private float meterValue = 0;
    private bool isPressDown = false;
    private bool isPressUp = false;

    private float pressTime;
    private float pressPosition;

    private int maxCount;
    private int limitCount;
    private float limitValue;

    /// <summary>
    /// These are seconds for a full 0-to-1 fill, not speeds: 1.8 is the slowest and 0.2 the
    /// fastest, reached after maxSpeedTime bars.
    /// </summary>
    private float minSpeed = 1.8f;
    private float maxSpeed = 0.2f;
    private float meterSpeed = 1.8f;
    private float maxSpeedTime = 5f;

    public event EventHandler<GrowMeterEventArgs> OnComplete;
    public event EventHandler<GrowMeterEventArgs> OnUpdate;
     private GrowMeterEventArgs eventArgs = new GrowMeterEventArgs();


    // Use this for initialization
    void Awake()
    {
        ClipMeter(0);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMeter();
    }

    public void Init()
    {
        isPressDown = false;
        isPressUp = true;
    }

    public void SetLimit(int count, float value)
    {
        limitCount = count;
        limitValue = value;
    }

    void OnPress(bool isDown)
    {
        if (limitCount == 0 && limitValue == 0)
        {
            return;
        }

        pressTime = RealTime.time;
        pressPosition = meterValue;

        if (isDown)
        {
            if (isPressDown)
            {
                return;
            }
            maxCount = 0;
            meterSpeed = minSpeed;

            isPressDown = true;
            isPressUp = false;
        }
        else
        {
            if (isPressDown)
            {
                Complete();
            }

            isPressDown = false;
            isPressUp = true;
        }

        PlaySe(isDown);
    }

    private void Complete()
    {
        if (OnUpdate != null)
        {
            OnUpdate(this, GetEventArgs());
        }
        if (OnComplete != null)
        {
            OnComplete(this, GetEventArgs());
        }
    }

    /// <summary>
    /// Once maxCount has reached limitCount, the fill is capped at limitValue. With limitCount 2
    /// and limitValue 0.4, the third bar stops at 0.4 and never triggers another count.
    /// </summary>
    private void ClipMeter(float rate)
    {
        if (rate > 1) rate = 1;
        if (rate < 0) rate = 0;

        // カード経験値の量より経験値案分ゲージが多い場合
        if (maxCount >= limitCount && rate > limitValue)
        {
            rate = limitValue;
        }

        meterSprite.fillAmount = rate;
        meterValue = rate;
    }

    void UpdateMeter()
    {
        if (!isPressDown && !isPressUp)
        {
            return;
        }

        float t = RealTime.time - pressTime;
        float rate = 0;
        if (isPressDown)
        {
            // Fill equals elapsed time divided by meterSpeed, plus pressPosition, so at meterSpeed
            // 1.8 starting from 0 the bar is full after 1.8 s. Draining below runs at one full bar
            // per 0.2 s.
            rate = easeLinear(t, pressPosition, 1f, meterSpeed);
        }
        if (isPressUp)
        {
            rate = easeLinear(t, pressPosition, -1, 0.2f);
        }

        ClipMeter(rate);

        if (OnUpdate != null)
        {
            OnUpdate(this, GetEventArgs());
        }

        if (meterValue == 1)
        {
            CountUp();
        }

        if (rate <= 0)
        {
            SoundManager.Stop(SoundID.SE_0009);
        }
    }

    void CountUp()
    {
        meterValue = 0;
        pressPosition = 0;
        pressTime = RealTime.time;

        // 1回値が上がるごとにスピードアップ SE_0008へ移行
        maxCount++;
        // The fill duration drops by 0.32 per bar: 1.48 after one bar, 1.16 after two, and 0.2
        // after five, where the clamp below holds it.
        meterSpeed = easeLinear(maxCount, minSpeed, maxSpeed - minSpeed, maxSpeedTime);

        if (meterSpeed < maxSpeed)
        {
            meterSpeed = maxSpeed;
        }

        Debug.Log("maxCount : " + maxCount + ", meterSpeed : " + meterSpeed);

        // カード経験値の量より経験値案分m量が多い場合
        if (maxCount > limitCount && limitValue == 0)
        {
            isPressDown = false;
            ClipMeter(0);
            Complete();
            return;
        }

        PlaySe(true);
    }

	// Time、Begin(b)、Change(c、変化量)、Duration(d) を渡す
	public static float easeLinear(float t, float b, float c, float d) {
		return c*t/d + b;
	}

    /// <summary>
    /// Returns the same instance every time, so listeners should copy its fields rather than keep
    /// the object.
    /// </summary>
    GrowMeterEventArgs GetEventArgs()
    {
        eventArgs.meterValue = meterValue;
        eventArgs.count = maxCount;
        eventArgs.isPressDown = isPressDown;
        return eventArgs;
    }

    void PlaySe(bool isUp)
    {
		SoundManager.Stop (SoundID.SE_0008);
		SoundManager.Stop (SoundID.SE_0009);

		SoundManager.Play (isUp ? SoundID.SE_0008 : SoundID.SE_0009 );
    }

    public class GrowMeterEventArgs : EventArgs
    {
        public float meterValue;
        public int count;
        public bool isPressDown;
    }
}
