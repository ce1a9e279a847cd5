/*
 * Pairs crowd members for handshakes through the shared CrowdManager list. In FixedUpdate, an idle
 * member with no partner claims the nearest free member within approachRange, and each points
 * approaching at the other. Each then pushes toward its partner with a force that fades to zero at
 * handShakeRange, turns to face it and raises its hand. When the facing and range checks pass,
 * both are marked shaking and the detecting member runs ShakeHand for both hands while the other
 * only brakes. Update orients the hand target every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HandShaker : MonoBehaviour
{
    public MonoBehaviour mover;

    public float approachRange;

    public float moveForce;

    public float stopForce;
    public float maxStopForce;

    public Vector3 handOffset;
    public Rigidbody body;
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

    public float handReadyTime;

    public float handShakeSmoothTime;
    public float handShakeSpeed;
    public float handShakeHeight;

    public float distance;

    Vector3 handVelocity;
    Vector3 targetHandVelocity;
    public bool shaking;

    /// <summary>
    /// Both sides set this at once, so a third member cannot pick either of them.
    /// </summary>
    public HandShaker approaching;

    /// <summary>
    /// Invoked when a shake starts, for this member and for its partner.
    /// </summary>
    public System.Action OnHandShake;

    void Start()
    {
        CrowdManager.Instance.handShakers.Add(this);
    }

    void Update()
    {
        if (!shaking)
        {
            // The vector from the hand bone to its parent serves as the arm axis. The hand's up is
            // that axis turned 90° about the body's right, and its forward is the cross product of
            // the two.
            Vector3 bodyRight = handBone.parent.position - handBone.position;
            Vector3 forwardAlignment = Quaternion.AngleAxis(90, body.transform.right) * bodyRight;
            Vector3 normalAlignment = Vector3.Cross(bodyRight, forwardAlignment);
            handTarget.rotation = Quaternion.LookRotation(normalAlignment, forwardAlignment);
        }
        else
        {

            Vector3 bodyRight = handBone.parent.position - handBone.position;
            Vector3 approachDir = approaching.body.position - body.position;
            // While shaking, the turn is about a horizontal axis perpendicular to the line between
            // the partners, and the result is flattened onto that axis's plane. The hand's
            // orientation therefore follows the line to the partner rather than this body's right.
            Vector3 bodyRightOnApproach = Quaternion.AngleAxis(90, Vector3.up) * approachDir;
            Vector3 forwardAlignment = Quaternion.AngleAxis(90, bodyRightOnApproach) * bodyRight;
            forwardAlignment = Vector3.ProjectOnPlane(forwardAlignment, bodyRightOnApproach);
            Vector3 normalAlignment = Vector3.Cross(bodyRight, forwardAlignment);
            handTarget.rotation = Quaternion.LookRotation(normalAlignment, forwardAlignment);
        }
    }

    void FixedUpdate()
    {
        float speed = body.velocity.magnitude;

        if (!shaking && approaching == null)
        {
            // Only members that are free, unpaired and within approachRange qualify, and the
            // closest one wins. Pairing is symmetric, so the partner's own FixedUpdate also runs
            // the approach branch below.
            HandShaker newApproaching = CrowdManager.Instance.handShakers
                .Where(
                    h => 
                    h != this 
                    && !h.shaking 
                    && h.approaching == null 
                    && Vector3.Distance(body.position, h.body.position) < approachRange)
                .OrderBy(h => Vector3.Distance(body.position, h.body.position)).FirstOrDefault();

            if (newApproaching != null) {
                approaching = newApproaching;
                newApproaching.approaching = this;
            }
        }

        if (!shaking && approaching != null)
        {
            distance = Vector3.Distance(approaching.body.position, body.position);
            float angle = Vector3.Angle(
                 approaching.body.position - body.position,
                body.transform.forward
            );
            float signedAngle = Vector3.SignedAngle(
                approaching.body.position - body.position,
                body.transform.forward,
                Vector3.up
            );

            Vector3 targetPos = Vector3.zero;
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

            // TransformVector applies the hand bone's rotation and scale to handOffset.
            targetPos += handBone.TransformVector(handOffset);
            handTarget.position = Vector3.SmoothDamp(handTarget.position, targetPos, ref handVelocity, handReadyTime);
            offhandTarget.position = offhandIdle.position;


            float facingAngle = Vector3.Angle(
                -approaching.body.transform.forward,
                body.transform.forward
            );
            if (angle <= maxAngle && facingAngle <= maxAngle && distance <= handShakeRange)
            {
                // Only this member starts the coroutine; the partner sees shaking set and takes
                // the braking branch. This member leaves the list so later searches skip it, and
                // the partner stays listed but is skipped because it is shaking.
                shaking = true;
                approaching.shaking = true;
                CrowdManager.Instance.handShakers.Remove(this);

                StartCoroutine(ShakeHand());
            }

            if (angle > maxTurnAngle)
            {
                Vector3 targetDirection = approaching.body.position - body.transform.position;
                targetDirection.y = 0;
                targetDirection = targetDirection.normalized;

                Vector3 newDirection = Vector3.Lerp(body.transform.forward, targetDirection, turnSpeed * Time.deltaTime);
                body.transform.rotation = Quaternion.LookRotation(newDirection);
            }


            if (distance > handShakeRange)
            {
                // The force fades linearly with distance. For example, approachRange 5,
                // handShakeRange 1 and distance 3 give InverseLerp 0.5, so half of moveForce
                // applies. Dividing the offset by distance turns it into a unit direction.
                float newMoveForce = Mathf.Lerp(moveForce, 0, Mathf.InverseLerp(approachRange, handShakeRange, distance));
                body.AddForce((approaching.body.position - body.position) / distance * newMoveForce);
            }
            else if (speed > 0)
            {
                // Braking opposes velocity with a force of stopForce × speed, capped at
                // maxStopForce. For example, stopForce 4 at speed 2 gives 8 unless the cap is
                // lower. The speed > 0 test keeps the division by speed from dividing by zero.
                float newStopForce = Mathf.Min(stopForce * speed, maxStopForce);
                var resultStopForce = -(body.velocity / speed) * newStopForce;
                body.AddForce(resultStopForce);
            }

            // The mover is disabled from the first frame of the approach, and this class never
            // enables it again.
            mover.enabled = false;
        }
        else if (shaking && speed > 0)
        {
            float newStopForce = Mathf.Min(stopForce * speed, maxStopForce);
            var resultStopForce = -(body.velocity / speed) * newStopForce;
            body.AddForce(resultStopForce);
        }
    }

    IEnumerator ShakeHand()
    {
        Transform approachingHandTarget = approaching.handTarget;
        Transform approachingHandBone = approaching.handBone;

        float distance = Vector3.Distance(handTarget.position, approachingHandTarget.position);

        if (OnHandShake != null) OnHandShake();

        // GetComponentInParent also searches the partner's own object, so this normally reaches
        // the partner itself.
        HandShaker shaker = approaching.GetComponentInParent<HandShaker>();
        if (shaker != null && shaker.OnHandShake != null) shaker.OnHandShake();

        FMODUnity.RuntimeManager.PlayOneShot("event:/Character/clap", body.position);

        // The hands converge until their meeting points are within 0.1 of each other.
        while (distance > 0.1f)
        {
            Vector3 middle = (body.position + approaching.body.position) / 2;
            middle.y = handShakeReady.position.y;

            Vector3 targetPos = middle + handBone.TransformVector(handOffset);
            handTarget.position = Vector3.SmoothDamp(handTarget.position, targetPos, ref handVelocity,
                handShakeSmoothTime);

            Vector3 targetPosHand = middle + approachingHandBone.TransformVector(handOffset);
            approachingHandTarget.position = Vector3.SmoothDamp(approachingHandTarget.position, targetPosHand, ref targetHandVelocity,
                handShakeSmoothTime);

            yield return null;

            distance = Vector3.Distance(
                handTarget.position - handBone.TransformVector(handOffset),
                approachingHandTarget.position - approachingHandBone.TransformVector(handOffset));
        }

        float startTime = Time.time;
        float lastSin = 0;
        bool increasing = true;
        // This loop has no exit condition, so both hands keep bobbing at the bodies' midpoint for
        // as long as the coroutine runs. Unlike the first phase, positions are set directly each
        // frame without smoothing.
        while (true)
        {
            Vector3 middle = (body.position + approaching.body.position) / 2;

            float sin = Mathf.Sin((Time.time - startTime) * handShakeSpeed);

            if (increasing && sin < lastSin || !increasing && sin > lastSin) increasing = !increasing;

            if (increasing && lastSin <= 0 && sin > 0 || !increasing && lastSin > 0 && sin <= 0)
                FMODUnity.RuntimeManager.PlayOneShot(increasing ? "event:/Character/jacketFastUp" : "event:/Character/jacketFastDown", body.position);

            lastSin = sin;

            middle.y = handShakeReady.position.y + sin * handShakeHeight;

            Vector3 targetPos = middle + handTarget.TransformVector(handOffset);
            Debug.DrawLine(middle, targetPos, Color.green);
            handTarget.position = targetPos;

            Vector3 targetPosHand = middle + approachingHandTarget.TransformVector(handOffset);
            approachingHandTarget.position = targetPosHand;

            yield return null;
        }
    }

    void OnDestroy()
    {
        CrowdManager.Instance.handShakers.Remove(this);
    }
}
