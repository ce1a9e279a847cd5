/*
 * Exposes a hand IK target and bone so HandShakeMan can find them through GetComponentInParent.
 */
using UnityEngine;

public class HandReferences : MonoBehaviour
{
    public Transform handTarget;
    public Transform handBone;
}
