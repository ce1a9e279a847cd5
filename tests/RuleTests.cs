/*
 * Checks the rules under the prototype behaviours by building a small scene for each test and
 * stepping it. Build registers a "Rules" scene whose builder runs the given setup, plus an "Empty"
 * scene to switch to, and loads Rules with a fixed random seed. Time moves only through Host.Step,
 * called directly or by Run, and Host.Lines collects printed output that Printed searches from a
 * saved index. Most tests set fields after Build and then step for a set time before asserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalreFen;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The rules that the jobs rest on, through the game's classes set up as a scene holds them.</summary>
public class RuleTests
{
    static void Build(Action build)
    {
        // Seeding before the scene is built makes any random draws in it repeat from run to run.
        UnityEngine.Random.InitState(3);
        Scenes.Register("Rules", () => { build(); return new Scenes.Scene(); });
        Host.Register("Empty", () => { });
        Host.Load("Rules");
    }

    /// <summary>
    /// Steps until Time.time reaches the end, checking before each step, so it can overshoot by up
    /// to one frame.
    /// </summary>
    static void Run(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end) Host.Step();
    }

    /// <summary>
    /// Searches only lines from index from onward; callers take from as Host.Lines.Count just
    /// before the action they check.
    /// </summary>
    static bool Printed(int from, string text) => Host.Lines.Skip(from).Any(l => l.Contains(text));

    /// <summary>
    /// Uses the AudioPolice on the object returned by Scenes.Managers and overrides its limit and
    /// cooldown.
    /// </summary>
    static AudioPolice Police(int limit, float cooldown)
    {
        AudioPolice police = Scenes.Managers().GetComponent<AudioPolice>();
        police.limit = limit;
        police.cooldown = cooldown;
        return police;
    }

    [Fact]
    public void AudioPoliceEvictsTheFirstLowerPriorityAndRenewalKeepsPriority()
    {
        AudioPolice police = null;
        GameObject a = null, b = null, c = null, d = null;
        Build(() =>
        {
            // Limit 2 with a 100 second cooldown, so no grant lapses during the test.
            police = Police(2, 100f);
            (a, b, c, d) = (new GameObject("A"), new GameObject("B"), new GameObject("C"), new GameObject("D"));
        });
        Assert.True(police.RequestAudio(b, 1f));
        Assert.True(police.RequestAudio(a, 0f));
        // Both slots are held and C's priority 0 is no higher than A's 0, so C is refused.
        Assert.False(police.RequestAudio(c, 0f));
        // Renewing B at 5 is granted, but B keeps its priority of 1, which is what lets D at 2
        // evict it next.
        Assert.True(police.RequestAudio(b, 5f));
        // B, granted at 1 and first in the list, goes; A stays.
        Assert.True(police.RequestAudio(d, 2f));
        Assert.True(police.RequestAudio(a, 0f));
        // B was evicted and both slots are held by A and D, so B is refused.
        Assert.False(police.RequestAudio(b, 0f));
    }

    [Fact]
    public void AudioPoliceGrantsLapseAfterCooldownOrDestroyAndBanAllRefuses()
    {
        AudioPolice police = null;
        GameObject a = null, b = null, c = null;
        Build(() =>
        {
            // Limit 2 with a 1 second cooldown: A is renewed at 0.6 and so holds until about 1.6,
            // B is granted at 0.9 and holds until about 1.9.
            police = Police(2, 1f);
            (a, b, c) = (new GameObject("A"), new GameObject("B"), new GameObject("C"));
        });
        Assert.True(police.RequestAudio(a));
        Run(0.6f);
        // The renewal restarts A's cooldown from 0.6, so it outlives 1 second from the first
        // grant.
        Assert.True(police.RequestAudio(a));
        Run(0.3f);
        Assert.True(police.RequestAudio(b));
        Run(0.3f);
        Assert.False(police.RequestAudio(c));
        // Rumble follows the share of slots in use: 2 of 2 gives 1, and after A lapses 1 of 2
        // gives 0.5.
        Assert.Equal(1f, police.rumbleEmitter["Rumble"]);
        Run(0.6f);
        Assert.Equal(0.5f, police.rumbleEmitter["Rumble"]);
        // Destroying B frees its slot before its cooldown would, and the rumble falls to 0.
        Object.Destroy(b);
        Run(0.1f);
        Assert.Equal(0f, police.rumbleEmitter["Rumble"]);
        police.banAll = true;
        // With banAll set, C is refused even though both slots are free.
        Assert.False(police.RequestAudio(c));
    }

    [Fact]
    public void SimpletonLogsAnErrorWithNoneOrTwo()
    {
        Build(() => { });
        // Taken after Build so that only messages from the lookup below are searched.
        int from = Host.Lines.Count;
        Assert.True(Simpleton<CrowdManager>.Instance == null);
        Assert.True(Printed(from, "error: No Simpleton"));
        CrowdManager added = new GameObject("M").AddComponent<CrowdManager>();
        Assert.Same(added, Simpleton<CrowdManager>.Instance);
        // Rebuilding the scene with two CrowdManagers: the lookup still returns one of them but
        // logs an error.
        Build(() =>
        {
            new GameObject("M1").AddComponent<CrowdManager>();
            new GameObject("M2").AddComponent<CrowdManager>();
        });
        from = Host.Lines.Count;
        Assert.NotNull(Simpleton<CrowdManager>.Instance);
        Assert.True(Printed(from, "error: More that one Simpleton"));
    }

    [Fact]
    public void LegTargetsStayOnTheFloorWithinReachAndTeleportResetsTheLegs()
    {
        Character c = null;
        Build(() =>
        {
            Scenes.Managers();
            c = new Character("Walker", Vector3.zero, 0f);
        });
        c.legs.floorHeight = 0.2f;
        // A velocity of 10 along x moves the target only 0.5 past the foot, and in both cases y
        // becomes floorHeight.
        Assert.Equal(new Vector3(1.5f, 0.2f, 1f), c.legs.GetTargetPosition(new Vector3(1f, 1f, 1f), new Vector3(10f, 0f, 0f)));
        Assert.Equal(new Vector3(1f, 0.2f, 1f), c.legs.GetTargetPosition(new Vector3(1f, 1f, 1f), Vector3.zero));
        c.legs.floorHeight = 0f;
        Run(0.1f);
        // The body is given a height and a speed so the teleport's effect on each can be seen.
        c.body.position = new Vector3(0f, 0.5f, 0f);
        c.body.velocity = new Vector3(3f, 0f, 0f);
        c.legs.Teleport(new Vector3(5f, 3f, 5f), Quaternion.AngleAxis(90f, Vector3.up));
        // The body keeps its own height of 0.5 rather than the 3 passed in, and its velocity is
        // cleared.
        Assert.Equal(new Vector3(5f, 0.5f, 5f), c.body.position);
        Assert.Equal(Vector3.zero, c.body.velocity);
        // Each foot is placed straight below its root, at y 0.
        Assert.Equal(c.leftRoot.position.withY(0f), c.leftFoot.position);
        Assert.Equal(c.rightRoot.position.withY(0f), c.rightFoot.position);
    }

    [Fact]
    public void LegsStepOneAtATimeTheOtherFootFirstAndFootstepsNeedAGrant()
    {
        Character c = null;
        AudioPolice police = null;
        Build(() =>
        {
            // Limit 6 with a 0.5 second cooldown leaves room for footstep grants.
            police = Police(6, 0.5f);
            c = new Character("Walker", Vector3.zero, 0f);
        });
        Run(0.5f);
        // Which feet move in each frame until both have settled.
        Func<List<string>> steps = () =>
        {
            var moves = new List<string>();
            for (int i = 0; i < 120; i++)
            {
                // Position plus forward changes when a foot either moves or turns, so both count
                // as a step.
                Vector3 left = c.leftFoot.position + c.leftFoot.forward, right = c.rightFoot.position + c.rightFoot.forward;
                Host.Step();
                string moved = (left != c.leftFoot.position + c.leftFoot.forward ? "L" : "") + (right != c.rightFoot.position + c.rightFoot.forward ? "R" : "");
                // Consecutive frames with the same feet moving are collapsed, so a list of R then
                // L means the right foot settled before the left started.
                if (moved != "" && (moves.Count == 0 || moves.Last() != moved)) moves.Add(moved);
            }
            return moves;
        };
        police.banAll = true;
        int from = Host.Lines.Count;
        // Only the left foot is turned, and with every request banned its step prints no footstep.
        c.leftFoot.Rotate(Vector3.up, 90f);
        Assert.Equal(new[] { "L" }, steps());
        Assert.False(Printed(from, "footstep plays"));
        police.banAll = false;
        // Turning the body makes both feet step; the left has just stepped, so the right goes
        // first.
        c.body.rotation = Quaternion.AngleAxis(90f, Vector3.up);
        Assert.Equal(new[] { "R", "L" }, steps());
        Assert.True(Printed(from, "Walker footstep plays"));
    }

    [Fact]
    public void KeyboardFreezeOnlyBrakesAndMindControlKeepsTheScriptsInput()
    {
        Character c = null;
        KeyboardController keys = null;
        Build(() =>
        {
            c = new Character("Player", Vector3.zero, 0f, false, false);
            keys = c.AddKeyboard();
        });
        // The axis stays at 1 for the whole test; only the freeze and mind control flags change
        // what reaches moveInput.
        Host.SetAxis("Horizontal", 1f);
        keys.freeze = true;
        c.body.velocity = new Vector3(0f, 0f, 3f);
        Run(0.3f);
        Assert.Equal(Vector3.zero, (Vector3)keys.moveInput);
        // While frozen, the forward speed of 3 must fall below 2.5 in 0.3 seconds, with no
        // sideways velocity from the held axis and no turn.
        Assert.True(c.body.velocity.magnitude < 2.5f && Mathf.Abs(c.body.velocity.x) < 1e-4f);
        Assert.Equal(Vector3.forward, c.body.transform.forward);
        keys.freeze = false;
        keys.mindControlled = true;
        keys.moveInput = new Vector2(0f, -1f);
        Run(0.3f);
        // A Vector2 of (0, -1) widens to (0, -1, 0), which is Vector3.down, so the script's value
        // survived the frames.
        Assert.Equal(Vector3.down, (Vector3)keys.moveInput);
        keys.mindControlled = false;
        Run(0.1f);
        // Once released, moveInput is read from the axis again: (1, 0) widens to Vector3.right.
        Assert.Equal(Vector3.right, (Vector3)keys.moveInput);
    }

    [Fact]
    public void HandRisesToTheNearestRegisteredBodyInRangeAndAngleElseIdles()
    {
        Character c = null;
        HandShakeReady ready = null;
        Transform[] t = null;
        Build(() =>
        {
            c = new Character("Player", Vector3.zero, 0f, false, false);
            ready = c.AddReady();
            // Targets at distances 1 behind, 5 ahead, 2.5 ahead and about 2.24 ahead and to the
            // side.
            t = new[] { new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, 2.5f), new Vector3(1f, 0f, 2f) }
                .Select(p => Character.Point(null, "Target", p.x, p.y, p.z)).ToArray();
        });
        foreach (Transform target in t) ready.AddShakeTarget(target);
        Run(1f);
        // The side target wins over the one at 2.5 as the nearer, and the one at distance 1 lies
        // behind.
        Assert.Same(t[3], ready.shakeTarget);
        Assert.True(Vector3.Distance(c.handTarget.position, c.handIdle.position) > 0.2f);
        // Left with only the targets behind and 5 ahead, the hand picks none and goes back to
        // idle.
        ready.RemoveShakeTarget(t[3]);
        ready.RemoveShakeTarget(t[2]);
        Run(1.5f);
        Assert.Null(ready.shakeTarget);
        Assert.True(Vector3.Distance(c.handTarget.position, c.handIdle.position) < 0.01f);
    }

    [Fact]
    public void HandShakeManShakesOnlyWhenBothFaceEachOtherInRange()
    {
        Character player = null, stranger = null;
        HandShakeMan man = null;
        Build(() =>
        {
            Scenes.Managers();
            player = new Character("Player", Vector3.zero, 180f, false, false);
            KeyboardController keys = player.AddKeyboard();
            stranger = new Character("Stranger", new Vector3(0f, 0f, 2f), 180f, false, false);
            man = stranger.AddHandShakeMan(player, keys);
        });
        // Player now faces +z toward the stranger, who faces -z, but they stand 2 apart.
        player.body.rotation = Quaternion.identity;
        Run(0.5f);
        Assert.False(man.shaking);
        stranger.body.position = new Vector3(0f, 0f, 1f);
        // Now 1 apart, but the player is turned away.
        player.body.rotation = Quaternion.AngleAxis(180f, Vector3.up);
        Run(0.5f);
        Assert.False(man.shaking);
        player.body.rotation = Quaternion.identity;
        // Close and facing each other: shaking starts within 0.1 seconds.
        Run(0.1f);
        Assert.True(man.shaking);
    }

    [Fact]
    public void HandShakersPairBothWaysWithTheNearestFreeOneAndStopTheirMover()
    {
        HandShaker[] h = null;
        Build(() =>
        {
            Scenes.Managers();
            // Shakers at z 0, 1.5 and -2, all facing +x: the first two are 1.5 apart, the third is
            // 2 from its nearest.
            h = new[] { 0f, 1.5f, -2f }.Select(z =>
            {
                var c = new Character("Shaker", new Vector3(0f, 0f, z), 90f, false, false);
                return c.AddHandShaker(c.root.AddComponent<Mover>());
            }).ToArray();
        });
        Run(0.1f);
        // The pair point at each other, and the third finds no free partner, so only its Mover
        // stays enabled.
        Assert.Same(h[1], h[0].approaching);
        Assert.Same(h[0], h[1].approaching);
        Assert.Null(h[2].approaching);
        Assert.False(h[0].mover.enabled || h[1].mover.enabled);
        Assert.True(h[2].mover.enabled);
    }

    [Fact]
    public void SpringHandsStillLinkAfterASceneOfUnpairedShakersUnloads()
    {
        // The first scene's shakers are out of range, so they are left unpaired where the next
        // scene's shakers stand.
        foreach (float range in new[] { 0f, 2f })
        {
            // The first pass builds with range 0 so nothing pairs; the second builds a fresh Rules
            // scene with range 2.
            Build(() =>
            {
                Prototype.Spring();
                foreach (HandShakerSpring s in Object.FindObjectsOfType<HandShakerSpring>()) s.shakeRange = range;
            });
            Run(0.5f);
        }
        Assert.All(Object.FindObjectsOfType<HandShakerSpring>(), s => Assert.True(s.isShaking));
    }

    [Fact]
    public void ClickBodyGetsTheHeldButtonOnEveryPhysicsStepOfASlowFrame()
    {
        float normal = Host.FrameTime;
        var travelled = new List<float>();
        foreach (float frameTime in new[] { normal, 0.05f })
        {
            // Each pass builds the controllers scene anew, holds the mouse button on ClickPixel
            // for one second and measures how far the click body went.
            Build(() => Prototype.Controllers());
            Rigidbody body = Object.FindObjectsOfType<ClickController>()[0].body;
            Vector3 start = body.position;
            Host.FrameTime = frameTime;
            Host.SetMouse(Prototype.ClickPixel, true);
            Run(1f);
            // The frame time is restored before the next pass and before any later test.
            Host.FrameTime = normal;
            travelled.Add(Vector3.Distance(start, body.position));
        }
        // The slow-frame distance must be within 20 percent of the normal one, which fails if the
        // held button reached only one of the physics steps in each slow frame.
        Assert.InRange(travelled[1], travelled[0] * 0.8f, travelled[0] * 1.2f);
    }

    [Fact]
    public void CrowdRangeIsStrictAndHoldsTheAskerAndBoidsOutsideTurnToTheOrigin()
    {
        Boid[] boids = null;
        Build(() =>
        {
            Scenes.Managers();
            // Boids at x 0, 1.9, 2 and 15, inside bounds of plus or minus 10 except the last.
            boids = new[] { 0f, 1.9f, 2f, 15f }.Select(x =>
            {
                var c = new Character("Boid", new Vector3(x, 0f, 0f), 0f, false, false);
                Boid boid = c.root.AddComponent<Boid>();
                boid.body = c.body;
                boid.turnSpeed = 90f;
                (boid.minX, boid.maxX, boid.minZ, boid.maxZ) = (-10f, 10f, -10f, 10f);
                return boid;
            }).ToArray();
        });
        // Range 2 from the origin keeps the boid at 0 and the one at 1.9 and drops the one at
        // exactly 2.
        Assert.Equal(boids.Take(2), CrowdManager.Instance.GetBodiesWithinRange(Vector3.zero, 2f));
        Run(2.1f);
        // The boid at x 15 starts facing +z and turns 90 degrees toward -x at 90 degrees per
        // second.
        Assert.True(Vector3.Angle(boids[3].body.transform.forward, Vector3.left) < 1f);
    }

    /// <summary>
    /// A Charger on a fresh Character with very wide z bounds, turned into a prefab for the spawner
    /// to copy.
    /// </summary>
    static GameObject ChargerPrefab()
    {
        var c = new Character("Charger", Vector3.zero, 0f, false, false);
        Charger charger = c.root.AddComponent<Charger>();
        charger.body = c.body;
        charger.turnSpeed = 90f;
        (charger.minZ, charger.maxZ) = (-1000f, 1000f);
        return Host.Prefab(c.root);
    }

    [Fact]
    public void ChargersComeRarerAndWeakerOverTheDecayAndOnlyTurnOnceTheyLook()
    {
        ChargerSpawner spawner = null;
        Build(() =>
        {
            spawner = new GameObject("Spawner").AddComponent<ChargerSpawner>();
            spawner.chargerPrefab = ChargerPrefab();
            spawner.direction = Vector3.forward;
            (spawner.startDelay, spawner.moveDecayStart, spawner.moveDecayTime) = (0.5f, 1f, 4f);
            (spawner.minCooldown, spawner.maxCooldown, spawner.maxMoveForce, spawner.minMoveForce) = (0.5f, 1.5f, 10f, 2f);
        });
        var spawned = new List<(float time, float force)>();
        for (float end = Time.time + 10f; Time.time < end;)
        {
            Host.Step();
            Charger[] all = Object.FindObjectsOfType<Charger>();
            // A new spawn is noticed by the count growing, and the last found charger's moveForce
            // is recorded with the time.
            if (all.Length > spawned.Count) spawned.Add((Time.time, all.Last().moveForce));
        }
        Assert.Equal(10f, spawned[0].force);
        Assert.Equal(2f, spawned.Last().force);
        for (int i = 1; i < spawned.Count; i++)
        {
            // How far the spawn's force has decayed from 10 toward 2; for example a force of 6
            // gives alpha 0.5, so the gap before it must be close to Lerp(0.5, 1.5, 0.5) = 1
            // second.
            float alpha = Mathf.InverseLerp(10f, 2f, spawned[i].force);
            // The gap may run up to one 60 Hz frame late, plus a small margin, but never early.
            Assert.InRange(spawned[i].time - spawned[i - 1].time - Mathf.Lerp(0.5f, 1.5f, alpha), -0.001f, 1f / 60f + 0.001f);
        }

        // With spawning stopped, the newest charger gets a player one unit to its right.
        spawner.enabled = false;
        Charger last = Object.FindObjectsOfType<Charger>().Last();
        last.lookAt = new GameObject("Player").transform;
        last.lookAt.position = last.body.position + Vector3.right;
        float speed = last.body.velocity.magnitude;
        for (int i = 0; i < 120; i++)
        {
            Host.Step();
            // While it turns to look, its speed never rises from one frame to the next.
            Assert.True(last.body.velocity.magnitude <= speed);
            speed = last.body.velocity.magnitude;
        }
        Assert.True(Vector3.Angle(last.body.transform.forward, (last.lookAt.position - last.body.position).withY(0f)) < 1f);
    }

    [Fact]
    public void CongaSpawnerRetriesABlockedSpawnAndDespawnsOnlyLooseGuys()
    {
        Character leader = null;
        CongaSpawner spawner = null;
        Build(() =>
        {
            leader = new Character("Leader", Vector3.zero, 0f, false, false);
            var model = new Character("Conga Guy", Vector3.zero, 0f, false, false);
            model.root.AddComponent<CongaFollower>().body = model.body;
            spawner = new GameObject("Spawner").AddComponent<CongaSpawner>();
            (spawner.congaGuyPrefab, spawner.congaLeader) = (Host.Prefab(model.root), leader.body.transform);
            (spawner.spawnRange, spawner.spawnCooldown, spawner.spawnRadius, spawner.despawnRange) = (5f, 1f, 1f, 10f);
        });
        Run(2.5f);
        // Only one guy exists after 2.5 seconds because he stands on the spawn point and blocks
        // each later spawn.
        CongaFollower first = Object.FindObjectsOfType<CongaFollower>().Single();
        // Moving him off the spawn point lets the blocked spawn go through within 0.05 seconds.
        first.body.position = new Vector3(3f, 0f, 5f);
        Run(0.05f);
        CongaFollower second = Object.FindObjectsOfType<CongaFollower>().Single(g => g != first);
        second.following = leader.body.transform;
        // Both are moved 20 away, past the despawn range; only the one with nothing to follow is
        // removed.
        first.body.position = second.body.position = new Vector3(20f, 0f, 0f);
        Run(0.05f);
        // Unity's equality treats a destroyed object as null.
        Assert.True(first == null);
        Assert.True(second != null);
    }

    [Fact]
    public void AvoiderSpawnerCountsEachShakerOnceDespawnsOnlyLooseOnesAndEndsOnce()
    {
        Character player = null;
        AvoiderSpawner spawner = null;
        Build(() =>
        {
            Scenes.Managers();
            player = new Character("Player", Vector3.zero, 0f, false, false);
            var model = new Character("Avoider", Vector3.zero, 0f, false, false);
            Avoider avoider = model.root.AddComponent<Avoider>();
            avoider.body = model.body;
            // The avoider's HandShaker has an approach range of 1.5; the spawner needs 3 shakers
            // before it triggers the next scene.
            model.AddHandShaker(avoider).approachRange = 1.5f;
            spawner = new GameObject("Spawner").AddComponent<AvoiderSpawner>();
            (spawner.avoiderPrefab, spawner.avoidTarget, spawner.canvasAnim) = (Host.Prefab(model.root), player.body.transform, Scenes.Canvas());
            (spawner.spawnRange, spawner.spawnRadius, spawner.despawnRange, spawner.minShakers, spawner.spawnCooldown) = (5f, 1f, 30f, 3, 1f);
            (spawner.sceneDelay, spawner.nextScene) = (0.5f, "Empty");
        });
        // Each spawn is blocked past the cooldown, until the one before is moved off the spawn point.
        var places = new[] { (10f, 0f, 90f), (10.8f, 0f, -90f), (-3f, 0f, 90f), (-3f, 6f, -90f), (0f, -12f, 0f) };
        var avoiders = new List<HandShaker>();
        Run(1.1f);
        foreach ((float x, float z, float facing) in places)
        {
            // The one HandShaker not yet recorded is the newest spawn.
            HandShaker fresh = Object.FindObjectsOfType<HandShaker>().Except(avoiders).Single();
            // Waiting past the cooldown while it still blocks the spawn point, then moving it
            // away.
            Run(1.2f);
            fresh.body.position = new Vector3(x, 0f, z);
            fresh.body.rotation = Quaternion.AngleAxis(facing, Vector3.up);
            avoiders.Add(fresh);
            Run(0.1f);
        }
        // A huge cooldown stops any further spawns.
        spawner.spawnCooldown = 1e9f;
        int from = Host.Lines.Count;
        Run(1.5f);
        // The avoiders at x 10 and 10.8 face each other and shake, but two shakers are below the
        // minimum of 3, so no outro.
        Assert.True(avoiders[0].shaking && avoiders[1].shaking);
        Assert.False(Printed(from, "trigger Outro"));
        // At 9 the avoider at distance 12 is loose and is despawned; the pair at about 10 is
        // shaking and is kept, and the others are within range.
        spawner.despawnRange = 9f;
        Run(0.1f);
        Assert.Equal(new[] { true, true, true, true, false }, avoiders.Select(a => a != null));
        // Placed 0.8 from the third and facing it, the fourth pairs with it, bringing the shakers
        // to 4.
        avoiders[3].body.position = new Vector3(-2.2f, 0f, 0f);
        // Steps until the scene changes, with a 10 second cap.
        for (float end = Time.time + 10f; Host.Scene == "Rules" && Time.time < end;) Host.Step();
        Assert.Equal("Empty", Host.Scene);
        // The outro message must appear exactly once across all those frames.
        Assert.Single(Host.Lines.Skip(from), l => l.Contains("trigger Outro"));
    }

    [Fact]
    public void CenterManLeavesForGood()
    {
        CenterMan man = null;
        Build(() =>
        {
            // Starts 5 from the center facing it, with a radius of 2.
            var c = new Character("CenterMan", new Vector3(0f, 0f, 5f), 180f, false, false);
            c.body.drag = 0.3f;
            man = c.root.AddComponent<CenterMan>();
            (man.body, man.center, man.radius, man.moveForce, man.turnSpeed) = (c.body, new GameObject("Center").transform, 2f, 4f, 180f);
        });
        Run(6f);
        // After 6 seconds it is outside the radius.
        Assert.True(man.body.position.magnitude > 2f);
        // Put back inside with no speed, it still ends up beyond 1.5 a second later.
        man.body.position = new Vector3(0f, 0f, 1f);
        man.body.velocity = Vector3.zero;
        Run(1f);
        Assert.True(man.body.position.magnitude > 1.5f);
    }

    [Fact]
    public void HeadIgnoresAnOverrideOutsideItsNeckRotation()
    {
        Character c = null;
        Build(() =>
        {
            Scenes.Managers();
            c = new Character("Head", Vector3.zero, 0f, false);
        });
        // A target straight to the side, 90 degrees from forward, which the neck does not turn
        // toward.
        c.head.overrideTarget = Character.Point(null, "Side", 5f, 1.6f, 0f);
        Run(2f);
        Assert.True(Vector3.Angle(c.neck.up, Vector3.forward) < 1f);
        // A target ahead and slightly to the side, which the neck does follow.
        c.head.overrideTarget.position = new Vector3(2f, 1.6f, 5f);
        Run(2f);
        Assert.True(Vector3.Angle(c.neck.up, new Vector3(2f, 0f, 5f)) < 1f);
    }

    [Fact]
    public void CorridorCameraNeverBacksUp()
    {
        CorridorCamera cam = null;
        Transform target = null;
        Build(() =>
        {
            target = new GameObject("Target").transform;
            cam = new GameObject("Camera").AddComponent<CorridorCamera>();
            (cam.target, cam.targetX, cam.lerpSpeed, cam.anticipation) = (target, 5f, 2f, 1f);
        });
        float x = 0f;
        // The target sits at x 3, then -3, then 9, for 100 frames each, and after every step the
        // camera's x must not be below the last one.
        for (int i = 0; i < 300; i++)
        {
            target.position = new Vector3(i < 100 ? 3f : i < 200 ? -3f : 9f, 0f, 0f);
            Host.Step();
            Assert.True(cam.transform.position.x >= x);
            x = cam.transform.position.x;
        }
        // Though the target reached 9, the camera ends above 4.5 and no further than targetX 5.
        Assert.True(x > 4.5f && x <= 5f);
    }
}
