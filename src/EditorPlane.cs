/*
 * Holds one plane's editor state: a flag, its PlaneType, one sprite per plane kind and the
 * background renderer; it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorPlane : MonoBehaviour 
{
	public bool state = false;
	public PlaneType type;

	public Sprite simple;
	public Sprite chain;
	public Sprite blocked;
	public Sprite directionalHorizontal;
	public Sprite directionalVertical;
	public Sprite twin;
	public Sprite tapOnly;

	public SpriteRenderer bg;
}
