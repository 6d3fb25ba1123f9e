/*
 * Scales this button's height to 1 when the value read for "M" is 1 and to 0.6 otherwise; a click
 * plays Down or Up, flips SoundController's music toggle and calls SwitchMusic.
 */
using UnityEngine;

public class MusicButton : MonoBehaviour
{
    void Start()
    {
        this.GetComponent<Animator>().enabled = false;

        this.transform.localScale = new Vector3(1, PlayerPrefsExt.GetInt("M") == 1 ? 1f : 0.6f, 1);
    }

    private void OnMouseDown()
    {
        this.GetComponent<Animator>().enabled = true;
        this.GetComponent<Animator>().Play(PlayerPrefsExt.GetInt("M") == 1 ? "Down" : "Up");
        SoundController.Instance.toggleMusic.isOn = !SoundController.Instance.toggleMusic.isOn;
        SoundController.Instance.SwitchMusic();
    }
}
