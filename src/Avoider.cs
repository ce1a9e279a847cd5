/*
 * Pushes a physics body away from avoidTarget once it comes within avoidRange, unless another
 * registered avoider lies ahead within approachAngle and approachRange, in which case it heads
 * toward that one instead. Each instance joins CrowdManager's shared avoiders list on Start and
 * leaves it on destroy or after a handshake, and also registers its body with the target's
 * HandShakeReady when there is one.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Avoider : MonoBehaviour
{
    public Transform avoidTarget;
    public float avoidRange;
    public float approachRange;
    public float approachAngle;
    public Rigidbody body;
    public float moveForce;
    public float turnSpeed;

    private void Start()
    {
        HandShakeReady ready = avoidTarget.GetComponentInParent<HandShakeReady>();
        if (ready != null) ready.AddShakeTarget(body.transform);
        CrowdManager.Instance.avoiders.Add(this);
        // After a handshake the body is taken off the target's shake list and out of the shared
        // list, so other avoiders stop steering toward it.
        GetComponent<HandShaker>().OnHandShake += () =>
        {
            HandShakeReady shakeReady = avoidTarget.GetComponentInParent<HandShakeReady>();
            if (shakeReady != null)
            {
                shakeReady.RemoveShakeTarget(body.transform);
                CrowdManager.Instance.avoiders.Remove(this);
            }
        };
    }

    private void FixedUpdate()
    {
        Vector3 dir = Vector3.zero;

        if ((avoidTarget.position - body.position).sqrMagnitude < avoidRange * avoidRange)
        {
            // The first match in list order is taken, not the nearest one.
            Avoider closerAvoider = CrowdManager.Instance.avoiders.FirstOrDefault(a => a != this && Vector3.Angle(a.body.position - body.position, body.transform.forward) <= approachAngle && Vector3.Distance(a.body.position, body.position) < approachRange);
            dir = closerAvoider != null ? (closerAvoider.body.position - body.position).normalized : (body.position - avoidTarget.position).normalized;
        }
        Vector3 velocity = dir * moveForce;
        body.AddForce(velocity);

        if (velocity.sqrMagnitude > 0f)
        {
            float angle = Vector3.SignedAngle(body.transform.forward, velocity, Vector3.up);
            // Turning is capped at turnSpeed degrees per second, so a 90 degree change with
            // turnSpeed 180 takes half a second of steps.
            float turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }
    }

    private void OnDestroy()
    {
        CrowdManager.Instance.avoiders.Remove(this);
    }
}
