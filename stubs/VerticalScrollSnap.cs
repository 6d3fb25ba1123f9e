// Stand-in for UI Extensions' VerticalScrollSnap (global namespace): pages a vertical ScrollRect whose content's children are the pages.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VerticalScrollSnap : MonoBehaviour
{
    const float MoveDuration = 0.3f;

    public ScrollRect _scroll_rect;
    public int StartingScreen;
    /// <summary>
    /// While false, a started move waits.
    /// </summary>
    public bool isActive = true;

    public UnityEvent OnSelectionChangeStartEvent = new UnityEvent();
    public UnityEvent<int> OnSelectionPageChangedEvent = new UnityEvent<int>();
    public UnityEvent<int> OnSelectionChangeEndEvent = new UnityEvent<int>();

    int currentPage;
    int targetPage;
    bool moving;
    float moveTime;
    float moveFrom;

    public int CurrentPage
    {
        get { return currentPage; }
    }

    public int Pages
    {
        get { return _scroll_rect != null && _scroll_rect.content != null ? _scroll_rect.content.childCount : 0; }
    }

    void Start()
    {
        currentPage = Clamp(StartingScreen);
        _scroll_rect.verticalNormalizedPosition = PagePosition(currentPage);
    }

    void Update()
    {
        if (!moving || !isActive)
        {
            return;
        }
        if (moveTime == 0f)
        {
            moveFrom = _scroll_rect.verticalNormalizedPosition;
        }
        moveTime += Time.deltaTime;
        if (moveTime >= MoveDuration)
        {
            Finish();
            return;
        }
        float position = Mathf.Lerp(moveFrom, PagePosition(targetPage), moveTime / MoveDuration);
        _scroll_rect.verticalNormalizedPosition = position;
        int pages = Pages;
        SetPage(pages > 1 ? Clamp((int)System.Math.Round(position * (pages - 1))) : 0);
    }

    /// <summary>
    /// Reparents the page under the scroll's content as the first page; the pages stand a screen
    /// apart, the first at the bottom, so that page p shows at position p / (pages - 1).
    /// </summary>
    public void AddChild(GameObject page)
    {
        page.transform.SetParent(_scroll_rect.content, false);
        page.transform.SetAsFirstSibling();
        var content = _scroll_rect.content;
        int pages = Pages;
        float height = ((RectTransform)_scroll_rect.transform).sizeDelta.y;
        content.sizeDelta = new Vector2(content.sizeDelta.x, pages * height);
        for (int i = 0; i < pages; i++)
        {
            ((RectTransform)content.GetChild(i)).anchoredPosition = new Vector2(0, (i - (pages - 1) / 2f) * height);
        }
    }

    /// <summary>
    /// Starts a move to the page (clamped); it runs over MoveDuration seconds once isActive.
    /// </summary>
    public void GoToScreen(int page)
    {
        OnSelectionChangeStartEvent.Invoke();
        targetPage = Clamp(page);
        moving = true;
        moveTime = 0f;
    }

    /// <summary>
    /// One page toward page 0.
    /// </summary>
    public void NextScreen()
    {
        GoToScreen((moving ? targetPage : currentPage) - 1);
    }

    /// <summary>
    /// One page back, toward the last page.
    /// </summary>
    public void PreviousScreen()
    {
        GoToScreen((moving ? targetPage : currentPage) + 1);
    }

    /// <summary>
    /// Finishes a pending or started move at once; does nothing when no move is under way.
    /// </summary>
    public void GoToTargetPageImmediately()
    {
        if (moving)
        {
            Finish();
        }
    }

    void Finish()
    {
        moving = false;
        _scroll_rect.verticalNormalizedPosition = PagePosition(targetPage);
        SetPage(targetPage);
        OnSelectionChangeEndEvent.Invoke(targetPage);
    }

    void SetPage(int page)
    {
        if (page != currentPage)
        {
            currentPage = page;
            OnSelectionPageChangedEvent.Invoke(page);
        }
    }

    int Clamp(int page)
    {
        return Mathf.Clamp(page, 0, System.Math.Max(0, Pages - 1));
    }

    float PagePosition(int page)
    {
        int pages = Pages;
        return pages > 1 ? (float)page / (pages - 1) : 0f;
    }
}
