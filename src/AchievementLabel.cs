/*
 * Keeps a static list of live labels, adding each in Awake and removing it in OnDestroy, so Set
 * writes one text to every TextMesh label at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementLabel : MonoBehaviour
{
    private TextMesh _label;
    private static List<AchievementLabel> labels = new List<AchievementLabel>();

    public static void Set(string character)
    {
        foreach (AchievementLabel a in labels)
        {
            a._label.text = character;
        }
    }

    void Awake()
    {
        labels.Add(this);
        _label = GetComponent<TextMesh>();
    }

    void OnDestroy()
    {
        labels.Remove(this);
    }
}
