/*
 * Randomizes an object once on Awake: each enabled group scales and rotates the transform,
 * multiplies the Rigidbody2D gravity scale, sets the Animator speed, or mirrors the object on X.
 * Every random value is drawn between its min and max fields. Scale and gravity are multiplied
 * into the existing values rather than replacing them. The nested ChangeRigidbody2DValues holds
 * its own set of Rigidbody2D values with per-property toggles, remembering prior values on apply
 * so they can be put back.
 */
using UnityEngine;
using Magic.Helpers;

public class ChangeTransformRigidbodyRandom : MonoBehaviour {
    [System.Serializable]
    public class ChangeRigidbody2DValues {
        public bool changeMass;
        [ShowOnCondition("changeMass", false)]
        public float mass;
        public float lastMass { get; set; }
        public bool changeLlinearDrag;
        [ShowOnCondition("changeLlinearDrag", false)]
        public float linearDrag;
        public float lastLinearDrag { get; set; }
        public bool changeAngularDrag;
        [ShowOnCondition("changeAngularDrag", false)]
        public float angularDrag;
        public float lastAngularDrag { get; set; }
        public bool changeGravityScale;
        [ShowOnCondition("changeGravityScale", false)]
        public float gravityScale;
        public float lastGravityScale { get; set; }
        public bool changeIsKinematic;
        [ShowOnCondition("changeIsKinematic", false)]
        public bool isKinematic;
        public bool lastIsKinematic { get; set; }
        public bool changeConstraints;
        [ShowOnCondition("changeConstraints", false)]
        public RigidbodyConstraints2D rigidBody2DConstraints;
        public RigidbodyConstraints2D lastRigidBody2DConstraints { get; set; }

        public ChangeRigidbody2DValues() {
        }

        /// <summary>
        /// Copies the toggles, the target values and the remembered previous values.
        /// </summary>
        public ChangeRigidbody2DValues(ChangeRigidbody2DValues copy) {
            changeMass = copy.changeMass;
            mass = copy.mass;
            lastMass = copy.lastMass;
            changeLlinearDrag = copy.changeLlinearDrag;
            linearDrag = copy.linearDrag;
            lastLinearDrag = copy.lastLinearDrag;
            changeAngularDrag = copy.changeAngularDrag;
            angularDrag = copy.angularDrag;
            lastAngularDrag = copy.lastAngularDrag;
            changeGravityScale = copy.changeGravityScale;
            gravityScale = copy.gravityScale;
            lastGravityScale = copy.lastGravityScale;
            changeIsKinematic = copy.changeIsKinematic;
            isKinematic = copy.isKinematic;
            lastIsKinematic = copy.lastIsKinematic;
            changeConstraints = copy.changeConstraints;
            rigidBody2DConstraints = copy.rigidBody2DConstraints;
            lastRigidBody2DConstraints = copy.lastRigidBody2DConstraints;
        }

        /// <summary>
        /// Saves each toggled property's current value before overwriting it. Applying twice
        /// without reverting replaces the saved values with the first applied ones.
        /// </summary>
        public void ApplyChanges(Rigidbody2D rigidbody) {
            if(changeMass) {
                lastMass = rigidbody.mass;
                rigidbody.mass = mass;
            }
            if(changeLlinearDrag) {
                lastLinearDrag = rigidbody.drag;
                rigidbody.drag = linearDrag;
            }
            if(changeAngularDrag) {
                lastAngularDrag = rigidbody.angularDrag;
                rigidbody.angularDrag = angularDrag;
            }
            if(changeGravityScale) {
                lastGravityScale = rigidbody.gravityScale;
                rigidbody.gravityScale = gravityScale;
            }
            if(changeIsKinematic) {
                lastIsKinematic = rigidbody.isKinematic;
                rigidbody.isKinematic = isKinematic;
            }
            if(changeConstraints) {
                lastRigidBody2DConstraints = rigidbody.constraints;
                rigidbody.constraints = rigidBody2DConstraints;
            }
        }

        /// <summary>
        /// Restores only the toggled properties from the values saved by the last ApplyChanges.
        /// Before any apply, the saved values are their defaults: 0, false, or no constraints.
        /// </summary>
        public void RevertLastChanges(Rigidbody2D rigidbody) {
            if(changeMass) {
                rigidbody.mass = lastMass;
            }
            if(changeLlinearDrag) {
                rigidbody.drag = lastLinearDrag;
            }
            if(changeAngularDrag) {
                rigidbody.angularDrag = lastAngularDrag;
            }
            if(changeGravityScale) {
                rigidbody.gravityScale = lastGravityScale;
            }
            if(changeIsKinematic) {
                rigidbody.isKinematic = lastIsKinematic;
            }
            if(changeConstraints) {
                rigidbody.constraints = lastRigidBody2DConstraints;
            }
        }
    }

    /// <summary>
    /// Rotation range is in degrees about Z, and the scale range is a uniform multiplier; the
    /// default range of 1 to 1 leaves scale unchanged.
    /// </summary>
    public bool changeTransform;
    [ShowOnCondition("changeTransform", false)]
    public float minRotation;
    [ShowOnCondition("changeTransform", false)]
    public float maxRotation;
    [ShowOnCondition("changeTransform", false)]
    public float minScaleRatio = 1;
    [ShowOnCondition("changeTransform", false)]
    public float maxScaleRatio = 1;

    /// <summary>
    /// Multiplier range for the gravity scale: for example, gravity 2 with a range of 0.5 to 1.5
    /// ends between 1 and 3.
    /// </summary>
    public bool changeRigidbody;
    [ShowOnCondition("changeRigidbody", false)]
    public float minGravityRatio = 1;
    [ShowOnCondition("changeRigidbody", false)]
    public float maxGravityRatio = 1;

    /// <summary>
    /// Absolute speed range, assigned rather than multiplied.
    /// </summary>
    public bool changeAnimator;
    [ShowOnCondition("changeAnimator", false)]
    public float minAnimatorSpeed = 1;
    [ShowOnCondition("changeAnimator", false)]
    public float maxAnimatorSpeed = 1;
    public bool randomFlip;

    private Rigidbody2D myRigid;

    private void Awake() {
        if(changeTransform) {
            // Multiplies all three axes by one factor, keeping proportions: for example, (2,1,1)
            // with factor 1.5 becomes (3,1.5,1.5).
            this.transform.localScale *= Random.Range(minScaleRatio, maxScaleRatio);
            // Adds the random Z rotation on top of the existing local rotation.
            this.transform.localRotation *= Quaternion.Euler(0, 0, Random.Range(minRotation, maxRotation));
        }
        if(changeRigidbody) {
            myRigid = GetComponent<Rigidbody2D>();
            // Skipped silently when there is no Rigidbody2D.
            if(myRigid) {
                myRigid.gravityScale *= Random.Range(minGravityRatio, maxGravityRatio);
            }
        }
        if(changeAnimator) {
            Animator a = GetComponent<Animator>();
            if(a) {
                a.speed = Random.Range(minAnimatorSpeed, maxAnimatorSpeed);
            }
        }
        if(randomFlip) {
            // Half the time, negates local X scale after any random scaling above, mirroring the
            // object horizontally.
            if(Random.value < 0.5f) {
                transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y, transform.localScale.z);
            }
        }
    }
}
