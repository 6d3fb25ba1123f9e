/*
 * Exposes the most recently awakened instance through the static Instance field.
 */
using UnityEngine;

public class FigureCamera : MonoBehaviour
{
    public static FigureCamera Instance;

    void Awake()
    {
        Instance = this;
    }
}
