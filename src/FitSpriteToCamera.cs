/*
 * Scales the object so its sprite exactly covers the orthographic camera's view, stretching if the
 * aspect ratios differ.
 */
using UnityEngine;

public class FitSpriteToCamera : MonoBehaviour 
{
    public SpriteRenderer sr;
    public Camera camera;
    
    void Awake()
    {
        float worldScreenHeight = camera.orthographicSize * 2;
        // For example, orthographicSize 5 at 1920x1080 gives a view 10 units high and about 17.78
        // wide.
        float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;
        transform.localScale = new Vector3((worldScreenWidth / sr.sprite.bounds.size.x) , (worldScreenHeight / sr.sprite.bounds.size.y) , 1);
    }
}
