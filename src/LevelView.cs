/*
 * Forwards the reload and map buttons to static actions that start as no-ops, so listeners
 * subscribe without a view reference.
 */
using System;
using UnityEngine;

public class LevelView : MonoBehaviour
{
    public static Action onReloadButton = () =>
    {
    };
    public static Action onMapButton = () =>
    {
    };
    public void ReloadButton()
    {
        LevelView.onReloadButton();
    }

    public void MapButton()
    {
        LevelView.onMapButton();
    }
}
