/*
 * Builds the three prototype scenes from bare Rigidbodies made by Body rather than full
 * Characters, with one script on each main body. Each builder returns a Scenes.Scene whose Status
 * line reports the bodies through State; only Controllers also scripts the user's input, on a
 * fixed timetable counted from when the scene was built.
 */
using System.Linq;
using UnityEngine;

/// <summary>The scenes of the prototypes that no level of the game holds.</summary>
public static class Prototype
{
    /// <summary>
    /// A bare body: position, facing in degrees about the up axis, drag 1, and no rig points.
    /// </summary>
    static Rigidbody Body(string name, Vector3 position, float facing)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = Quaternion.AngleAxis(facing, Vector3.up);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.drag = 1f;
        return body;
    }

    /// <summary>
    /// Prints the floor position and the yaw signed from +z, so a body facing +x shows 90 and one
    /// facing -x shows -90.
    /// </summary>
    static string State(Rigidbody b) =>
        $"{b.name} {Scenes.P(b.position)} facing {Vector3.SignedAngle(Vector3.forward, b.transform.forward, Vector3.up):0}";

    /// <summary>The screen point that the user holds the mouse over while clicking.</summary>
    public static readonly Vector3 ClickPixel = new Vector3(1400f, 300f, 0f);

    public static Scenes.Scene Controllers()
    {
        new GameObject("Floor");
        Camera cam = Scenes.MainCamera(new Vector3(0f, 12f, -14f), Vector3.zero);
        Rigidbody mouse = Body("MouseBody", new Vector3(-6f, 0f, 0f), 0f);
        MouseController m = mouse.gameObject.AddComponent<MouseController>();
        m.body = mouse;
        m.moveForce = 4f;
        m.turnSpeed = 180f;
        Rigidbody tank = Body("TankBody", new Vector3(-2f, 0f, 0f), 30f);
        TankController t = tank.gameObject.AddComponent<TankController>();
        t.body = tank;
        t.moveForce = 5f;
        t.turnSpeed = 90f;
        Rigidbody click = Body("ClickBody", new Vector3(2f, 0f, 0f), 0f);
        ClickController c = click.gameObject.AddComponent<ClickController>();
        c.body = click;
        c.moveForce = 6f;
        c.turnSpeed = 360f;
        Rigidbody forward = Body("ForwardBody", new Vector3(6f, 0f, 0f), 45f);
        forward.gameObject.AddComponent<ForwardController>().body = forward;
        forward.GetComponent<ForwardController>().moveForce = 2f;

        // Timing starts at the build, so the timetable below holds whenever the scene is loaded.
        float start = Time.time;
        Ray ray = cam.ScreenPointToRay(ClickPixel);
        // Where the click ray meets the y = 0 floor, printed in the status so it can be compared
        // with ClickBody's position.
        new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float enter);
        Vector3 floorPoint = ray.GetPoint(enter);
        return new Scenes.Scene
        {
            // Mouse moves, then Vertical, then Horizontal, then the left button over a floor point.
            User = () =>
            {
                // Each input gets a half-open four-second window, so windows never overlap: at t =
                // 4 the mouse axes are 0 and Vertical is 1, and after t = 16 nothing is held.
                float t = Time.time - start;
                Host.SetAxis("Mouse X", t < 4f ? 0.5f : 0f);
                Host.SetAxis("Mouse Y", t < 4f ? 0.3f : 0f);
                Host.SetAxis("Vertical", t >= 4f && t < 8f ? 1f : 0f);
                Host.SetAxis("Horizontal", t >= 8f && t < 12f ? 1f : 0f);
                Host.SetMouse(ClickPixel, t >= 12f && t < 16f);
            },
            Status = () => $"cursor {Cursor.lockState} visible {Cursor.visible} button {Input.GetMouseButton(0)} floor point {Scenes.P(floorPoint)}; " +
                string.Join("; ", new[] { mouse, tank, click, forward }.Select(State)),
        };
    }

    public static Scenes.Scene Sumo()
    {
        Transform center = new GameObject("Dohyo").transform;
        Scenes.MainCamera(new Vector3(0f, 10f, -10f), Vector3.zero);
        // West starts outside the ring, so at first only West pushes.
        Rigidbody east = Body("East", new Vector3(2f, 0f, 1.5f), 0f);
        // East starts 2.5 from the center, inside the radius of 4; West starts about 6.1 away.
        Rigidbody west = Body("West", new Vector3(-6f, 0f, -1f), 0f);
        // Each pair gives a body the other as opponent, so both Rikishi get the same settings and
        // face each other.
        foreach ((Rigidbody self, Rigidbody other) in new[] { (east, west), (west, east) })
        {
            Rikishi r = self.gameObject.AddComponent<Rikishi>();
            r.dohyoCenter = center;
            r.opponent = other.transform;
            r.dohyoRadius = 4f;
            r.body = self;
            r.moveForce = 3f;
            r.turnSpeed = 90f;
            r.centeringScale = 1f;
        }
        return new Scenes.Scene
        {
            Status = () => string.Join("; ", new[] { east, west }.Select(b => State(b) + $" inside {b.position.magnitude < 4f} speed {b.velocity.magnitude:0.0}")),
        };
    }

    public static Scenes.Scene Spring()
    {
        Scenes.MainCamera(new Vector3(0f, 8f, -10f), Vector3.zero);
        var shakers = new HandShakerSpring[4];
        for (int i = 0; i < 4; i++)
        {
            bool left = i % 2 == 0;
            // Even i makes a Left body at x -0.7 facing +x, odd i a Right body at x 0.7 facing -x;
            // i / 2 is integer division, so indices 0 and 1 stand at z 0 and 2 and 3 at z 5, two
            // pairs facing each other 1.4 apart.
            Rigidbody body = Body(left ? "Left" : "Right", new Vector3(left ? -0.7f : 0.7f, 0f, i / 2 * 5f), left ? 90f : -90f);
            // Each hand is its own Rigidbody on a child point, with drag 8 against the body's 1.
            Rigidbody hand = Character.Point(body.transform, "Hand", 0.2f, 1f, 0.3f).gameObject.AddComponent<Rigidbody>();
            hand.drag = 8f;
            HandShakerSpring s = shakers[i] = body.gameObject.AddComponent<HandShakerSpring>();
            s.body = body;
            s.hand = hand;
            s.handAnchor = Character.Point(hand.transform, "HandAnchor", 0f, 0f, 0.1f);
            s.shakeConeAngle = 30f;
            s.shakeRange = 2f;
            s.shakeSpring = 40f;
            s.shakeDamper = 2f;
            s.shakeDuration = 2f;
            s.shakeDrag = 6f;
            s.cooldown = 3f;
        }
        return new Scenes.Scene
        {
            Status = () => string.Join("; ", shakers.Where((s, i) => i % 2 == 0).Select(s =>
                $"pair at z {s.body.position.z:0}: joint {(bool)s.hand.GetComponent<SpringJoint>()} drag {s.body.drag:0.0} shaking {s.isShaking} " +
                $"hands {Vector3.Distance(s.hand.position, shakers[System.Array.IndexOf(shakers, s) + 1].hand.position):0.00}m")),
        };
    }
}
