/*
 * Slides the camera along x toward the target's x plus anticipation, holding y and z.
 */
using UnityEngine;

public class CorridorCamera : MonoBehaviour
{
    public Transform target;
    public float targetX;
    public float lerpSpeed;
    public float anticipation;

    private void FixedUpdate()
    {
        // The goal stays between the current x and targetX, so with targetX ahead the camera never
        // moves back and stops at targetX.
        float clampedX = Mathf.Clamp(target.position.x + anticipation, transform.position.x, this.targetX);
        Vector3 pos = transform.position;
        pos.x = clampedX;
        transform.position = Vector3.Lerp(transform.position, pos, Time.deltaTime * lerpSpeed);
    }
}
