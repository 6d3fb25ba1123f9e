/*
 * Each frame copies the main camera's yaw onto this object and keeps its own pitch and roll.
 */
using UnityEngine;

public class SkyCamera : MonoBehaviour
{

    private void Update()
    {
        var skyBoxRotation = Camera.main.transform.eulerAngles;

        transform.eulerAngles = new Vector3(transform.eulerAngles.x, skyBoxRotation.y, transform.eulerAngles.z);
    }
}
