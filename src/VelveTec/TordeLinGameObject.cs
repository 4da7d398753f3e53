/*
 * Walks a transform and its descendants depth-first and wires each component to a controller.
 * Transform users get the controller's transform and an offset, bone followers get an animator,
 * and controller users get the controller. One static list collects the components of each object
 * in turn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelveTec
{
    public static class TordeLinGameObject
    {
        /// <summary>
        /// Shared by all calls and refilled by GetComponents at each level.
        /// </summary>
        private static List<Component> componentBuffer = new List<Component>();

        /// <summary>
        /// Non-extension form that links with a zero offset.
        /// </summary>
        public static void RecursiveLink(Transform toLink, CustomBehavior myController)
        {
            RecursiveLink(toLink, myController, Vector3.zero);
        }

        public static void RecursiveLink(this Transform toLink, CustomBehavior myController, Vector3 offset)
        {
            toLink.gameObject.GetComponents<Component>(componentBuffer);
            for (int i = 0; i < componentBuffer.Count; i++)
            {
                // The checks are independent, so a component implementing several interfaces gets
                // every matching link.
                if (componentBuffer[i] is INeedTransform)
                {
                    var needT = (INeedTransform)componentBuffer[i];
                    needT.SetNeededTransform(myController.transform);
                    needT.SetOffset(offset);
                }

                if(componentBuffer[i] is Spine.Unity.BoneFollower)
                {
                    var boneFollower = (Spine.Unity.BoneFollower)componentBuffer[i];
                    // Uses the controller's own animator if it has one; otherwise it looks one up
                    // on the graphics object.
                    if (myController.Custom2DController)
                        boneFollower.CustomAnimator = myController.Custom2DController.customAnimator;
                    else
                        boneFollower.CustomAnimator = myController.graphics.GetComponent<CustomAnimator>();
                }

                if(componentBuffer[i] is INeedController)
                {
                    var needController = (INeedController)componentBuffer[i];
                    needController.SetNeededControlled(myController);
                }
            }


            // Children are visited only after the component loop, because each recursive call
            // refills componentBuffer.
            for (int i = 0; i < toLink.childCount; i++)
            {
                RecursiveLink(toLink.GetChild(i), myController, offset);
            }
        }
    }
}
