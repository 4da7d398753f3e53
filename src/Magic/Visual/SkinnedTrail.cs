/*
 * Moves a chain of bone transforms like a trailing tail. Each frame, every bone after the first
 * drifts with windPower. Any bone stretched beyond its rest gap is pulled back toward the bone
 * before it, and then turned partway toward facing that bone. Start records rest local positions,
 * rest rotations and rest gaps between neighbours. Update depends on those arrays and performs the
 * three steps in a fixed order.
 */
using UnityEngine;
using Magic.Helpers;

namespace Magic.Visual
{
    public class SkinnedTrail : MonoBehaviour
    {
        public float[] rotationAdaptation;
        public Vector3 windPower;
        public float strechPower = 0.99f;

        public Transform[] bones;

        private Vector2[] bonesOriginPos;
        private Quaternion[] rotationsOriginZ;
        private float[] bonesDistances;

        public void Start()
        {
            if (bones.Length == 0)
            {
                MagicDebug.DebugLogWarning(("Bones must be selected in SkinnedTrail Component in : " + name));
            }
            bonesOriginPos = new Vector2[bones.Length];
            rotationsOriginZ = new Quaternion[bones.Length];
            // One gap per neighbouring pair, so N bones give N-1 entries. Every loop over pairs
            // uses this length and reads bone i+1.
            bonesDistances = new float[bones.Length - 1];

            for (int i = 0; i < bones.Length; i++)
            {
                bonesOriginPos[i] = bones[i].localPosition;
                rotationsOriginZ[i] = bones[i].localRotation;
            }

            for (int i = 0; i < bonesDistances.Length; i++)
            {
                // The rest gap is measured in 2D on local X and Y; Z is ignored.
                bonesDistances[i] = Vector2.Distance(bonesOriginPos[i], bonesOriginPos[i + 1]);
            }
        }

        public void Update()
        {
            WindPosition();
            RemancePosition();
            RotateOnVelocity();
        }

        private void RemancePosition()
        {
            for (int i = 0; i < bonesDistances.Length; i++)
            {
                var boneIdx = i + 1;
                Vector3 posBoneFutur = bones[boneIdx].localPosition;
                float distBonePast = Vector2.Distance(bones[i].localPosition, posBoneFutur);

                // Only stretching is corrected; a bone closer than its rest gap is left where it
                // is.
                if (distBonePast > bonesDistances[i])
                {
                    // The blend factor is the excess length clamped into 0..strechPower. Example:
                    // an excess of 0.5 with 0.99 gives 0.495, moving the bone about halfway toward
                    // its predecessor; an excess of 1 or more gives 0.99. Assigning a Vector2 sets
                    // local Z to 0.
                    bones[boneIdx].localPosition = Vector2.Lerp(posBoneFutur, bones[i].localPosition, Mathf.Lerp(0, strechPower, distBonePast - bonesDistances[i]));
                }
            }
        }
        private void WindPosition()
        {
            for (int i = 1; i < bones.Length; i++)
            {
                // Translate defaults to the bone's own local axes and is scaled by deltaTime. Bone
                // 0 is skipped, so it acts as the anchor.
                bones[i].Translate(windPower * Time.deltaTime);
            }
        }
        //doit etre appelé en Dernier, sinon algo voblo
        void RotateOnVelocity()
        {
            for (int i = 0; i < bonesDistances.Length; i++)
            {
                int boneIdx = i + 1;
                // The rotation looks along the vector from this bone to the one before it.
                Quaternion originRd = Quaternion.LookRotation(bones[i].localPosition - bones[boneIdx].localPosition);
                // rotationAdaptation is read at the bone index, so it needs an entry for every
                // bone after the first. A factor of 0 keeps the rest rotation and 1 fully faces
                // the predecessor.
                bones[boneIdx].localRotation = Quaternion.Lerp(rotationsOriginZ[boneIdx], originRd, rotationAdaptation[boneIdx]);
            }
        }

    }

}
