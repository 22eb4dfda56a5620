/*
 * Lets a foliage object bounce and then spring back toward its rest orientation within a small
 * angle. Start sets the angle limit from the parent Planet's radius. ApplyAngle pushes the
 * rotation toward an added rotation, capped at that limit. Each FixedUpdate clamps the rotation,
 * springs and damps it through velocity, and then publishes a matrix to all shaders.
 */
using UnityEngine;

public class FoliageBouncer : MonoBehaviour {
    public float maxAngle;

    // directional based velocity
    public Quaternion velocity = Quaternion.identity;
    public float spring = 0.4f;
    public float dampening = 2f;

    void Start() {
        // The limit shrinks as the planet grows; a radius of 100 gives 0.1 degrees per step.
        maxAngle = 10f / GetComponentInParent<Planet>().radius;
        print("Max bounce angle = " + maxAngle);
    }

    void DebugDraw() {
        Debug.DrawLine(transform.position - transform.right * 10f, transform.position + transform.right * 10f, Color.red);
        Debug.DrawLine(transform.position - transform.up * 10f, transform.position + transform.up * 10f, Color.green);
        Debug.DrawLine(transform.position - transform.forward * 10f, transform.position + transform.forward * 10f, Color.blue);
    }

    public void ApplyAngle(Quaternion inQuat) {
        transform.rotation = Quaternion.RotateTowards(transform.rotation, transform.rotation * inQuat, maxAngle);
    }

    void FixedUpdate() {
        // Keeps the local rotation within maxAngle degrees of identity.
        transform.localRotation = Quaternion.RotateTowards(Quaternion.identity, transform.localRotation, maxAngle);

        // spring to identity
        var localQuat = Quaternion.Inverse(transform.localRotation);
        // Velocity moves 10% toward the inverse of the current tilt, then decays 1% toward
        // identity once it has been applied.
        velocity = Quaternion.Slerp(velocity, localQuat, 0.1f);
        transform.localRotation *= velocity;
        velocity = Quaternion.Slerp(velocity, Quaternion.identity, 0.01f);

        // This is a global shader value, so with several bouncers the one that runs last in a step
        // decides it.
        Shader.SetGlobalMatrix("_FoliageL2W", transform.localToWorldMatrix * transform.parent.worldToLocalMatrix);
    }
}
