/*
 * Plays each prototype scene for 20 seconds through SceneTests.Play, whose callback runs once per
 * frame and samples the bodies into local variables, and then asserts on what was gathered. The
 * controllers test keys its samples by whole seconds since the first callback, the sumo test keeps
 * peak speeds split by where the west wrestler stands, and the spring test logs the times each
 * link starts and ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>One test per prototype scene's job, run as the example joins it.</summary>
public class PrototypeTests
{
    /// <summary>
    /// Takes the first component of type T that is found and returns the Rigidbody on the same
    /// GameObject; with no such component the index 0 throws.
    /// </summary>
    static Rigidbody Body<T>() where T : MonoBehaviour => Object.FindObjectsOfType<T>()[0].GetComponent<Rigidbody>();

    /// <summary>
    /// Yaw in degrees from world forward, signed about the up axis, so a body facing +X gives 90
    /// and one facing -X gives -90.
    /// </summary>
    static float Facing(Rigidbody b) => Vector3.SignedAngle(Vector3.forward, b.transform.forward, Vector3.up);

    [Fact]
    public void ControllersEachMoveTheirBodyTheirOwnWay()
    {
        // Keyed by whole seconds since start, so later frames of the same second overwrite earlier
        // ones; at[4] holds the last sample taken before second 5.
        var at = new Dictionary<int, (Vector3 mouse, Vector3 tank, float tankFacing, Vector3 click)>();
        Vector3 floorPoint = default;
        // A negative value marks that no frame has run yet; the first callback replaces it with
        // Time.time.
        float start = -1f;
        SceneTests.Play("Controllers", 20f, () =>
        {
            if (start < 0f) start = Time.time;
            // Where the ray through Prototype.ClickPixel meets the y = 0 plane; the assertions use
            // the value from the last frame.
            Ray ray = Camera.main.ScreenPointToRay(Prototype.ClickPixel);
            new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float enter);
            floorPoint = ray.GetPoint(enter);
            at[(int)(Time.time - start)] = (Body<MouseController>().position, Body<TankController>().position, Facing(Body<TankController>()), Body<ClickController>().position);
        });
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        // Between seconds 0 and 4 the mouse body must gain more than 2 units in both x and z.
        Assert.True(at[4].mouse.x > at[0].mouse.x + 2f && at[4].mouse.z > at[0].mouse.z + 2f);
        Assert.InRange(Facing(Body<MouseController>()), 50f, 70f);
        // The tank's displacement between seconds 4 and 8 must lie within 0.1 degrees of its
        // heading at second 4, and it must cover more than 5 units.
        Assert.True(Vector3.Angle(at[8].tank - at[4].tank, Quaternion.AngleAxis(at[4].tankFacing, Vector3.up) * Vector3.forward) < 0.1f);
        Assert.True(Vector3.Distance(at[8].tank, at[4].tank) > 5f);
        // The heading must differ between seconds 8 and 11.
        Assert.NotEqual(at[8].tankFacing, at[11].tankFacing);
        // The click body is more than 5 units from the clicked floor point at second 12, within
        // 1.5 of it by second 15, and at rest by the end.
        Assert.True(Vector3.Distance(at[15].click, floorPoint) < 1.5f && Vector3.Distance(at[12].click, floorPoint) > 5f);
        Assert.True(Body<ClickController>().velocity.magnitude < 0.1f);
        Rigidbody forward = Body<ForwardController>();
        Assert.True(Vector3.Angle(forward.velocity, forward.transform.forward) < 1f && forward.velocity.magnitude > 1f);
    }

    [Fact]
    public void SumoWrestlersFaceEachOtherAndPushOnlyWhileTheOpponentIsInTheRing()
    {
        // facing starts at 180 so the assertion fails unless a sample was taken in the first 1.5
        // seconds.
        float eastSpeedWhileWestOut = 0f, eastLater = 0f, facing = 180f, start = -1f;
        SceneTests.Play("Sumo", 20f, () =>
        {
            if (start < 0f) start = Time.time;
            Rikishi[] r = Object.FindObjectsOfType<Rikishi>();
            Rikishi east = r.First(x => x.name == "East"), west = r.First(x => x.name == "West");
            // West counts as out once it is more than 4 units from the origin; east's top speed is
            // kept separately for those frames and for all other frames.
            if (west.body.position.magnitude > 4f) eastSpeedWhileWestOut = Mathf.Max(eastSpeedWhileWestOut, east.body.velocity.magnitude);
            else eastLater = Mathf.Max(eastLater, east.body.velocity.magnitude);
            // Only frames in the first 1.5 seconds update facing, so the last of them is the one
            // checked.
            if (Time.time - start < 1.5f) facing = Vector3.Angle(east.body.transform.forward, west.body.position - east.body.position);
        });
        // East must stay near still while west is out and exceed 1 unit per second at some other
        // time.
        Assert.True(eastSpeedWhileWestOut < 0.05f && eastLater > 1f);
        Assert.True(facing < 10f);
    }

    [Fact]
    public void SpringHandsLinkForShakeDurationThenWaitTheCooldown()
    {
        var links = new List<float>();
        var unlinks = new List<float>();
        bool wasLinked = false;
        SceneTests.Play("Spring", 20f, () =>
        {
            HandShakerSpring s = Object.FindObjectsOfType<HandShakerSpring>()[0];
            // Linked if either of the first two HandShakerSpring hands holds a SpringJoint; the
            // index 1 needs at least two of them in the scene.
            bool linked = s.hand.GetComponent<SpringJoint>() || Object.FindObjectsOfType<HandShakerSpring>()[1].hand.GetComponent<SpringJoint>();
            // Checked every frame: drag equals shakeDrag while linked and 1 otherwise.
            Assert.Equal(linked ? s.shakeDrag : 1f, s.body.drag);
            // Records the time of each change of state, so links and unlinks alternate, starting
            // with a link.
            if (linked != wasLinked) (linked ? links : unlinks).Add(Time.time);
            wasLinked = linked;
        });
        Assert.True(links.Count >= 3);
        for (int i = 0; i < unlinks.Count; i++)
        {
            // Each link lasts 2 seconds give or take 0.1, and the next link starts at least 3
            // seconds, less 0.05, after the unlink.
            Assert.InRange(unlinks[i] - links[i], 1.9f, 2.1f);
            if (i + 1 < links.Count) Assert.True(links[i + 1] - unlinks[i] >= 3f - 0.05f);
        }
    }
}
