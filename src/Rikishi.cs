/*
 * Drives an AI wrestler at its opponent in a ring centred on dohyoCenter. Each physics step it
 * heads for the opponent and bends that heading toward the line from the ring centre through the
 * opponent, so it pushes outward. It turns toward the result, and pushes only while the opponent
 * is within dohyoRadius of the centre.
 */
using UnityEngine;

public class Rikishi : MonoBehaviour
{
    public Transform dohyoCenter;

    public Transform opponent;

    public float dohyoRadius;

    public Rigidbody body;

    public float moveForce;

    public float turnSpeed;

    public float centeringScale;

    private void FixedUpdate()
    {
        //Calculate direction toward opponent
        var centerToOpponent = opponent.position - dohyoCenter.position;
        centerToOpponent.y = 0f;

        var toOpponent = (opponent.position - body.position);
        toOpponent.y = 0f;

        var lookFactor = Vector3.Dot(centerToOpponent.normalized, toOpponent.normalized);
        // lookFactor is the cosine between centre-to-opponent and self-to-opponent. At 1 the
        // wrestler is already lined up behind the opponent and gets no correction, 0.5 gives half,
        // 0 (side-on) gives full, and any negative value gives none.
        var centeringFactor = lookFactor < 0f ? 0f : Mathf.InverseLerp(1f, 0f, lookFactor);

        var centerToBody = body.position - dohyoCenter.position;
        centerToBody.y = 0f;


        // This is the vector from the body to its closest point on the centre-opponent line.
        var centeringVector = (Vector3.Project(centerToBody, centerToOpponent) + dohyoCenter.position) - body.position;
        centeringVector.y = 0f;
        centeringVector = centeringVector.normalized * centeringFactor * centeringScale;

        var toTarget = (opponent.position - body.position);
        toTarget.y = 0f;
        toTarget = toTarget.normalized;

        Debug.DrawRay(body.position, toTarget, Color.green, 99f);
        Debug.DrawRay(body.position, centeringVector, Color.red, 99f);

        toTarget = (toTarget + centeringVector).normalized;

        var force = toTarget * moveForce;

        if (force.sqrMagnitude > 0f)
        {
            var angle = Vector3.SignedAngle(body.transform.forward, force, Vector3.up);
            var turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }

        // Once the opponent is outside the ring, the wrestler still turns but stops pushing.
        if(centerToOpponent.sqrMagnitude < dohyoRadius * dohyoRadius)
        {
            body.AddForce(force);
        }
    }
}
