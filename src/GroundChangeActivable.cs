/*
 * Switches a Custom2DController, given directly or found on a GameObject, to its secondary or its
 * normal ground setting. The setToSecondary field alone picks the branch. The activated flag is
 * ignored, so activation and deactivation make the same switch.
 */
using Magic.Helpers;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

    [AddComponentMenu("Activable/GroundChangeActivable")]
    [Serializable]
    public class GroundChangeActivable : ReferenceActivable
    {

        [CustomToolTip(true, "GroundChangeActivableToolTip", 40f)]
        public bool setToSecondary = true;

        /// <summary>
        /// Last controller passed to ActivateSecondary; each call replaces it.
        /// </summary>
        Custom2DController controller;


        static readonly Type[] compatibleTypes = {
            typeof(GameObject),
            typeof(Reference),
            typeof(Custom2DController)
        };

        public override Type[] CompatibleTypes {
            get {
                return compatibleTypes;
            }
        }

        public override void OnEnable() {
           
            activationCallbacks[typeof(Custom2DController)] =  (activated, reference) => ActivateSecondary(activated, reference as Custom2DController );
            activationCallbacks[typeof(GameObject)] =  (activated, reference) => ActivateSecondary(activated, (reference as GameObject).GetComponent<Custom2DController>() );

            base.OnEnable();
        }


        public void ActivateSecondary (bool activated, Custom2DController reference)
        {
            // A GameObject without a Custom2DController reaches here as null and does nothing.
            if (!reference) {
                return;
            }

            controller = reference;

            if (setToSecondary)
            {
                controller.SetToSecondaryGround();
            }
            else 
            {
                controller.SetToNormalGround();
            }
        }
    }
