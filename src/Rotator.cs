/*
 * Turns the object by speed degrees about its Y axis every frame.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {

    public float speed;

    void Update()
    {
        transform.Rotate(0, speed, 0);
    }
}
