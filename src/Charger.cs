/*
 * Pushes a body along a fixed direction and destroys it once it leaves the minZ to maxZ band; once
 * lookAt is set it stops pushing and only turns toward that target.
 */
using UnityEngine;

public class Charger : MonoBehaviour
{
    public Rigidbody body;
    public float moveForce;
    public float turnSpeed;
    public Vector3 direction;
    public float minZ;
    public float maxZ;

    public Transform lookAt;

    public float startTime;

    private void Start()
    {
        startTime = Time.time;
    }

    private void FixedUpdate()
    {
        if (lookAt == null)
        {
            body.AddForce(direction * moveForce);

            // This check runs only while charging, so a charger with a lookAt target is never
            // destroyed here.
            if (body.position.z > maxZ || body.position.z < minZ)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            Vector3 toTarget = lookAt.position - body.position;
            toTarget.y = 0f;

            float angle = Vector3.SignedAngle(body.transform.forward, toTarget, Vector3.up);
            float turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }
    }
}
