/*
 * Passes its color to the sibling MeshBuilderV3 through myColor whenever the modifier runs, as an
 * IMeshModifer with priority 30. HasModifications reports each color change only once, because it
 * records the new color when it detects it.
 */
using Magic.Visual;
using UnityEngine;


namespace Magic.Visual
{
    [ExecuteInEditMode]
    public class VertexColorModifierV2 : MonoBehaviour,IMeshModifer
    {
        public int priority { get { return 30; } }

        public bool blendWithOriginalVertexColor = false;

        MeshBuilderV3 mb;
        public Color color;
        Color lastColor;

        public void Start()
        {
            mb = GetComponent<MeshBuilderV3>();
            lastColor = color;
        }

        public void ApplyModification(ref MeshBuilderV3.MyMesh meshParam)
        {
            // mb is only assigned in Start, so before Start runs, or without a builder, nothing
            // happens.
            if (mb==null)
                return;

            mb.myColor = color;
            lastColor = color;
        }

        public bool HasModifications()
        {
            // Updating lastColor here means a second call for the same change returns false.
            if(color!=lastColor)
            {
                lastColor = color;
                return true;
            }
            return false;
        }


    }
}
