/*
 * Drives the step counter UI through animator triggers and shows how many steps remain before the
 * perfect limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class Indicator : MonoBehaviour 
{
	public Animator 		animator;
	public Text maxTextSteps;
	public Image						IndicatorBgImage;
	public CanvasGroup					indicatorCavasGroup;

	bool failed = false;
	int maxSteps;
	/// <summary>
	/// Set in Awake, so the most recently awoken indicator is the one reached through Instance.
	/// </summary>
	public static Indicator Instance;

	void Awake()
	{
		Instance = this;
	}

	public void PlayUpdate()
	{
		// After a fail, the next update re-plays Init to restore the indicator instead of playing
		// Update.
		if (failed)
		{
			failed = false;
			animator.SetTrigger("Init");
		}
		else
		{
			animator.SetTrigger("Update");
		}
	}

	public void PlayPerfect()
	{
		animator.SetTrigger("Perfect");
	}

	public void PlayFail()
	{
		// The fail animation and crown-loss sound play once until Init or PlayUpdate clears the
		// flag.
		if (failed)
		{
			return;
		}
		failed = true;
		animator.SetTrigger("Fail");
        SoundController.Instance.PlayCrownLoss();
    }

    public void Init(int maxSteps, Color indicatorColor)
	{
		failed = false;
		animator.SetTrigger("Init");
		this.maxSteps = maxSteps;
		maxTextSteps.text = maxSteps.ToString();
		IndicatorBgImage.color = indicatorColor;
	}

	public void UpdateText(int stepsCounter)
	{
		// Shows the remaining steps clamped to the range 0 to maxSteps; for example, a maximum of
		// 5 with 7 steps taken shows 0.
		maxTextSteps.text = Mathf.Clamp(maxSteps - stepsCounter, 0, maxSteps).ToString();
	}
}
