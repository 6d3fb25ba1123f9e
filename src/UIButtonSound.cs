/*
 * Plays the UI tap sound when a Button, or if there is none a Toggle, on the same object is used,
 * and turns that control's interactable off while UIAnimator.animActive is set. Listeners added in
 * Start are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonSound : MonoBehaviour
{
    private Button mButton;
    private Toggle mToggle;
    private ArrowButton mArrow;

    void Awake()
    {
        mArrow = GetComponent<ArrowButton>();
        mButton = GetComponent<Button>();

        // A Toggle is looked up only when no Button is present, so at most one of the two is
        // handled.
        if (mButton == null)
        {
            mToggle = GetComponent<Toggle>();
        }
    }

    // Use this for initialization
    void Start()
    {
        if (mButton)
        {
            mButton.onClick.AddListener(OnClick);
        }

        if (mToggle)
        {
            // onValueChanged fires whenever isOn changes through its setter, so a change made from
            // code also plays the tap.
            mToggle.onValueChanged.AddListener(OnClick);
        }
    }

    private void OnClick(bool arg0)
    {
        SoundController.Instance.PlayUITap();
    }

    void OnClick()
    {
        SoundController.Instance.PlayUITap();
    }

    /// <summary>
    /// Checked every frame, so a control that other code made non-interactable becomes interactable
    /// again whenever no transition is running.
    /// </summary>
    void Update()
    {
        if (UIAnimator.animActive)
        {
            if (mButton != null && mButton.interactable)
            {
                mButton.interactable = false;
            }

            if (mToggle != null && mToggle.interactable)
            {
                mToggle.interactable = false;
            }
        }
        else
        {
            if (mButton != null && !mButton.interactable)
            {
                // While an ArrowButton here reports hidden, the Button stays non-interactable.
                if (mArrow && mArrow.hidden) return;
                mButton.interactable = true;
            }
            if (mToggle != null && !mToggle.interactable)
            {
                mToggle.interactable = true;
            }
        }
    }

    void OnDestroy()
    {
        if (mButton)
        {
            mButton.onClick.RemoveListener(OnClick);
        }
        if (mToggle)
        {
            mToggle.onValueChanged.RemoveListener(OnClick);
        }
    }
}
