/*
 * Writes newValue as the custom gravity of a Custom2DController, given directly or found on a
 * referenced GameObject. When forceUnstickFromGround is set, GravityChange is called on the
 * controller before the value is written. The activated flag is ignored, so activation and
 * deactivation apply the same change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

    [AddComponentMenu("Activable/GravityChangeActivable")]
    [Serializable]
    public class GravityChangeActivable : ReferenceActivable
    {
        [Tooltip("If set to true, controller will fall from roof, \n If set to false only set the customGravityValue")]
        public bool forceUnstickFromGround = true;

        public float newValue;

        /// <summary>
        /// Last controller passed to ChangeGravity; each call replaces it.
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
           
            activationCallbacks[typeof(Custom2DController)] =  (activated, reference) => ChangeGravity(activated, reference as Custom2DController );
            activationCallbacks[typeof(GameObject)] =  (activated, reference) => ChangeGravity(activated, (reference as GameObject).GetComponent<Custom2DController>() );

            base.OnEnable();
        }


        public void ChangeGravity (bool activated, Custom2DController reference)
        {
            // Null or destroyed controllers are skipped, including a GameObject that has no
            // Custom2DController.
            if (!reference) {
                return;
            }

            controller = reference;
            if (forceUnstickFromGround) {
                controller.GravityChange();
            }
            controller.CustomGravity = newValue;
        }

    
    }
