/*
 * Drives one character's handshake with a player-controlled target. Before a shake, each frame it
 * swings its hand toward a ready pose when the target is close and ahead, turns the body toward
 * the target, and starts ShakeHand once both face each other within range. ShakeHand freezes the
 * player, brings both hands to a meeting point, and pumps them for handShakeTime. It then fires
 * the finish event, unfreezes the player and returns the hand to idle. A static field shares the
 * first assigned target with later instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HandShakeMan : MonoBehaviour
{
    /// <summary>
    /// The first instance that has a handShakeTarget stores it here, and every later instance's
    /// Start replaces its own target with this one.
    /// </summary>
    static Transform staticTarget;

    public Vector3 handOffset;
    public Transform body;
    public Transform handBone;
    public Transform handTarget;
    public Transform offhandTarget;
    public Transform handIdle;
    public Transform offhandIdle;
    public Transform handShakeReady;

    public float handShakeReadyRange;
    public float handShakeRange;
    public float maxAngle;
    public float maxTurnAngle;
    public float turnSpeed;

    public Transform handShakeTarget;
    public Transform handShakeTargetHandTarget;
    public Transform handShakeTargetHandBone;
    public float handReadyTime;
    public float handShakeTime;
    public float handShakeSmoothTime;
    public float handShakeSpeed;
    public float handShakeHeight;

    public UnityEvent onHandShakeStarted;
    public UnityEvent onHandShakeFinished;
    public KeyboardController playerController;

    public bool skipClap;
    public float distance;

    Vector3 handVelocity;
    Vector3 targetHandVelocity;
    public bool shaking;

    void Start()
    {
        if (staticTarget != null)
        {
            handShakeTarget = staticTarget;

            playerController = handShakeTarget.GetComponentInParent<KeyboardController>();
            HandReferences r = handShakeTarget.GetComponentInParent<HandReferences>();
            handShakeTargetHandTarget = r.handTarget;
            handShakeTargetHandBone = r.handBone;
        }
        else if (handShakeTarget != null)
        {
            staticTarget = handShakeTarget;
        }

        // Registering this body lets the target's HandShakeReady raise the player's hand toward
        // this character. RemoveReadyTarget takes it out again after the shake or on destroy.
        HandShakeReady handShakeReadyMan = handShakeTarget.GetComponentInParent<HandShakeReady>();
        if (handShakeReadyMan != null) handShakeReadyMan.AddShakeTarget(body);
    }

    void Update()
    {
        if (!shaking)
        {
            distance = Vector3.Distance(handShakeTarget.position, body.transform.position);
            float angle = Vector3.Angle(
                handShakeTarget.position - body.position,
                body.transform.forward
            );
            float signedAngle = Vector3.SignedAngle(
                handShakeTarget.position - body.position,
                body.transform.forward,
                Vector3.up
            );

            Vector3 targetPos = Vector3.zero;
            // Turns the ready pose's local position about the up axis by the negated signed angle,
            // so the offered hand swings toward the target. For example, a target 30° to the right
            // gives signedAngle −30 and a +30° turn.
            Vector3 readyPos = handShakeReady.transform.parent.TransformPoint(Quaternion.AngleAxis(-signedAngle, Vector3.up) *
                handShakeReady.localPosition);
            Vector3 avoidPos = handIdle.position;
            if (angle <= maxAngle && distance <= handShakeReadyRange)
            {
                targetPos = readyPos;
            }
            else
            {
                targetPos = avoidPos;
            }
            // TransformDirection rotates handOffset into the hand bone's axes and ignores scale.
            targetPos += handBone.TransformDirection(handOffset);
            handTarget.position = Vector3.SmoothDamp(handTarget.position, targetPos, ref handVelocity, handReadyTime);
            offhandTarget.position = offhandIdle.position;

            float facingAngle = Vector3.Angle(
                -handShakeTarget.forward,
                body.transform.forward
            );
            // Needs both facing each other within maxAngle: facingAngle compares this forward with
            // the target's reversed forward.
            if (angle <= maxAngle && facingAngle <= maxAngle && distance <= handShakeRange)
            {
                shaking = true;
                // The player stays frozen until ShakeHand unfreezes it. shaking is never cleared,
                // so this approach logic stops for good after the first shake.
                playerController.freeze = true;
                StartCoroutine(ShakeHand());
            }

            // Turning happens only outside maxTurnAngle, which leaves a dead zone. Each frame the
            // forward is lerped toward the flattened target direction by turnSpeed·deltaTime; for
            // example, 2 at 60 fps moves it about 3% of the way.
            if (angle > maxTurnAngle)
            {
                Vector3 targetDirection = handShakeTarget.position - body.transform.position;
                targetDirection.y = 0;
                targetDirection = targetDirection.normalized;

                Vector3 newDirection = Vector3.Lerp(body.transform.forward, targetDirection, turnSpeed * Time.deltaTime);
                body.transform.rotation = Quaternion.LookRotation(newDirection);
            }
        }

        Debug.DrawRay(body.position, handBone.TransformDirection(handOffset), Color.green);
    }

    IEnumerator ShakeHand()
    {
        HandShakeReady handShakeReadyMan = handShakeTarget.GetComponentInParent<HandShakeReady>();
        // Disabling the target's HandShakeReady stops it from steering the player's hand, which
        // this coroutine drives instead.
        if (handShakeReadyMan != null) handShakeReadyMan.enabled = false;

        float distance = Vector3.Distance(handTarget.position, handShakeTargetHandTarget.position);

        Vector3 handShakeTargetLocal = handShakeTargetHandTarget.localPosition;

        if (onHandShakeStarted != null) onHandShakeStarted.Invoke();

        // Phase one eases both hand targets toward the midpoint between the bodies at the ready
        // height. The distance check removes handOffset first, so it tracks the meeting points
        // rather than the offset targets.
        while (distance > 0.2f)
        {
            Vector3 middle = (body.position + handShakeTarget.position) / 2;
            middle.y = handShakeReady.position.y;

            Vector3 targetPos = middle + handBone.TransformDirection(handOffset);
            handTarget.position = Vector3.SmoothDamp(handTarget.position, targetPos, ref handVelocity,
                handShakeSmoothTime);

            Vector3 targetPosHand = middle + handShakeTargetHandBone.TransformDirection(handOffset);
            handShakeTargetHandTarget.position = Vector3.SmoothDamp(handShakeTargetHandTarget.position, targetPosHand, ref targetHandVelocity,
                handShakeSmoothTime);

            yield return null;

            distance = Vector3.Distance(
                handTarget.position - handBone.TransformDirection(handOffset), 
                handShakeTargetHandTarget.position - handShakeTargetHandBone.TransformDirection(handOffset));
        }

        float startTime = Time.time;
        float lastSin = 0;
        bool increasing = true;
        // Phase two moves the meeting point along a sine wave of amplitude handShakeHeight around
        // the ready height for handShakeTime seconds.
        while (Time.time - startTime < handShakeTime)
        {
            Vector3 middle = (body.position + handShakeTarget.position) / 2;

            float sin = Mathf.Sin((Time.time - startTime) * handShakeSpeed);

            // increasing flips whenever sin changes direction. A sound plays at each zero
            // crossing: "up" when sin turns positive and "down" when it turns negative. For
            // example, handShakeSpeed 10 gives a crossing every π/10 ≈ 0.31 s.
            if (increasing && sin < lastSin || !increasing && sin > lastSin) increasing = !increasing;

            if (increasing && lastSin <= 0 && sin > 0 || !increasing && lastSin > 0 && sin <= 0)
                FMODUnity.RuntimeManager.PlayOneShot(increasing ? "event:/Character/jacketFastUp" : "event:/Character/jacketFastDown", body.position);

            lastSin = sin;

            middle.y = handShakeReady.position.y + sin * handShakeHeight;

            Vector3 targetPos = middle + handBone.TransformDirection(handOffset);
            handTarget.position = Vector3.SmoothDamp(handTarget.position, targetPos, ref handVelocity,
                handShakeSmoothTime);

            Vector3 targetPosHand = middle + handShakeTargetHandBone.TransformDirection(handOffset);
            handShakeTargetHandTarget.position = Vector3.SmoothDamp(handShakeTargetHandTarget.position, targetPosHand, ref targetHandVelocity,
                handShakeSmoothTime);

            yield return null;
        }

        if (onHandShakeFinished != null) onHandShakeFinished.Invoke();
        // Phase three unregisters this body and re-enables the target's HandShakeReady, then
        // unfreezes the player. It eases this hand back to handIdle until it is within 0.05 and
        // snaps it there.
        RemoveReadyTarget();
        if (handShakeReadyMan != null) handShakeReadyMan.enabled = true;

        playerController.freeze = false;

        float handShakeTargetHandDistance = Vector3.Distance(handShakeTargetHandTarget.localPosition, handShakeTargetLocal);

        float handIdleDistance = Vector3.Distance(handTarget.position, handIdle.position);

        while (handIdleDistance > 0.05f)
        {
            handTarget.position = Vector3.SmoothDamp(handTarget.position, handIdle.position, ref handVelocity,
                handShakeSmoothTime);

            handIdleDistance = Vector3.Distance(handTarget.position, handIdle.position);
            yield return null;
        }

        handTarget.position = handIdle.position;
    }

    void OnDestroy()
    {
        RemoveReadyTarget();
    }

    /// <summary>
    /// Looks up HandShakeReady from the target on each call, so the same path serves OnDestroy and
    /// the end of the shake. Removing a body that is already gone leaves the list unchanged.
    /// </summary>
    void RemoveReadyTarget()
    {
        HandShakeReady handShakeReadyMan = handShakeTarget.GetComponentInParent<HandShakeReady>();
        if (handShakeReadyMan != null) {
            handShakeReadyMan.RemoveShakeTarget(body);
            Debug.Log("REMOVED READY");
        } else {
            Debug.Log("NO READY");
        }
    }
}
