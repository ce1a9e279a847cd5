/*
 * Steers the player's hand target. It keeps a list of bodies offering a handshake and picks the
 * nearest one within readyRange and readyAngle of the body's forward. It eases the hand toward a
 * ready pose turned toward that body, or back to idle when none qualifies.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HandShakeReady : MonoBehaviour
{
    public Transform body;
    public Transform handTarget;
    public Transform idleTransform;
    public Transform readyTransform;
    public float readySmoothTime;
    Vector3 readyVelocity;
    public float readyRange;
    public float readyAngle;

    public Transform shakeTarget;
    public List<Transform> shakeTargets = new List<Transform>();

    void Update()
    {
        // Walks backwards so RemoveAt does not skip the next entry. Destroyed bodies compare equal
        // to null in Unity, so they are dropped here.
        for (int i = shakeTargets.Count - 1; i >= 0; i--)
        {
            if (shakeTargets[i] == null) shakeTargets.RemoveAt(i);
        }

        shakeTarget = shakeTargets
            .Where(st => 
            Vector3.Distance(st.position, body.position) <= readyRange 
            && Vector3.Angle(st.position - body.position, body.forward) <= readyAngle)
            .OrderBy(st => (st.position - body.position).sqrMagnitude)
            .FirstOrDefault();

        Vector3 targetPos = idleTransform.position;
        if (shakeTarget != null) {
            float angle = Vector3.SignedAngle(shakeTarget.position - body.position, body.forward, Vector3.up);
            targetPos = readyTransform.parent.TransformPoint(Quaternion.AngleAxis(-angle, Vector3.up) * readyTransform.localPosition);
        }

        handTarget.position = Vector3.SmoothDamp(handTarget.position, targetPos, ref readyVelocity, readySmoothTime);
    }

    public void AddShakeTarget(Transform target) {
        shakeTargets.Add(target);
    }

    /// <summary>
    /// Removes only the first matching entry.
    /// </summary>
    public void RemoveShakeTarget(Transform target) {
        shakeTargets.Remove(target);
    }
}
