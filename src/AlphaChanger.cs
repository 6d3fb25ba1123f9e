/*
 * Once, in Awake, multiplies the alpha of every material on this object's and its children's mesh
 * renderers by the alpha field, leaving RGB unchanged.
 */
using UnityEngine;

public class AlphaChanger : MonoBehaviour
{
    public float alpha;

    void Awake()
    {
        MeshRenderer[] objects = this.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer mr in objects)
        {
            foreach (Material m in mr.materials)
            {
                m.color = new Color(m.color.r, m.color.g, m.color.b, m.color.a * this.alpha);
            }
        }
    }
}
