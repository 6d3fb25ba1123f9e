/*
 * Scales this button's height by the value read for "S", like the music button; a click sets both
 * the sound and music toggles to the inverse of the sound toggle, then calls SwitchSound before
 * SwitchMusic.
 */
using UnityEngine;

public class SoundButton : MonoBehaviour
{
    void Start()
    {
        this.GetComponent<Animator>().enabled = false;

        this.transform.localScale = new Vector3(1,PlayerPrefsExt.GetInt("S") == 1 ? 1f : 0.6f,1);
    }

    private void OnMouseDown()
    {
        this.GetComponent<Animator>().enabled = true;
        this.GetComponent<Animator>().Play(PlayerPrefsExt.GetInt("S") == 1? "Down" : "Up");
        SoundController.Instance.toggleMusic.isOn = SoundController.Instance.toggleSound.isOn = !SoundController.Instance.toggleSound.isOn;
        SoundController.Instance.SwitchSound();
        SoundController.Instance.SwitchMusic();
    }
}
