/*
 * Makes an arrow button page a VerticalScrollSnap: an object whose name contains "Up" calls
 * NextScreen, and any other calls PreviousScreen. The button turns non-interactable when a page
 * change starts or the page changes. It turns interactable again when the change ends, but only if
 * canBeShowed allows it. The snap is found by type once and cached in a static shared by all
 * arrows.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowButton : MonoBehaviour
{
    public bool hidden;
    public string lvlIdToCheck = string.Empty;

    static VerticalScrollSnap verticalScrollSnap;

    private Button mButton;
    private bool up = false;

    bool canBeShowed
    {
        get
        {
            // An arrow whose lvlIdToCheck is "6_10" stays hidden until
            // MapController.Instance.AllPerfect() returns true; an arrow with any other id can
            // always show.
            if (lvlIdToCheck == "6_10" && !MapController.Instance.AllPerfect())
                return false;
            return true;
        }
    }

    public static VerticalScrollSnap VerticalScrollSnap
    {
        get
        {
            // A destroyed snap compares equal to null in Unity, so after a scene change the next
            // access searches by type again.
            if (verticalScrollSnap == null)
            {
                verticalScrollSnap = FindObjectOfType<VerticalScrollSnap>();
            }

            return verticalScrollSnap;
        }

        set
        {
            verticalScrollSnap = value;
        }
    }

    void Start()
    {
        mButton = GetComponent<Button>();
        up = gameObject.name.Contains("Up");

        VerticalScrollSnap.OnSelectionPageChangedEvent.AddListener(Hide);
        VerticalScrollSnap.OnSelectionChangeStartEvent.AddListener(Hide);
        VerticalScrollSnap.OnSelectionChangeEndEvent.AddListener(Show);

        mButton.onClick.AddListener(OnClick);

        if (!canBeShowed)
            Hide();
    }

    /// <summary>
    /// Adapter for the events' int argument; the page index is ignored.
    /// </summary>
    void Hide(int arg0)
    {
        Hide();
    }

    void OnClick()
    {
        if (up)
        {
            VerticalScrollSnap.NextScreen();
        }
        else
        {
            VerticalScrollSnap.PreviousScreen();
        }
    }

    void Show(int arg0)
    {
        // hidden always tracks canBeShowed, but the button only becomes interactable again when
        // showing is allowed.
        hidden = !canBeShowed;
        if (!mButton.interactable && canBeShowed)
        {
            mButton.interactable = true;
        }
    }

    void Hide()
    {
        hidden = true;
        if (mButton.interactable)
        {
            mButton.interactable = false;
        }
    }

    void OnDestroy()
    {
        // The scroll snap may already be gone when the scene unloads, and its listeners with it.
        if (VerticalScrollSnap != null)
        {
            VerticalScrollSnap.OnSelectionChangeStartEvent.RemoveListener(Hide);
            VerticalScrollSnap.OnSelectionChangeEndEvent.RemoveListener(Show);
            VerticalScrollSnap.OnSelectionPageChangedEvent.RemoveListener(Hide);
        }

        mButton.onClick.RemoveListener(OnClick);
    }
}
