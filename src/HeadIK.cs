/*
 * Turns a character's neck toward the nearest other registered head within maxLookDistance and
 * maxNeckRotation of the body's forward. When overrideTarget is set it looks there instead, if the
 * target is inside that cone, and otherwise looks forward. The turn is horizontal only and eases a
 * little each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeadIK : MonoBehaviour
{
    public Transform body;
    public Transform neck;

    public float maxLookDistance;
    public float maxNeckRotation;
    public float neckRotationSpeed;
    Quaternion neckRotation;

    public HeadIK closestHead;
    public Transform overrideTarget;

    void Start()
    {
        CrowdManager.Instance.IKHeads.Add(this);
        // Stores the neck's rest rotation relative to the body, which is reapplied after the look
        // rotation.
        neckRotation = Quaternion.Inverse(body.rotation) * neck.rotation;
    }

    void Update()
    {
        Vector3 targetDirection;
        if (overrideTarget != null)
        {
            targetDirection = Vector3.Angle(overrideTarget.position - neck.position, body.forward) < maxNeckRotation ? overrideTarget.position - neck.position : body.forward;
        }
        else
        {
            closestHead = CrowdManager.Instance.IKHeads
                .Where(h => h != this
                && Vector3.Angle(h.neck.position - neck.position, body.forward) < maxNeckRotation
                && Vector3.Distance(h.neck.position, neck.position) < maxLookDistance)
                .OrderBy(h => Vector3.Distance(h.neck.position, neck.position)).FirstOrDefault();
                
            targetDirection = closestHead != null ? closestHead.neck.position - neck.position : body.forward;
        }


        targetDirection = Vector3.ProjectOnPlane(targetDirection, Vector3.up);

        // The current facing comes from neck.up flattened onto the ground plane. It is lerped
        // toward the target by neckRotationSpeed·deltaTime.
        Quaternion targetRotation = Quaternion.LookRotation(
            Vector3.Lerp(Vector3.ProjectOnPlane(neck.up, Vector3.up), targetDirection, neckRotationSpeed * Time.deltaTime));

        neck.rotation = targetRotation * neckRotation;
    }

    void OnDestroy()
    {
        CrowdManager.Instance.IKHeads.Remove(this);
    }
}
