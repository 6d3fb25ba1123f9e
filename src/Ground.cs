/*
 * Gives each ground piece a random parent scale and a random start delay for its animation.
 */
using UnityEngine;

public class Ground : MonoBehaviour
{
    void Awake()
    {
        // The delay is random between 0 and 2 s; the animator starts only if Sky.turned is true
        // when the delay ends.
        Invoke("EnableAnimator", Random.Range(0f, 2f));

        transform.parent.localScale = new Vector3(Random.Range(1f, 7f), Random.Range(1f, 7f), Random.Range(1f, 7f));
    }

    void EnableAnimator()
    {
        if (Sky.turned)
        {
            GetComponent<Animator>().enabled = true;
        }
    }
}
