/*
 * UpdateOnVisible subclass whose start hook caches the sibling MeshBuilderV3 and every
 * IMeshModifer on the object, sets a white color, and logs the object's name. Its per-update hook
 * does nothing.
 */
using UnityEngine;
using Magic.Helpers;

namespace Magic.Visual
{
    [RequireComponent(typeof(MeshBuilderV3))]
    public class UpdateMeshBuilderV3: UpdateOnVisible
    {
        public MeshBuilderV3 meshbuilder;
        Color color;
        private IMeshModifer[] allModifiers;

        public override void StartVisible()
        {
            meshbuilder = GetComponent<MeshBuilderV3>();
            color = new Color(1, 1, 1, 1);
            allModifiers = GetComponents<IMeshModifer>();
            MagicDebug.DebugLog("!!!UpdateMeshBuilderV3 found on :\u00A0" + name);
        }

        public override void UpdateVisible()
        {
        }
    }
}
