/*
 * Prepares renderers for fluid effects when the object starts. If fluidifyRendering is set, it
 * moves them to layer 13. When dynamicForce or addConstantForce is nonzero, it also adds a hidden
 * copy of each renderer on layer 26. With applyRecursively it handles this object's renderer and
 * those of its children; otherwise it handles only the renderer on this object.
 */
using UnityEngine;

public class Fluid2DObject : MonoBehaviour
{
    public bool preserveOriginalRendering;

    //velocity force
    [Range(-10f, 10f)]
    public float dynamicForce;
    public Vector2 addConstantForce;

    //fluidify rendering
    public bool fluidifyRendering = true;
    public bool applyRecursively = true;

    // Use this for initialization
    public void Start()
    {
        if (applyRecursively)
        {
            // GetComponentsInChildren also returns the renderer on this object itself.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer rd in renderers)
            {
                if (fluidifyRendering) SetFluidity(rd);

                // The force values only decide whether a copy is made. Any nonzero component
                // triggers one, and the copy itself does not read them.
                if (dynamicForce != 0 || addConstantForce.x != 0
                    || addConstantForce.y != 0)
                    AddVelocity(rd);

            }
        }
        else
        {
            Renderer rd = GetComponent<Renderer>();

            if (fluidifyRendering) SetFluidity(rd);

            if (dynamicForce != 0 || addConstantForce.x != 0 || addConstantForce.y != 0)
                AddVelocity(rd);
        }


    }
    private void SetFluidity(Renderer rd)
    {
        rd.gameObject.layer = 13;
    }


    private void AddVelocity(Renderer rd)
    {
        GameObject go = CopyRenderer(rd);
        // CopyRenderer leaves the copy on layer 13; this moves it on to layer 26.
        go.layer = 26;
    }


    /// <summary>
    /// Builds a child of the renderer's object, named after this component's object, that repeats
    /// its mesh or sprite and material. The copy is offset 0.1 along local z.
    /// </summary>
    private GameObject CopyRenderer(Renderer rd)
    {
        if (rd == null) return null;

        Transform trans = rd.transform;

        GameObject goVel = new GameObject(this.name + "_Fluid2D");
        goVel.transform.SetParent(trans.transform, false); goVel.hideFlags = (HideFlags)61;



        System.Type t = rd.GetType();
        // Matches exact types, so for any other renderer type, subclasses included, the copy gets
        // no renderer of its own.
        if (t == typeof(MeshRenderer))
        {
            MeshRenderer mesh = goVel.AddComponent<MeshRenderer>();
            MeshFilter filter = goVel.AddComponent<MeshFilter>();

            mesh.material = ((MeshRenderer)rd).sharedMaterial;

            filter.mesh = trans.GetComponent<MeshFilter>().sharedMesh;
        }
        else if (t == typeof(SpriteRenderer))
        {
            SpriteRenderer mesh = goVel.AddComponent<SpriteRenderer>();

            SpriteRenderer srd = (SpriteRenderer)rd;

            mesh.sharedMaterial = rd.sharedMaterial;
            mesh.sprite = srd.sprite;
            mesh.flipX = srd.flipX;
            mesh.flipY = srd.flipY;

        }


        goVel.transform.localPosition = new Vector3(0f, 0f, 0.1f);
        goVel.layer = 13;



        return goVel;
    }


}
