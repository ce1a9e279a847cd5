/*
 * Moves a dancer into the conga line: JoinCongaLine makes it follow the current last member of the
 * shared congaFollowers list and appends it. Until it first gets within about 0.55 units of a
 * point followDistance behind its target, it heads there while steering clear of nearby members;
 * after that it heads at the target itself, pushing only beyond followDistance and braking
 * otherwise. Each step it turns toward its chosen velocity, capped by turnSpeed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CongaFollower : MonoBehaviour
{
    /// <summary>
    /// Shared by all followers in line order; CongaLeader adds itself first in Start, and
    /// JoinCongaLine relies on the list holding at least that entry.
    /// </summary>
    public static List<Transform> congaFollowers = new List<Transform>();
    public Rigidbody body;
    public float moveForce;
    public float turnSpeed;
    public float stopForce;
    public float maxStopForce;
    public Transform following;
    public float followDistance;
    private bool hasReachedBack;
    public float avoidanceDot;

    private void FixedUpdate()
    {
        if (following != null)
        {
            float speed = body.velocity.magnitude;

            Vector3 toTarget = hasReachedBack ? following.position : following.position - following.forward * followDistance;
            toTarget = toTarget - body.position;
            toTarget.y = 0f;
            Vector3 velocity = toTarget.normalized * moveForce;
            // This is the squared distance, compared against 0.3 and against followDistance
            // squared.
            float distance = toTarget.sqrMagnitude;

            if (!hasReachedBack)
            {
                Vector3 avoidance = Vector3.zero;
                int neighbours = 0;
                foreach (Transform other in congaFollowers)
                {
                    if (other != body.transform)
                    {
                        float otherDist = (other.position - body.position).sqrMagnitude;
                        float avoidRange = 2f;
                        // Only members nearer than the target point and within 2 units count;
                        // their push runs from 0.7 at 2 units up to 1 when touching.
                        if (otherDist < distance && otherDist < avoidRange * avoidRange)
                        {
                            neighbours++;
                            float oDist = Vector3.Distance(other.position, body.position);
                            float mag = Mathf.Lerp(0.7f, 1f, (avoidRange - oDist) / avoidRange);
                            avoidance += (body.position - other.position) / oDist * mag;

                        }
                    }
                }

                if (neighbours > 0)
                {
                    Vector3 neighbourAvoidance = (avoidance / neighbours) * moveForce;
                    avoidanceDot = Vector3.Dot(neighbourAvoidance.normalized, velocity.normalized);
                    bool rotated = false;
                    // When the push nearly opposes the heading (dot below -0.7, over about 134
                    // degrees apart), it is rotated by one step's turn so the two sidestep instead
                    // of cancelling out.
                    if (avoidanceDot < -0.7f)
                    {
                        neighbourAvoidance = Quaternion.AngleAxis(turnSpeed * Time.deltaTime, Vector3.up) * neighbourAvoidance;
                        rotated = true;
                    }
                    velocity = (neighbourAvoidance + velocity).normalized * moveForce;
                    Debug.DrawRay(body.position, velocity, rotated ? Color.blue : Color.green, 99f);
                }

                body.AddForce(velocity);

                if (distance < 0.3f)
                {
                    hasReachedBack = true;
                }
            }
            else
            {
                if (distance > followDistance * followDistance)
                {
                    body.AddForce(velocity);
                }
                // stop
                else if (speed > 0f)
                {
                    // Braking grows with speed up to a cap: stopForce 2 at speed 3 gives 6, cut to
                    // 5 when maxStopForce is 5.
                    float force = Mathf.Min(stopForce * speed, maxStopForce);
                    Vector3 stopVelocity = -(body.velocity / speed) * force;

                    body.AddForce(stopVelocity);
                }
            }

            float angle = Vector3.SignedAngle(body.transform.forward, velocity, Vector3.up);
            float turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }
    }

    public void JoinCongaLine()
    {
        following = congaFollowers.Last();
        congaFollowers.Add(body.transform);
        HeadIK ik = GetComponent<HeadIK>();
        if (ik != null)
        {
            // A HeadIK, if present, is given the followed member as its override target.
            ik.overrideTarget = following;
        }
    }
}
