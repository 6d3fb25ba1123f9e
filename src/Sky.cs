/*
 * Spins its object about Y every frame while the shared turned flag is true. Awake picks a speed
 * between 0.1 and 0.3 degrees per second, and an integer roll of 0 or 1 sets the direction.
 */
using UnityEngine;

public class Sky : MonoBehaviour
{
    public static bool turned = true;

    private int way;
    private float speed;
    private Vector3 rotateV3;

    private void Awake()
    {
        way = Random.Range(0, 2);
        speed = Random.Range(0.1f, 0.3f);
        rotateV3 = new Vector3(0, way == 0 ? speed : -speed, 0);
    }

    private void Update()
    {
        if (turned) {
            // Multiplying by deltaTime makes the rate per second rather than per frame, and it
            // replaces Awake's first y value.
            rotateV3.y = (way == 0 ? speed : -speed) * Time.deltaTime;
            transform.Rotate(rotateV3);
        }
    }
}
