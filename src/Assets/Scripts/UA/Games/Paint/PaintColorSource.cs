/*
 * A fixed colour swatch. When dragged, it returns CPaintGame's shared PaintDragableColor, and the
 * drag continues on that object. Awake builds a square plane of side 2 * Radius, textured with a
 * generated circle, and touching the swatch sends TakeColor.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class PaintColorSource : MonoBehaviour 
	, IDragSource
{
    public int ColorIndex = 0;
    public float Radius = 38;

    IDragSource IDragSource.StartDrag ()
    {
        return CPaintGame.I.GetDragableColor(this);
    }

    void IDragSource.DragPerformed (IDragDestination dst)
    {
        // we should never go here
    }

    void IDragSource.DragStoped ()
    {
        // we should never go here
    }

    void Awake()
    {
        CPaintGame cpg = (CPaintGame)FindObjectOfType(typeof(CPaintGame));
        // Without a CPaintGame in the scene, the mesh and material are not set up.
        if (cpg == null)
            return;

        // For example, Radius 38 gives a 76 by 76 plane.
        Mesh m = GeomUtils.CreatePlaneMesh(Radius *2, Radius *2);

        // ExecuteInEditMode runs this in the editor as well. Play mode uses the per-object mesh
        // and material instance, while edit mode assigns the shared properties with a fresh
        // material copy. Either way, each swatch's texture stays separate from the others.
        if (Application.isPlaying)
        {
            ObjectUtils.GetOrAddComponent<MeshFilter> (gameObject).mesh = m;
            ObjectUtils.GetOrAddComponent<MeshRenderer> (gameObject).material = cpg.ColorMaterial;
            if (renderer.material != null)
            {
                renderer.material.mainTexture = cpg.CreateCircleTexture(ColorIndex);
            }
        }
        else
        {
            ObjectUtils.GetOrAddComponent<MeshFilter> (gameObject).sharedMesh = m;
            ObjectUtils.GetOrAddComponent<MeshRenderer> (gameObject).sharedMaterial = new Material(cpg.ColorMaterial);
            if (renderer.sharedMaterial != null)
            {
                renderer.sharedMaterial.mainTexture = cpg.CreateCircleTexture(ColorIndex);
            }
        }
    }

    void Start()
    {
        Utils.SetupDefaultCollider(gameObject);
    }

    void Touched()
    {
        CPaintGame.TakeColor.Call ();
    }
}
