/*
 * In Awake, sets x to half the camera's orthographic view width plus offset x, keeping y and z.
 */
using UnityEngine;

public class Anchored : MonoBehaviour
{
    public int x;
    public Camera c;

    void Awake()
    {
        float screenWidth = c.orthographicSize * 2 * c.aspect;
        transform.position = new Vector3(screenWidth / 2 + x, transform.position.y, transform.position.z);
    }
}
