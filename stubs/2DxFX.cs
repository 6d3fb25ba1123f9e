// Stand-in for the 2DxFX sprite shader effects (global namespace): components holding the effect settings; nothing is rendered here.
using UnityEngine;

public class _2dxFX_4Gradients : MonoBehaviour
{
    public Color _Color1 = Color.white;
    public Color _Color2 = Color.white;
    public Color _Color3 = Color.white;
    public Color _Color4 = Color.white;

    /// <summary>
    /// The real effect pushes the four colours into its shader; with nothing rendered here the
    /// colours just stay in the fields, so there is nothing to do.
    /// </summary>
    public void UpdateColor()
    {
    }
}

public class _2dxFX_Additive : MonoBehaviour
{
    public float _Alpha = 1f;
}
