/*
 * Walks a body toward center until it comes within radius, then, once it is outside that radius
 * again, moves straight away from center for good. Turning toward the movement is capped at
 * turnSpeed degrees per second.
 */
using UnityEngine;

public class CenterMan : MonoBehaviour
{
    public Rigidbody body;
    public float moveForce;
    public float turnSpeed;
    public Transform center;
    public float radius;
    private bool hasEntered;
    private bool leaving;

    private void FixedUpdate()
    {
        Vector3 toCenter = leaving ? body.position - center.position : center.position - body.position;
        toCenter.y = 0f;
        Vector3 velocity = toCenter.normalized * moveForce;
        body.AddForce(velocity);

        if (velocity.sqrMagnitude > 0f)
        {
            float angle = Vector3.SignedAngle(body.transform.forward, velocity, Vector3.up);
            float turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }

        float sqrMagnitude = toCenter.sqrMagnitude;

        if (!hasEntered && sqrMagnitude < radius * radius)
        {
            hasEntered = true;
        }

        // leaving is never reset, and it flips toCenter, so once set the body keeps heading
        // outward.
        if (hasEntered && sqrMagnitude > radius * radius)
        {
            leaving = true;
        }
    }
}
