using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BackButton : MonoBehaviour
{
    /// <summary>
    /// Keyed by action in the order added, and the predicate says whether that action may run now.
    /// Adding the same action twice throws.
    /// </summary>
    static OrderedDictionary<Action, Func<bool>> backActionsList = new OrderedDictionary<Action, Func<bool>>();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public static void Add(Action action, Func<bool> functor)
    {
        backActionsList.Add(action, functor);
    }

    void Update()
    {
        // The back key is ignored until saved data loads, while the credits show and while the
        // tutorial started from Play runs; the one started from Settings registers its own back
        // action.
        if (!PlayerPrefsExt.DataLoaded)
        {
            return;
        }

        if (LevelLoader.Instance != null)
        {
            if (LevelLoader.Instance.tutorialActive && !LevelLoader.Instance.tutorialActiveFromSettings || LevelLoader.Instance.creditsVisible)
            {
                return;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // With nothing registered, Escape quits. Otherwise only the last entry is tried, and
            // it is removed only if it ran.
            if (backActionsList.Count == 0)
            {
                Application.Quit();
            }
            else
            {
                var pair = backActionsList.Last();
                if (pair.Value())
                {
                    pair.Key();
                    Remove(pair.Key);
                }
            }
        }
    }

    public static void Remove(Action action)
    {
        if (backActionsList.ContainsKey(action))
        {
            backActionsList.Remove(action);
        }
    }
}
