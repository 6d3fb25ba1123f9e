/*
 * On click, plays the Down animation and hands Exit, which quits the application, to
 * Fader.Instance.FadeIn.
 */
using UnityEngine;

public class ExitButton : MonoBehaviour
{
    private void OnMouseDown()
    {
        GetComponent<Animator>().Play("Down");
        Fader.Instance.FadeIn(Exit);
        GetComponent<BoxCollider>().enabled = false;
    }

    void Exit()
    {
        Application.Quit();
    }
}
