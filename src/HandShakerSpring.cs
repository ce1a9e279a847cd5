/*
 * Joins two characters' hands with a temporary spring for a physics-based handshake. Each frame an
 * idle instance takes the first other idle instance in the static list that lies ahead within
 * shakeRange and shakeConeAngle and faces back within the same angle. It links the two hand
 * rigidbodies with a SpringJoint and raises both bodies' drag. StopShake undoes this after
 * shakeDuration and frees both only after a further cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HandShakerSpring : MonoBehaviour
{
    public Rigidbody body;
    public Rigidbody hand;
    public Transform handAnchor;
    public float shakeConeAngle;
    public float shakeRange;
    public float shakeSpring;
    public float shakeDamper;
    public float shakeDuration;
    public float shakeDrag;
    public float cooldown;

    public bool isShaking;
    HandShakerSpring shakeTarget;
    SpringJoint shakeJoint;
    float normalDrag;
    float normalAngularDrag;

    /// <summary>
    /// Static: holds every instance that has started, until it is destroyed.
    /// </summary>
    static List<HandShakerSpring> handShakers = new List<HandShakerSpring>();

    void Start()
    {
        handShakers.Add(this);

        normalDrag = body.drag;
        normalAngularDrag = body.angularDrag;
    }
    void OnDestroy()
    {
        handShakers.Remove(this);
    }
    void Update()
    {
        if (!isShaking)
        {
            // Both cone tests must pass: the target lies ahead of this body, and the two forwards
            // point roughly opposite each other.
            HandShakerSpring target = handShakers.FirstOrDefault(h =>
                h != this
                && !h.isShaking
                && Vector3.Angle(h.body.position - body.position, this.body.transform.forward) < shakeConeAngle
                && Vector3.Angle(this.body.transform.forward, -h.body.transform.forward) < shakeConeAngle
                && Vector3.Distance(body.position, h.body.position) < shakeRange);

            if (target != null)
            {
                isShaking = true;
                target.isShaking = true;
                shakeTarget = target;

                // The joint lives only on this hand. autoConfigureConnectedAnchor is off, so both
                // anchors sit exactly at the handAnchor points, converted into each hand's local
                // space.
                shakeJoint = hand.gameObject.AddComponent<SpringJoint>();
                shakeJoint.autoConfigureConnectedAnchor = false;
                shakeJoint.connectedBody = target.hand;

                shakeJoint.anchor = hand.transform.InverseTransformPoint(handAnchor.position);
                shakeJoint.connectedAnchor = shakeTarget.hand.transform.InverseTransformPoint(shakeTarget.handAnchor.position);

                shakeJoint.spring = shakeSpring;
                shakeJoint.damper = shakeDamper;

                body.drag = shakeDrag;
                body.angularDrag = shakeDrag * 2;

                shakeTarget.body.drag = shakeDrag;
                shakeTarget.body.angularDrag = shakeDrag * 2;

                // Only the instance that found the pair runs StopShake, which restores both bodies
                // and clears both flags.
                StartCoroutine(StopShake());
            }
        }
        else if (shakeTarget != null)
        {
            Debug.DrawLine(hand.position, shakeTarget.hand.position, Color.magenta);
        }


    }

    IEnumerator StopShake()
    {
        yield return new WaitForSeconds(shakeDuration);
        body.drag = normalDrag;
        body.angularDrag = normalAngularDrag;
        // Each body gets back the drag it recorded in its own Start.
        shakeTarget.body.drag = shakeTarget.normalDrag;
        shakeTarget.body.angularDrag = shakeTarget.normalAngularDrag;
        Destroy(shakeJoint);

        // Both stay marked as shaking through the cooldown, so neither pairs again until it ends.
        yield return new WaitForSeconds(cooldown);
        isShaking = false;
        shakeTarget.isShaking = false;
        shakeTarget = null;
    }
}
