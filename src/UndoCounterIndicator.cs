/*
 * Stores the undo callback and predicate passed to Init, which also colors the background and
 * fires "on"; OnUndoButton runs the callback only when the predicate returns true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UndoCounterIndicator : MonoBehaviour
{
    public static UndoCounterIndicator Instance;

    public Text counterText;
    public Animator animator;

    public Image indicatorBgImage;

    private Func<bool> canUseUndoPredicate;

    private Action onUndoButtonClick = () => { };

    void Awake()
    {
        Instance = this;
    }

    public void Init(Action onUndoButtonClick, Func<bool> canUseUndoPredicate, Color indicatorBgColor)
    {
        this.onUndoButtonClick = onUndoButtonClick;
        this.canUseUndoPredicate = canUseUndoPredicate;
        this.indicatorBgImage.color = indicatorBgColor;
        animator.SetTrigger("on");
    }

    private bool CanUndoBeUsed()
    {
        // The predicate is null until Init runs, so Init must come before any OnUndoButton call.
        return canUseUndoPredicate();
    }

    public void OnUndoButton()
    {
        if (CanUndoBeUsed())
        {
            onUndoButtonClick();
        }
    }
}
