/*
 * Shows a duplicate of the character's graphics mesh only while the controller is dashing or dead,
 * or while it is jumping with jumpIndex 1. When given its controller, it builds a hidden child
 * under the controller's graphics that shares their mesh and materials. It also hooks death and
 * unspawn so that the shared mesh is detached. Update toggles the child each frame. The Activate
 * and Desactive methods override that toggle by forcing the child on or off and turning this
 * component off or back on.
 */
using UnityEngine;

public class DashFluidSwitcher : MonoBehaviour, INeedController
{

    Custom2DController ctrl;
    GameObject meshFluid;
    MeshRenderer meshRenderer;
    public MeshFilter meshFilder;
    public string shadowColor = "_ShadowColor";
    public string noShadowColor = "_NoShadowColor";
    
    /// <summary>
    /// Must run before Update or the toggle methods, because it sets ctrl and creates meshFluid.
    /// The duplicate reads the controller's graphics without a check.
    /// </summary>
    public void SetNeededControlled(CustomBehavior c)
    {
       
        ctrl = c.Custom2DController;
        fluidMeshDuplicate();
        if (ctrl)
        {
            // Death and unspawn both route to the same handler, and OnDestroy removes both.
            ctrl.OnDeathEvent += OnDeath;
        }
        if (ctrl)
        {
            ctrl.OnUnspawn += OnDeath;
        }
    }

    /// <summary>
    /// Destroy the mesh otherwise Unity will throw an exception after 
    /// Trying to destroy the character.
    /// </summary>
    public void OnDeath()
    {
        if(meshFilder)
        {
            meshFilder.sharedMesh = null;
        }
    }

    void fluidMeshDuplicate()
    {

        meshFluid = new GameObject("meshFluid");

        // Passing false keeps local values, so the child sits on the graphics' local origin with
        // their scale.
        meshFluid.transform.SetParent(ctrl.graphics.transform, false);

        meshFilder = meshFluid.AddComponent<MeshFilter>();
        meshRenderer = meshFluid.AddComponent<MeshRenderer>();
        meshFluid.hideFlags = (HideFlags)61;
        // The source mesh is shared rather than copied, which is why it is detached again on
        // death, unspawn and destroy.
        meshFilder.sharedMesh = ctrl.graphics.GetComponent<MeshFilter>().sharedMesh;
        meshRenderer.materials = ctrl.graphics.GetComponent<MeshRenderer>().sharedMaterials;

        meshFluid.layer = 27;
    }
    /// <summary>
    /// Utilisé par la paladin_fairy. Il modifie la couleur en arrière.
    /// </summary>
    /// <param name="newColor"></param>
    public void ChangeMatColor(Color newColor)
    {
        if (meshRenderer)
        {
            // Reading materials gives this renderer its own material instances, so the colour
            // change stays off the source graphics' shared materials. Both named colour properties
            // get the same colour.
            Material[] allMats = meshRenderer.materials;
            for (int i = 0; i < allMats.Length; ++i)
            {
                allMats[i].SetColor(shadowColor, newColor);
                allMats[i].SetColor(noShadowColor, newColor);
            }
        }

    }
    /// <summary>
    /// Permet d'avoir un mesengine always fluid. A utiliser avec modération,
    /// très couteux en performance et pas du tout compatible avec le jeu en mobile.
    /// </summary>
    public void Activate_AlwaysFluidRendering()
    {
        meshFluid.SetActive(true);
        // Turning this component off stops Update, so the forced-on child is not hidden again on
        // the next frame.
        this.enabled = false;
    }

    public void Desactive_AlwaysFluidRendering()
    {
        meshFluid.SetActive(false);
        // Hides the child and hands control back to Update.
        this.enabled = true;
    }

    public void DesactiveFluidRendering()
    {
        meshFluid.SetActive(false);
        // Hides the child and stops Update until one of the other toggles turns this component
        // back on.
        this.enabled = false;
    }

    void Update()
    {
        if (ctrl && meshFluid)
        {
            if (this != null)
            {
                // The child is visible during the Dash or Dead states, or while jumping with
                // jumpIndex equal to 1; in every other case it is hidden.
                if (ctrl.stateMachine.IsStateActive("Dash") || ctrl.stateMachine.IsStateActive("Dead") ||
                   ((ctrl.jumpIndex == 1) && ctrl.IsJumping))
                {
                    meshFluid.SetActive(true);

                }
                else
                {
                    meshFluid.SetActive(false);
                }
            }
        }

    }

    /// <summary>
    /// Unhooks both events and detaches the shared mesh before dropping the renderer references.
    /// </summary>
    private void OnDestroy()
    {
        if (ctrl)
        {
            ctrl.OnDeathEvent -= OnDeath;
        }
        if (ctrl)
        {
            ctrl.OnUnspawn -= OnDeath;
        }
        if (meshFilder)
        {
            meshFilder.sharedMesh = null;
        }
        meshFilder = null;
        meshRenderer = null;
    }
}
