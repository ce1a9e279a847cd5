/*
 * Builds one character's object tree in code: a root placed and turned by the facing angle, a Body
 * child carrying a Rigidbody, and named child Transforms at fixed offsets that serve as bones,
 * targets, idle poses and feet. The constructor always adds HandReferences and, unless told
 * otherwise, LegIK and HeadIK wired to those points. Each Add method attaches one more behaviour
 * and fills its fields from the same points, so it is called on a built Character, after the
 * constructor has set the fields it reads.
 */
using FMODUnity;
using UnityEngine;

/// <summary>
/// One character as the scenes hold it: a root that carries the scripts, a Body child with the
/// Rigidbody and the rig's points, and foot targets beside the body, on the floor.
/// </summary>
public class Character
{
    public GameObject root;
    public Rigidbody body;
    /// <summary>
    /// All of these hang under Body, so they move and turn with the Rigidbody; handTarget and
    /// offhandTarget start at the same local spots as handIdle and offhandIdle but are separate
    /// Transforms, so a target can move while its idle point keeps the rest pose.
    /// </summary>
    public Transform bodyTarget, neck, handBone, handTarget, offhandTarget, handIdle, offhandIdle, ready;
    /// <summary>
    /// The hips hang under Body, but the feet hang under root beside Body, so moving the Rigidbody
    /// does not carry the feet along.
    /// </summary>
    public Transform leftRoot, rightRoot, leftFoot, rightFoot;
    public LegIK legs;
    public HeadIK head;

    /// <summary>
    /// facing is in degrees about the up axis: 90 turns the forward axis from +z to +x, and -90 to
    /// -x.
    /// </summary>
    public Character(string name, Vector3 position, float facing, bool withLegs = true, bool withHead = true)
    {
        root = new GameObject(name);
        root.transform.position = position;
        root.transform.rotation = Quaternion.AngleAxis(facing, Vector3.up);
        body = Point(root.transform, "Body", 0f, 0f, 0f).gameObject.AddComponent<Rigidbody>();
        body.drag = 1f;
        Transform b = body.transform;
        bodyTarget = Point(b, "BodyTarget", 0f, 1f, 0f);
        leftRoot = Point(b, "LeftHip", -0.15f, 0.9f, 0f);
        rightRoot = Point(b, "RightHip", 0.15f, 0.9f, 0f);
        // The rig's neck points its up axis forward.
        neck = Point(b, "Neck", 0f, 1.6f, 0f);
        neck.localRotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        // HandBone sits under an UpperArm point, so in body space it lands at (0.25, 0.9, 0.15),
        // near but not on the hand targets at (0.3, 0.85, 0.1).
        handBone = Point(Point(b, "UpperArm", 0.25f, 1.4f, 0f), "HandBone", 0f, -0.5f, 0.15f);
        handIdle = Point(b, "HandIdle", 0.3f, 0.85f, 0.1f);
        offhandIdle = Point(b, "OffhandIdle", -0.3f, 0.85f, 0.1f);
        handTarget = Point(b, "HandTarget", 0.3f, 0.85f, 0.1f);
        offhandTarget = Point(b, "OffhandTarget", -0.3f, 0.85f, 0.1f);
        ready = Point(b, "HandShakeReady", 0.1f, 1.1f, 0.45f);
        leftFoot = Point(root.transform, "LeftFoot", -0.15f, 0f, 0f);
        rightFoot = Point(root.transform, "RightFoot", 0.15f, 0f, 0f);

        HandReferences references = root.AddComponent<HandReferences>();
        references.handTarget = handTarget;
        references.handBone = handBone;

        if (withLegs)
        {
            legs = root.AddComponent<LegIK>();
            legs.body = body;
            legs.footstepEmitter = Point(root.transform, name + " footstep", 0f, 0f, 0f).gameObject.AddComponent<StudioEventEmitter>();
            legs.bodyTarget = bodyTarget;
            legs.leftTarget = leftFoot;
            legs.rightTarget = rightFoot;
            legs.leftRoot = leftRoot;
            legs.rightRoot = rightRoot;
            legs.legLength = 1f;
            legs.minStepDistance = 0.3f;
            legs.minDoubleStepDistance = 0.5f;
            legs.maxStepRadius = 0.5f;
            legs.stepVelocityScale = 2f;
            legs.minStepSpeed = 2f;
            legs.velocityFactor = 0.3f;
            legs.stepHeight = 0.15f;
            legs.bodyStepHeightScale = 0.5f;
            legs.maxFootTwistAngle = 45f;
            legs.targetForwardLeft = Vector3.forward;
            legs.targetForwardRight = Vector3.forward;
        }
        if (withHead)
        {
            head = root.AddComponent<HeadIK>();
            head.body = b;
            head.neck = neck;
            head.maxLookDistance = 5f;
            head.maxNeckRotation = 70f;
            head.neckRotationSpeed = 5f;
        }
    }

