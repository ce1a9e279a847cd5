/*
 * Keeps the camera trailing a target with smoothing, holding the view offset it had at start and
 * leading a little in the direction the target faces.
 */
using UnityEngine;

public class FollowCam : MonoBehaviour
{
    public Transform target;
    Vector3 offset;
    public float smoothTime;
    Vector3 velocity;

    public float anticipation;

    void Start()
    {
        Plane plane = new Plane(Vector3.up, target.position);
        Ray ray = new Ray(transform.position, transform.forward);
        float distance = 0;
        // If the view ray never meets the horizontal plane at the target's height, offset stays
        // zero and the camera heads for the target itself.
        if (plane.Raycast(ray, out distance))
        {
            Vector3 baseTarget = ray.GetPoint(distance);
            offset = transform.position - baseTarget;
        }
    }

    void FixedUpdate()
    {
        Vector3 movementOffset = target.forward * anticipation;

        transform.position = Vector3.SmoothDamp(
            transform.position,
            target.position + movementOffset + offset,
            ref velocity,
            smoothTime
        );
    }
}
