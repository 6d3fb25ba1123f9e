/*
 * Spins the image at rotateSpeed degrees per second and in a loop fills then empties it, flipping
 * the fill direction after each pass.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
public class LoadingIcon : MonoBehaviour
{
    private Image image;
    public float rotateSpeed;
    public float fillStepDuration = 1f;

    private void Start()
    {
        this.image = base.GetComponent<Image>();
        base.StartCoroutine(this.FillLoop());
    }

    private IEnumerator FillLoop()
    {
        while (true)
        {
            float timer = 0f;
            while (timer < this.fillStepDuration)
            {
                timer += Time.deltaTime;
                // Clockwise passes go from 0 to 1, then the flip makes the next pass go from 1 to
                // 0. fillStepDuration must be positive: at zero the inner loop is skipped and the
                // outer loop never yields.
                this.image.fillAmount = Mathf.Lerp(this.image.fillClockwise ? 0f : 1f, this.image.fillClockwise ? 1f : 0f, timer / this.fillStepDuration);
                yield return null;
            }
            this.image.fillClockwise = !this.image.fillClockwise;
        }
    }

    private void Update()
    {
        base.transform.Rotate(Vector3.forward, Time.deltaTime * this.rotateSpeed);
    }
}
