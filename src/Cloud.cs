/*
 * Moves a cloud image across its parent rect along a fixed direction. When it leaves view, it
 * respawns at one side with a random speed, size and height. It stays hidden until
 * UIAnimator.currentState equals its ViewState. Once it is off-screen and no UIAnimator animation
 * is active, it respawns if the state still matches and otherwise stops moving.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cloud : MonoBehaviour
{
    public bool LeftDirection;

    public RectTransform ParentRectTransform;

    public UIAnimator.ViewState ViewState;

    private RectTransform mRectTransform;

    private float sideXPoint;

    private Image cloudImage;

    private Vector2 startSize;
    private Vector2 moveVector2;

    private bool inited;

    private float speed;

    void Start()
    {
        cloudImage = GetComponent<Image>();

        mRectTransform = GetComponent<RectTransform>();
        startSize = mRectTransform.sizeDelta;

        // Kept hidden until the first Refresh has placed it.
        cloudImage.enabled = false;

        speed = Random.Range(SettingsManager.Instance.cloudsSpeedMin, SettingsManager.Instance.cloudsSpeedMax);
        // Vector2.one rotated by -13 degrees is about (1.20, 0.75), with length about 1.41, so the
        // actual speed is about 1.41 times speed.
        moveVector2 = Rotate(Vector2.one, -13);
    }

    /// <summary>
    /// Standard 2D rotation: positive degrees turn counterclockwise.
    /// </summary>
    public static Vector2 Rotate(Vector2 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

        float tx = v.x;
        float ty = v.y;
        v.x = cos * tx - sin * ty;
        v.y = sin * tx + cos * ty;
        return v;
    }

    void Refresh()
    {
        speed = Random.Range(SettingsManager.Instance.cloudsSpeedMin, SettingsManager.Instance.cloudsSpeedMax);
        mRectTransform.sizeDelta = startSize * Random.Range(SettingsManager.Instance.cloudSizeMin, SettingsManager.Instance.cloudSizeMax);

        // Starts just outside the side it moves away from. For LeftDirection, x is -(parent
        // width/2 + cloud width/2): with a 1000-wide parent and a 200-wide cloud, that is -600,
        // and the cloud then moves right.
        sideXPoint = ParentRectTransform.rect.width / 2 * (LeftDirection ? -1 : 1) + mRectTransform.rect.width / 2 * (LeftDirection ? -1 : 1);
        mRectTransform.anchoredPosition = new Vector2(sideXPoint, Random.Range(-ParentRectTransform.rect.height / 2, ParentRectTransform.rect.height / 2));
    }

    void Update()
    {
        if (!inited)
        {
            if (UIAnimator.currentState == ViewState)
            {
                Refresh();

                cloudImage.enabled = true;
                inited = true;
            }

            return;
        }

        if (isOutOfBounds() && !UIAnimator.animActive)
        {
            if (UIAnimator.currentState == ViewState)
            {
                Refresh();
            }
            else
            {
                return;
            }
        }

        Move();
    }

    void Move()
    {
        mRectTransform.anchoredPosition += moveVector2 * (LeftDirection ? 1 : -1) * Time.deltaTime * speed;
    }

    bool isOutOfBounds()
    {
        // Uses the CanvasRenderer's cull flag as the off-screen test.
        return cloudImage.canvasRenderer.cull;
    }
}
