/*
 * Pushes the rigidbody along its own forward axis with a constant force on every physics step.
 */
using UnityEngine;

public class ForwardController : MonoBehaviour
{
    public Rigidbody body;
    public float moveForce;

    void FixedUpdate()
    {
        body.AddForce(body.transform.forward * moveForce);
    }
}
