/*
 * Animates two feet procedurally. leftTarget and rightTarget stay planted at floorHeight until a
 * step is triggered, and only one of them moves at a time. FixedUpdate keeps a 10-sample average
 * of each leg root's velocity, and GetTargetPosition uses it to place the foot ahead of the root.
 * Update picks which foot steps, moves it there along a raised path, bobs bodyTarget with it, and
 * plays a footstep on landing. Teleport moves the body, then re-plants both feet and clears the
 * velocity history.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using CalreFen;
using UnityEngine;

public class LegIK : MonoBehaviour
{
    public bool debugRays;
    public Rigidbody body;
    public StudioEventEmitter footstepEmitter;
    public float audioPriority;

    public Transform bodyTarget;
    public Transform leftTarget;
    public Transform rightTarget;

    public Transform leftRoot;
    public Transform rightRoot;

    public float floorHeight;

    public float legLength;

    public float minStepDistance;

    public float minDoubleStepDistance;

    public float maxStepRadius;

    public float stepVelocityScale;

    public float minStepSpeed;

    public float velocityFactor;

    public float stepHeightDistance;

    public float stepHeight;

    public float bodyStepHeightScale;

    public float maxFootTwistAngle;

    public Vector3 targetPosition;

    public Vector3 targetForwardLeft;
    public Vector3 targetForwardRight;

    /// <summary>
    /// Null while both feet are planted; otherwise the foot target being moved.
    /// </summary>
    private Transform steppingLegTarget;

    /// <summary>
    /// Used to alternate feet and to apply the minDoubleStepDistance threshold to a foot stepping
    /// twice in a row.
    /// </summary>
    private Transform lastSteppedLeg;

    private Vector3 lastLeftPosition;
    private Vector3 lastRightPosition;
    private Vector3 averageVelocityLeft;
    private Vector3 averageVelocityRight;

    private Vector3 stepStartPosition;

    private float bodyTargetLocalHeight;

    [Header("Hands")]
    public Rigidbody leftHand;
    public Rigidbody rightHand;
    public float handSwingForce;

    private Quaternion leftFootLocalRotation;
    private Quaternion rightFootLocalRotation;

    private float stepSpeed;

  

    // Start is called before the first frame update
    private void Start()
    {
        // Rest height of bodyTarget; the step bob is added to it and removed on landing.
        bodyTargetLocalHeight = bodyTarget.localPosition.y;
        lastLeftPosition = leftRoot.position;
        lastRightPosition = rightRoot.position;
        // Each foot's rotation relative to the body, re-applied whenever the body turns so the
        // foot keeps that offset.
        leftFootLocalRotation = Quaternion.Inverse(body.transform.rotation) * leftTarget.rotation;
        rightFootLocalRotation = Quaternion.Inverse(body.transform.rotation) * rightTarget.rotation;

        leftTarget.position = leftTarget.position.withY(floorHeight);
        rightTarget.position = rightTarget.position.withY(floorHeight);
    }


    

    // Update is called once per frame
    private void Update()
    {
        // New steps are chosen only while no foot is mid-step.
        if(steppingLegTarget == null)
        {
            var leftTargetForward = Vector3.ProjectOnPlane(leftTarget.rotation * targetForwardLeft, Vector3.up);
            var leftAngleDeviation = Vector3.Angle(body.transform.forward, leftTargetForward);
            var fromBodyToTargetLeft = Vector3.ProjectOnPlane(leftTarget.position - body.position, Vector3.up);
            var defaultToTargetPositionLeft = GetTargetPosition(leftRoot.position, averageVelocityLeft);

            // && binds tighter than ||, so a foot steps in three cases. One: it is twisted more
            // than maxFootTwistAngle from the body's facing. Two: it is both over 60 degrees off
            // the body's forward and at least legLength from its root. Three: it is far from its
            // predicted spot, where the limit is minDoubleStepDistance if this foot stepped last
            // and minStepDistance otherwise.
            var shouldStepLeft = leftAngleDeviation > maxFootTwistAngle ||
                Vector3.Angle(fromBodyToTargetLeft, body.transform.forward) > 60f && Vector3.Distance(leftTarget.position, leftRoot.position) >= legLength ||
                Vector3.Distance(leftTarget.position, defaultToTargetPositionLeft) >= (lastSteppedLeg != leftTarget ? minStepDistance : minDoubleStepDistance);

            var rightTargetForward = Vector3.ProjectOnPlane(rightTarget.rotation * targetForwardRight, Vector3.up);
            var rightAngleDeviation = Vector3.Angle(body.transform.forward, rightTargetForward);
            var fromBodyToTargetRight = Vector3.ProjectOnPlane(rightTarget.position - body.position, Vector3.up);
            var defaultToTargetPositionRight = GetTargetPosition(rightRoot.position, averageVelocityRight);

            var shouldStepRight = rightAngleDeviation > maxFootTwistAngle ||
                Vector3.Angle(fromBodyToTargetRight, body.transform.forward) > 60f && Vector3.Distance(rightTarget.position, rightRoot.position) >= legLength ||
                Vector3.Distance(rightTarget.position, defaultToTargetPositionRight) >= (lastSteppedLeg != rightTarget ? minStepDistance : minDoubleStepDistance); 

            if(shouldStepLeft)
            {
                // When both feet want to step, the one that did not step last goes; with no
                // earlier step the left foot goes first.
                if(!shouldStepRight || lastSteppedLeg != leftTarget)
                {
                    var color = Color.red;

                    if (leftAngleDeviation > maxFootTwistAngle) color = Color.blue;
                    if (Vector3.Angle(body.transform.forward, fromBodyToTargetLeft) > 60f && Vector3.Distance(leftTarget.position, leftRoot.position) >= legLength) color = Color.green;

                    if(debugRays) Debug.DrawRay(leftTarget.position, Vector3.up, color, 99f);

                    steppingLegTarget = leftTarget;
                    stepStartPosition = leftTarget.position;
                }

                
            }
            if(shouldStepRight && steppingLegTarget == null)
            {
                if (!shouldStepLeft || lastSteppedLeg != rightTarget)
                {
                    steppingLegTarget = rightTarget;
                    stepStartPosition = rightTarget.position;
                }
            }
        }

        if (steppingLegTarget != null)
        {
            var isLeft = steppingLegTarget == leftTarget;
            var root = isLeft ? leftRoot : rightRoot;
            var averageVelocity = isLeft ? averageVelocityLeft : averageVelocityRight;

            // Faster roots give faster steps, with minStepSpeed as a floor: an average speed of 2
            // with stepVelocityScale 3 gives 6, unless minStepSpeed is higher.
            stepSpeed = Mathf.Max(averageVelocity.magnitude * stepVelocityScale, minStepSpeed);
            // Recomputed every frame, so the landing spot follows the body while the foot is in
            // the air.
            targetPosition = GetTargetPosition(root.position, averageVelocity);

            steppingLegTarget.rotation = body.transform.rotation * (isLeft ? leftFootLocalRotation : rightFootLocalRotation);

            // Both points sit at floorHeight, so the foot's lifted height does not delay the
            // landing test.
            var currentPosition = steppingLegTarget.position;
            currentPosition.y = floorHeight;

            var distanceToTarget = Vector3.Distance(currentPosition, targetPosition);

            // The foot lands once the remaining distance fits in one frame's movement; it snaps
            // exactly onto the target and the body returns to rest height.
            if (distanceToTarget <= stepSpeed * Time.deltaTime)
            {
                targetPosition.y = floorHeight;

                bodyTarget.localPosition = bodyTarget.localPosition.withY(bodyTargetLocalHeight);

                steppingLegTarget.position = targetPosition;
                lastSteppedLeg = steppingLegTarget;
                steppingLegTarget = null;

                // The sound plays only if an emitter is assigned and RequestAudio returns true for
                // this object at audioPriority.
                if (footstepEmitter != null && AudioPolice.Instance.RequestAudio(gameObject, audioPriority))
                {
                    footstepEmitter.Play();
                }
            }
            else
            {
                var distanceFromStart = Vector3.Distance(currentPosition, stepStartPosition);
                
                // The foot aims stepHeight above the floor until it is past halfway, then aims
                // down. At 0.3 from the start with 0.7 to go, it still aims high.
                targetPosition.y = distanceFromStart < distanceToTarget ? floorHeight + stepHeight : floorHeight;

                // Feet that are far behind catch up faster. At 1.5 away with minStepDistance 0.5
                // the step speed triples; nearer than minStepDistance the factor stays 1.
                var speedFactor = Mathf.Max(distanceToTarget / minStepDistance, 1f);

                steppingLegTarget.position = Vector3.MoveTowards(steppingLegTarget.position, targetPosition, stepSpeed * Time.deltaTime * speedFactor);

                // The body rises by the foot's height above the floor times bodyStepHeightScale.
                bodyTarget.localPosition = bodyTarget.localPosition.withY(bodyTargetLocalHeight + (steppingLegTarget.position.y - floorHeight) * bodyStepHeightScale);
            }
        }
    }

    /// <summary>
    /// Drops the root to floorHeight, then moves it along averageVelocity by speed times
    /// velocityFactor, capped at maxStepRadius. With velocity (2, 0, 0), velocityFactor 0.2 and
    /// maxStepRadius 0.3, the offset is (0.3, 0, 0). The offset follows the full velocity
    /// direction, so the result stays at floorHeight only when that velocity is horizontal.
    /// </summary>
    public Vector3 GetTargetPosition(Vector3 rootPosition, Vector3 averageVelocity)
    {
        Vector3 target = rootPosition;
        target.y = floorHeight;

        var velocity = averageVelocity.magnitude;
        if (velocity > 0f)
        {
            var radius = Mathf.Min(velocity * velocityFactor, maxStepRadius);
            target += averageVelocity.normalized * radius;
        }

        return target;
    }

    private Queue<Vector3> velocityQueueLeft = new Queue<Vector3>();
    private Queue<Vector3> velocityQueueRight = new Queue<Vector3>();

    private void FixedUpdate()
    {
        // Velocity is the root's change in position over one physics step; inside FixedUpdate,
        // Time.deltaTime is the fixed step.
        Vector3 currentVelocityLeft = ((leftRoot.position - lastLeftPosition) / Time.deltaTime);
        UpdateAverageVelocity(currentVelocityLeft, ref velocityQueueLeft, ref averageVelocityLeft);
        lastLeftPosition = leftRoot.position;

        Vector3 currentVelocityRight = ((rightRoot.position - lastRightPosition) / Time.deltaTime);
        UpdateAverageVelocity(currentVelocityRight, ref velocityQueueRight, ref averageVelocityRight);
        lastRightPosition = rightRoot.position;
    }

    private void UpdateAverageVelocity(Vector3 currentVelocity, ref Queue<Vector3> velocityQueue, ref Vector3 averageVelocity)
    {
        velocityQueue.Enqueue(currentVelocity);

        // Drops the oldest samples so the average covers at most the last 10 physics steps.
        while (velocityQueue.Count > 10)
        {
            velocityQueue.Dequeue();
        }

        averageVelocity = Vector3.zero;
        foreach (Vector3 velocity in velocityQueue)
        {
            averageVelocity += velocity;
        }
        // After the enqueue the count is at least 1, so the division is defined; a freshly cleared
        // queue averages just its one new sample.
        averageVelocity /= velocityQueue.Count;
    }


    public void Teleport(Vector3 targetPosition, Quaternion rotation)
    {
        var yValue = body.position.y;
        targetPosition.y = yValue;

        body.position = targetPosition;
        body.rotation = rotation;
        // The body's pose reaches its transform only at the next physics step, so the transform
        // is set too and the roots below are read at the new pose.
        body.transform.position = targetPosition;
        body.transform.rotation = rotation;

        // The feet are re-oriented from the stored offsets and set straight under their roots at
        // floor level, so they land at the new pose instead of trailing from the old spot.
        leftTarget.rotation = body.transform.rotation * leftFootLocalRotation;
        rightTarget.rotation = body.transform.rotation * rightFootLocalRotation;

        var leftPosition = leftRoot.position;
        var rightPosition = rightRoot.position;

        leftPosition.y = floorHeight;
        rightPosition.y = floorHeight;

        leftTarget.position = leftPosition;
        rightTarget.position = rightPosition;

        // Resetting these keeps the next FixedUpdate from reading the teleport distance as a
        // velocity.
        lastLeftPosition = leftRoot.position;
        lastRightPosition = rightRoot.position;

        velocityQueueLeft = new Queue<Vector3>();
        velocityQueueRight = new Queue<Vector3>();
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
    }

  
}