    /// <summary>
    /// Parents first, then sets the local position, so x, y and z are in the parent's space; the
    /// identity local rotation makes the point turn with its parent, e.g. under a Body facing 90°,
    /// local (0.3, 0, 0) lies at world offset (0, 0, -0.3).
    /// </summary>
    public static Transform Point(Transform parent, string name, float x, float y, float z)
    {
        Transform t = new GameObject(name).transform;
        t.parent = parent;
        t.localPosition = new Vector3(x, y, z);
        t.localRotation = Quaternion.identity;
        return t;
    }

    public KeyboardController AddKeyboard()
    {
        KeyboardController k = root.AddComponent<KeyboardController>();
        k.body = body;
        k.moveForce = 20f;
        k.forceCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.2f));
        k.forceCurveMaxSpeed = 3f;
        k.turnSpeed = 360f;
        k.stopForce = 10f;
        k.maxStopForce = 20f;
        return k;
    }

    /// <summary>
    /// HandShakeReady gets the hand target plus handIdle and the ready point, which sits 0.45 ahead
    /// of the body at height 1.1, as its idle and ready transforms.
    /// </summary>
    public HandShakeReady AddReady()
    {
        HandShakeReady r = root.AddComponent<HandShakeReady>();
        r.body = body.transform;
        r.handTarget = handTarget;
        r.idleTransform = handIdle;
        r.readyTransform = ready;
        r.readySmoothTime = 0.2f;
        r.readyRange = 3f;
        r.readyAngle = 60f;
        return r;
    }

    /// <summary>A HandShakeMan on this character, aimed at the player when one is given.</summary>
    public HandShakeMan AddHandShakeMan(Character player, KeyboardController playerController)
    {
        HandShakeMan h = root.AddComponent<HandShakeMan>();
        h.body = body.transform;
        h.handBone = handBone;
        h.handTarget = handTarget;
        h.offhandTarget = offhandTarget;
        h.handIdle = handIdle;
        h.offhandIdle = offhandIdle;
        h.handShakeReady = ready;
        h.handShakeReadyRange = 3f;
        h.handShakeRange = 1.2f;
        h.maxAngle = 35f;
        h.maxTurnAngle = 10f;
        h.turnSpeed = 3f;
        h.handReadyTime = 0.3f;
        h.handShakeTime = 2f;
        h.handShakeSmoothTime = 0.1f;
        h.handShakeSpeed = 12f;
        h.handShakeHeight = 0.1f;
        // The events are created here because the scene builders add listeners to them right after
        // this returns.
        h.onHandShakeStarted = new UnityEngine.Events.UnityEvent();
        h.onHandShakeFinished = new UnityEngine.Events.UnityEvent();
        // With no player the target fields and playerController are left untouched; the Conga
        // scene builds its prefab guy this way.
        if (player != null)
        {
            h.handShakeTarget = player.body.transform;
            h.handShakeTargetHandTarget = player.handTarget;
            h.handShakeTargetHandBone = player.handBone;
            h.playerController = playerController;
        }
        return h;
    }

    /// <summary>
    /// mover is the behaviour that otherwise drives the character; the scenes pass an Avoider or a
    /// Boid. The ready and shake ranges here are tighter than HandShakeMan's.
    /// </summary>
    public HandShaker AddHandShaker(MonoBehaviour mover)
    {
        HandShaker h = root.AddComponent<HandShaker>();
        h.mover = mover;
        h.body = body;
        h.approachRange = 3f;
        h.moveForce = 10f;
        h.stopForce = 10f;
        h.maxStopForce = 20f;
        h.handBone = handBone;
        h.handTarget = handTarget;
        h.offhandTarget = offhandTarget;
        h.handIdle = handIdle;
        h.offhandIdle = offhandIdle;
        h.handShakeReady = ready;
        h.handShakeReadyRange = 2f;
        h.handShakeRange = 1f;
        h.maxAngle = 40f;
        h.maxTurnAngle = 5f;
        h.turnSpeed = 4f;
        h.handReadyTime = 0.3f;
        h.handShakeSmoothTime = 0.1f;
        h.handShakeSpeed = 12f;
        h.handShakeHeight = 0.1f;
        return h;
    }
}
