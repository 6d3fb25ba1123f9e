/*
 * Drags the camera vertically with the first touch while the static active flag is set, scaled to
 * screen height, and eases it to a stop after release. Any move that would leave y between 500 and
 * 3800 is refused and ends the easing.
 */
using System.Collections;
using UnityEngine;
public class MapCameraController : MonoBehaviour
{
    public static bool active = false;
    private bool smoothing;
    private Vector3 moveVector;
    private float sens = 70f;
    private float botY = 500f;
    private float topY = 3800f;
    private float screenCof;
    private bool wasDown;
    private Vector3 velocity;

    private void Awake()
    {
        // Scales touch deltas to a 1920-pixel-high reference; a 960-pixel screen gives 0.5.
        this.screenCof = Screen.height / 1920f;
    }

    private void Update()
    {
        if (!MapCameraController.active)
        {
            return;
        }
        if (Input.touchCount > 0)
        {
            this.wasDown = true;
            if (this.smoothing)
            {
                base.StopAllCoroutines();
                this.smoothing = false;
            }
            if (Input.touches[0].phase == TouchPhase.Moved)
            {
                // Only y is ever written, so the camera moves vertically only.
                this.moveVector.y = Input.touches[0].deltaPosition.y * this.screenCof;
                this.MoveCamera();
            }
        }
        else
        {
            if (!this.wasDown || this.smoothing)
            {
                return;
            }
            this.wasDown = false;
            this.SmoothStop();
        }
    }

    private void MoveCamera()
    {
        Vector3 pos = base.transform.position - this.moveVector * Time.deltaTime * this.sens;
        this.SetCameraPosition(pos);
    }

    private void SetCameraPosition(Vector3 pos)
    {
        // An out-of-range move leaves the position unchanged instead of clamping it, and stops any
        // easing.
        if (pos.y < this.botY || pos.y > this.topY)
        {
            this.smoothing = false;
            base.StopAllCoroutines();
            return;
        }
        base.transform.position = pos;
    }

    private void SmoothStop()
    {
        base.StopAllCoroutines();
        this.smoothing = true;
        base.StartCoroutine(this.SmoothStopIE());
    }

    private IEnumerator SmoothStopIE()
    {
        float time = 2f;
        float timer = 0f;
        while (timer <= time)
        {
            timer += Time.deltaTime;
            // The growing lerp factor drives y to 0 by the two-second mark. Each frame subtracts
            // the remaining vector without the deltaTime and sens scaling used while dragging.
            this.moveVector.y = Mathf.Lerp(this.moveVector.y, 0f, timer / time);
            this.SetCameraPosition(base.transform.position - this.moveVector);
            yield return null;
        }
        yield break;
    }
}
