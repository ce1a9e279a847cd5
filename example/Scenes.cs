/*
 * Registers every scene name with the Host under a builder, then drives play: each builder creates
 * the scene's objects, wires their fields and returns a Scene with a scripted user and a status
 * line, which Register's wrapper stores in Current. Play loads a scene, then repeatedly runs
 * Current.User to set input, steps the Host, and prints Current.Status once per simulated second.
 * Game scenes name their successor in nextScene fields, from Intro through Corridor, Conga,
 * Avoiders and End to Credits, and whenever a scene loads its builder runs through the wrapper and
 * Current switches to it.
 */
using System;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The host's part: a builder per scene that sets up the scene's objects as its scene file would,
/// a scripted user per scene, and a status line of what the scene turns on.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Both members default to doing nothing and an empty line, so a builder sets only what it
    /// uses; Sumo and Spring set only Status.
    /// </summary>
    public class Scene
    {
        public Action User = () => { };
        public Func<string> Status = () => "";
    }

    /// <summary>
    /// Replaced on every scene build; Play reads it on each step, so after a scene change it calls
    /// the new scene's user and status.
    /// </summary>
    public static Scene Current;
    /// <summary>
    /// Program plays these for a fixed span instead of waiting for Quit.
    /// </summary>
    public static readonly string[] Prototypes = { "Controllers", "Sumo", "Spring" };

    public static void RegisterAll()
    {
        Register("Intro", Intro);
        Register("Corridor", Corridor);
        Register("Conga", Conga);
        Register("Avoiders", Avoiders);
        Register("End", End);
        Register("Credits", Credits);
        Register("Controllers", Prototype.Controllers);
        Register("Sumo", Prototype.Sumo);
        Register("Spring", Prototype.Spring);
    }

    /// <summary>
    /// Before each build the four axes are zeroed and the mouse released, so the previous scene's
    /// user leaves no input held: Avoiders holds Vertical at 1, and End starts from 0 until its own
    /// user sets the axes.
    /// </summary>
    public static void Register(string name, Func<Scene> build) => Host.Register(name, () =>
    {
        foreach (string axis in new[] { "Horizontal", "Vertical", "Mouse X", "Mouse Y" }) Host.SetAxis(axis, 0f);
        Host.SetMouse(Vector3.zero, false);
        Current = build();
    });

    /// <summary>
    /// Plays from scene, with each scene's user, until Quit, until stop says so or until seconds of
    /// simulated time pass; prints a status line each simulated second. True when the game quit.
    /// </summary>
    public static bool Play(string scene, float seconds, Func<bool> stop = null)
    {
        Host.Load(scene);
        // The first status line comes one second after the start, and adding 1 to status rather
        // than restarting from Time.time keeps the lines on whole seconds from the start even when
        // a step overshoots.
        float end = Time.time + seconds, status = Time.time + 1f;
        // A null stop counts as never stopping.
        while (!Host.Quit && Time.time < end && !(stop?.Invoke() ?? false))
        {
            // User runs before Step so the scripts read this frame's input during it.
            Current.User();
            Host.Step();
            if (Time.time >= status)
            {
                status += 1f;
                Host.Print($"{Host.Scene}: {Current.Status()}");
            }
        }
        // False when the time ran out or stop ended the loop first.
        return Host.Quit;
    }

    /// <summary>
    /// Each game scene calls this first; the rumble emitter sits on the managers object itself,
    /// which is where Avoiders' status reads it from.
    /// </summary>
    public static Transform Managers()
    {
        var go = new GameObject("Managers");
        AudioPolice police = go.AddComponent<AudioPolice>();
        police.limit = 6;
        police.cooldown = 0.5f;
        police.rumbleEmitter = go.AddComponent<StudioEventEmitter>();
        CrowdManager crowd = go.AddComponent<CrowdManager>();
        crowd.flockRange = 4f;
        crowd.flockAlignment = 0.5f;
        crowd.flockCohesion = 0.3f;
        crowd.flockSeparation = 0.6f;
        return go.transform;
    }

    /// <summary>
    /// Every canvas has the Outro trigger; an optional state gets its own trigger and an exit after
    /// seconds, e.g. Intro's title enters ShowTitle on that trigger and reads as Done once 3
    /// seconds have passed.
    /// </summary>
    public static Animator Canvas(string state = null, float seconds = 0f, string next = null)
    {
        Animator anim = new GameObject("Canvas").AddComponent<Animator>();
        anim.triggers["Outro"] = "Outro";
        if (state != null)
        {
            anim.triggers[state] = state;
            anim.exits[state] = (seconds, next);
        }
        return anim;
    }

    public static Camera MainCamera(Vector3 position, Vector3 lookAt)
    {
        var cam = new GameObject("Main Camera");
        cam.transform.position = position;
        // position must differ from lookAt, since the look direction is their difference.
        cam.transform.rotation = Quaternion.LookRotation(lookAt - position);
        return cam.AddComponent<Camera>();
    }

    /// <summary>Holds the axes toward a point on the floor.</summary>
    static void Head(Rigidbody from, Vector3 to)
    {
        // Horizontal gets the x and Vertical the z of the unit direction, e.g. from (0, 0, -12) to
        // (0, 0, -4) gives Horizontal 0 and Vertical 1; a diagonal target gives about 0.71 on
        // each.
        Vector3 d = (to - from.position).normalized;
        Host.SetAxis("Horizontal", d.x);
        Host.SetAxis("Vertical", d.z);
    }

    /// <summary>
    /// Only x and z are printed, with one decimal.
    /// </summary>
    public static string P(Vector3 v) => $"({v.x:0.0}, {v.z:0.0})";

    static Scene Intro()
    {
        Managers();
        // The player starts at x -7 facing +x and the stranger at x 3, so a held Horizontal of 1
        // points the player toward him.
        var player = new Character("Player", new Vector3(-7f, 0f, 0f), 90f);
        KeyboardController keys = player.AddKeyboard();
        player.AddReady();
        FollowCam follow = MainCamera(new Vector3(-7f, 8f, -8f), new Vector3(-7f, 0f, 0f)).gameObject.AddComponent<FollowCam>();
        follow.target = player.body.transform;
        follow.smoothTime = 0.5f;
        follow.anticipation = 1f;

        var stranger = new Character("Stranger", new Vector3(3f, 0f, 0f), -50f);
        HandShakeMan man = stranger.AddHandShakeMan(player, keys);

        IntroWalker walker = new GameObject("IntroWalker").AddComponent<IntroWalker>();
        walker.keyboardController = keys;
        walker.targetXPosition = -4f;
        walker.tutorialGroup = new GameObject("Tutorial").AddComponent<CanvasGroup>();
        walker.tutorialGroup.alpha = 0f;
        walker.startDelay = 1f;
        walker.tutorialFadeTime = 1f;
        walker.tutorialDelay = 1f;
        walker.handShakeMan = man;
        walker.titleAnimator = Canvas("ShowTitle", 3f, "Done");
        walker.titleAnimator.name = "Title";
        walker.closeUpDelay = 1f;
        walker.closeupCamPivot = new GameObject("CloseupPivot").transform;
        walker.closeupCam = Character.Point(walker.closeupCamPivot, "CloseupCam", 0f, 1.5f, -3f).gameObject;
        walker.closeupCam.AddComponent<Camera>();
        // The close-up camera starts inactive; the status line shows when it turns on.
        walker.closeupCam.SetActive(false);
        walker.titleDelay = 1f;
        walker.nextScene = "Corridor";

        // shown latches: once the tutorial alpha has reached 1 it stays true, even if the tutorial
        // fades out again.
        bool shown = false;
        return new Scene
        {
            // No key until the tutorial is fully shown, then toward the stranger until the shake.
            User = () =>
            {
                shown |= walker.tutorialGroup.alpha >= 1f;
                // The key is let go while the stranger is shaking and held again after the shake
                // ends.
                Host.SetAxis("Horizontal", shown && !man.shaking ? 1f : 0f);
            },
            Status = () => $"player {P(player.body.position)} frozen {keys.freeze} tutorial {walker.tutorialGroup.alpha:0.00} " +
                $"stranger facing {Vector3.SignedAngle(Vector3.forward, stranger.body.transform.forward, Vector3.up):0} hand {stranger.handTarget.position.y:0.00} " +
                $"shaking {man.shaking} closeup {walker.closeupCam.activeSelf}",
        };
    }

    static Scene Corridor()
    {
        Managers();
        var player = new Character("Player", new Vector3(-10f, 0f, 0f), 90f);
        KeyboardController keys = player.AddKeyboard();
        Walker walker = player.root.AddComponent<Walker>();
        walker.keyboardController = keys;
        walker.targetXPosition = -8f;
        walker.startDelay = 0.5f;
        walker.respawnDelay = 0.3f;
        CorridorCamera cam = MainCamera(new Vector3(-10f, 6f, -8f), new Vector3(-10f, 0f, 0f)).gameObject.AddComponent<CorridorCamera>();
        cam.target = player.body.transform;
        cam.targetX = 8f;
        cam.lerpSpeed = 2f;
        cam.anticipation = 2f;

        // The stranger's finished shake calls StopChargers on this corridor, wired below.
        Corridor corridor = new GameObject("Corridor").AddComponent<Corridor>();
        corridor.player = player.body.transform;
        corridor.minZ = -2.5f;
        corridor.maxZ = 2.5f;
        corridor.endDelay = 2f;
        corridor.sceneDelay = 2f;
        corridor.canvasAnim = Canvas();
        corridor.nextScene = "Conga";

        // The charger model has neither legs nor head, and both spawners use its root as their
        // prefab.
        var model = new Character("Charger", Vector3.zero, 0f, false, false);
        Charger charger = model.root.AddComponent<Charger>();
        charger.body = model.body;
        charger.turnSpeed = 180f;
        charger.minZ = -5f;
        charger.maxZ = 5f;
        Clapper clapper = model.root.AddComponent<Clapper>();
        clapper.hands = new[] { model.handTarget, model.offhandTarget };
        clapper.clapSpeed = 10f;
        clapper.clapCurveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // The out curve reaches 0.8 at half its time and 1 at the end, while the in curve is
        // linear.
        clapper.clapCurveOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.8f), new Keyframe(1f, 1f));
        Host.Prefab(model.root);
        // Two spawners at x -4 and 2, both at z -4.5, just inside the chargers' minZ of -5, with
        // direction +z.
        foreach (float x in new[] { -4f, 2f })
        {
            var spawnerObject = new GameObject("ChargerSpawner");
            spawnerObject.transform.position = new Vector3(x, 0f, -4.5f);
            ChargerSpawner spawner = spawnerObject.AddComponent<ChargerSpawner>();
            spawner.chargerPrefab = model.root;
            spawner.direction = Vector3.forward;
            spawner.startDelay = 1f;
            spawner.maxMoveForce = 12f;
            spawner.minMoveForce = 4f;
            spawner.minCooldown = 1f;
            spawner.maxCooldown = 4f;
            spawner.moveDecayStart = 1f;
            spawner.moveDecayTime = 15f;
        }

        var stranger = new Character("Stranger", new Vector3(8f, 0f, 0f), -90f);
        HandShakeMan man = stranger.AddHandShakeMan(player, keys);
        man.onHandShakeFinished.AddListener(corridor.StopChargers);

        // phase rises when mindControlled is true at an even phase or false at an odd one, so it
        // steps 0 to 1 when mindControlled first turns true, 1 to 2 when it turns false, and 3 and
        // 4 the same way on the next true and false; it moves at most one step per frame and stops
        // at 4.
        int phase = 0;
        // Collects every charger seen at a status line, so the count includes ones already gone,
        // but only those alive when some line was printed.
        var spawned = new System.Collections.Generic.HashSet<Charger>();
        return new Scene
        {
            // Phases follow the walks in: after the first, a step out of the corridor; after the
            // second, right to the stranger.
            User = () =>
            {
                if (phase < 4 && keys.mindControlled == (phase % 2 == 0)) phase++;
                Host.SetAxis("Vertical", phase == 2 ? -1f : 0f);
                Host.SetAxis("Horizontal", phase == 4 && !man.shaking ? 1f : 0f);
            },
            Status = () =>
            {
                Charger[] chargers = UnityEngine.Object.FindObjectsOfType<Charger>();
                // With no chargers newest is null and the force prints as 0.
                Charger newest = chargers.OrderBy(c => c.startTime).LastOrDefault();
                spawned.UnionWith(chargers);
                return $"player {P(player.body.position)} walking {keys.mindControlled} chargers {chargers.Length} spawned {spawned.Count} " +
                    $"newest force {(newest ? newest.moveForce : 0f):0.0} spawners on {UnityEngine.Object.FindObjectsOfType<ChargerSpawner>().Count(s => s.enabled)} " +
                    $"shaking {man.shaking} turned to player {chargers.Count(c => c.lookAt)}";
            },
        };
    }

    static Scene Conga()
    {
        Managers();
        var player = new Character("Player", Vector3.zero, 0f);
        KeyboardController keys = player.AddKeyboard();
        player.AddReady();
        CongaLeader leader = player.root.AddComponent<CongaLeader>();
        leader.body = player.body;
        leader.congaLimit = 5;
        leader.endDelay = 3f;
        leader.canvasAnim = Canvas();
        leader.nextScene = "Avoiders";
        MainCamera(new Vector3(0f, 10f, -8f), Vector3.zero);

        // Each guy joins the line through JoinCongaLine when his shake finishes; a null target
        // also leaves his HandShakeMan without the keyboard controller.
        Func<Vector3, float, Character, Character> congaGuy = (position, facing, target) =>
        {
            var guy = new Character("Conga Guy", position, facing);
            CongaFollower follower = guy.root.AddComponent<CongaFollower>();
            follower.body = guy.body;
            follower.moveForce = 15f;
            follower.turnSpeed = 270f;
            follower.stopForce = 10f;
            follower.maxStopForce = 20f;
            follower.followDistance = 1.2f;
            HandShakeMan man = guy.AddHandShakeMan(target, target == null ? null : keys);
            man.onHandShakeFinished.AddListener(follower.JoinCongaLine);
            return guy;
        };
        // The one standing in the scene is aimed at the player; the spawned ones share his target.
        congaGuy(new Vector3(1f, 0f, 5f), 180f, player);
        // The prefab guy is built at the origin with no target.
        GameObject prefab = Host.Prefab(congaGuy(Vector3.zero, 0f, null).root);

        CongaSpawner spawner = new GameObject("CongaSpawner").AddComponent<CongaSpawner>();
        spawner.congaGuyPrefab = prefab;
        spawner.congaLeader = player.body.transform;
        spawner.despawnRange = 6f;
        spawner.spawnRange = 5f;
        spawner.randomRange = 2f;
        spawner.spawnCooldown = 1.5f;
        spawner.spawnRadius = 2f;

        // Keeps followers after they are destroyed; the c check below skips those, and the status
        // counts them as despawned.
        var seen = new System.Collections.Generic.HashSet<CongaFollower>();
        return new Scene
        {
            // Heads for the nearest guy not yet in the line.
            User = () =>
            {
                seen.UnionWith(UnityEngine.Object.FindObjectsOfType<CongaFollower>());
                // The nearest follower that is neither in the line nor shaking; with none, the
                // axes keep their last values.
                CongaFollower target = seen.Where(c => c && !c.following && !c.GetComponent<HandShakeMan>().shaking)
                    .OrderBy(c => Vector3.Distance(c.body.position, player.body.position)).FirstOrDefault();
                if (target) Head(player.body, target.body.position);
            },
            Status = () =>
            {
                CongaFollower[] guys = UnityEngine.Object.FindObjectsOfType<CongaFollower>();
                // The line in congaFollowers order, each with his gap to the one he follows and
                // the angle between his neck's up axis, which the Character rig points forward,
                // and that one's direction.
                var line = guys.Where(c => c.following).OrderBy(c => CongaFollower.congaFollowers.IndexOf(c.body.transform))
                    .Select(c => $"{Vector3.Distance(c.body.position, c.following.position):0.0}m/head {Vector3.Angle(c.GetComponent<HeadIK>().neck.up, c.following.position - c.body.position):0}deg");
                return $"player {P(player.body.position)} frozen {keys.freeze} guys {guys.Length} loose {guys.Count(c => !c.following)} despawned {seen.Count(c => !c)} " +
                    $"line {CongaFollower.congaFollowers.Count} [{string.Join(", ", line)}] sound banned {AudioPolice.Instance.banAll}";
            },
        };
    }

    static Scene Avoiders()
    {
        Transform managers = Managers();
        var player = new Character("Player", Vector3.zero, 0f);
        KeyboardController keys = player.AddKeyboard();
        // Set to 8, below the 20 that AddKeyboard gives.
        keys.moveForce = 8f;
        HandShakeReady ready = player.AddReady();
        MainCamera(new Vector3(0f, 12f, -10f), Vector3.zero);

        var model = new Character("Avoider", Vector3.zero, 0f);
        Avoider avoider = model.root.AddComponent<Avoider>();
        avoider.avoidRange = 3.5f;
        avoider.approachRange = 3f;
        avoider.approachAngle = 60f;
        avoider.body = model.body;
        avoider.moveForce = 3f;
        avoider.turnSpeed = 180f;
        // The avoider also gets a HandShaker with itself as mover, its approach range cut from 3
        // to 1.6.
        model.AddHandShaker(avoider).approachRange = 1.6f;

        AvoiderSpawner spawner = new GameObject("AvoiderSpawner").AddComponent<AvoiderSpawner>();
        spawner.avoiderPrefab = Host.Prefab(model.root);
        spawner.avoidTarget = player.body.transform;
        spawner.despawnRange = 6f;
        spawner.spawnRange = 5f;
        spawner.randomRange = 2f;
        spawner.spawnCooldown = 0.7f;
        spawner.spawnRadius = 2f;
        spawner.minShakers = 6;
        spawner.sceneLength = 25f;
        spawner.canvasAnim = Canvas();
        spawner.endDelay = 1f;
        spawner.alarmDelay = 1f;
        spawner.sceneDelay = 2f;
        spawner.nextScene = "End";

        // The user holds only Vertical, at 1 for the whole scene.
        return new Scene
        {
            User = () => Host.SetAxis("Vertical", 1f),
            Status = () =>
            {
                HandShaker[] shakers = UnityEngine.Object.FindObjectsOfType<HandShaker>();
                // Fleeing counts shakers not approaching that are within the avoiders' avoidRange
                // of 3.5 from the player.
                int fleeing = shakers.Count(h => !h.approaching && Vector3.Distance(h.body.position, player.body.position) < avoider.avoidRange);
                return $"player {P(player.body.position)} avoiders {shakers.Length} fleeing {fleeing} approaching {shakers.Count(h => h.approaching && !h.shaking)} " +
                    $"shaking {shakers.Count(h => h.shaking)} hand raised to {(ready.shakeTarget ? P(ready.shakeTarget.position) : "none")} " +
                    $"rumble {managers.GetComponent<StudioEventEmitter>()["Rumble"]:0.00} sound banned {AudioPolice.Instance.banAll}";
            },
        };
    }

    static Scene End()
    {
        Managers();
        var player = new Character("Player", new Vector3(0f, 0f, -12f), 0f);
        KeyboardController keys = player.AddKeyboard();
        MainCamera(new Vector3(0f, 14f, -20f), Vector3.zero);
        // Fourteen boids at random spots inside ±9, within their ±10 bounds; Program seeds Random
        // with 7, so the spots repeat from run to run.
        for (int i = 0; i < 14; i++)
        {
            // Boids are built without legs but with a head.
            var boidCharacter = new Character("Boid", new Vector3(Random.Range(-9f, 9f), 0f, Random.Range(-9f, 9f)), 0f, false);
            Boid boid = boidCharacter.root.AddComponent<Boid>();
            boid.body = boidCharacter.body;
            boid.moveForce = 3f;
            boid.turnSpeed = 90f;
            boid.minX = -10f;
            boid.maxX = 10f;
            boid.minZ = -10f;
            boid.maxZ = 10f;
            boidCharacter.AddHandShaker(boid).approachRange = 1.5f;
        }
        EndScene end = new GameObject("EndScene").AddComponent<EndScene>();
        end.keyboardController = keys;
        end.ambience = Character.Point(end.transform, "Ambience", 0f, 0f, 0f).gameObject.AddComponent<StudioEventEmitter>();
        end.startDelay = 2f;
        end.endDelay = 2f;
        end.sceneDelay = 2f;
        end.canvasAnim = Canvas();
        end.nextScene = "Credits";
        // The stranger stands 8 ahead of the player at z -4, turned 180° to face him.
        var stranger = new Character("Stranger", new Vector3(0f, 0f, -4f), 180f);
        HandShakeMan man = stranger.AddHandShakeMan(player, keys);
        // Finishing the shake with the stranger calls EndIt.
        man.onHandShakeFinished.AddListener(end.EndIt);

        return new Scene
        {
            User = () => Head(player.body, stranger.body.position),
            Status = () =>
            {
                Boid[] boids = UnityEngine.Object.FindObjectsOfType<Boid>();
                // Outside counts boids past ±10 on x or z, the bounds they were given.
                return $"player {P(player.body.position)} frozen {keys.freeze} boids outside {boids.Count(b => Mathf.Abs(b.body.position.x) > 10f || Mathf.Abs(b.body.position.z) > 10f)} " +
                    $"paired {boids.Count(b => b.GetComponent<HandShaker>().approaching)} shaking {boids.Count(b => b.GetComponent<HandShaker>().shaking)} player shaking {man.shaking}";
            },
        };
    }

    static Scene Credits()
    {
        Managers();
        MainCamera(new Vector3(0f, 15f, -15f), Vector3.zero);
        Crowd crowd = new GameObject("Crowd").AddComponent<Crowd>();
        crowd.music = Character.Point(crowd.transform, "Music", 0f, 0f, 0f).gameObject.AddComponent<StudioEventEmitter>();
        crowd.crowdDelay = 1f;
        crowd.musicDelay = 1f;
        crowd.creditDelay = 1f;
        crowd.crowdTime = 8f;
        crowd.quitDelay = 2f;
        crowd.canvasAnim = Canvas();
        crowd.creditRoll = crowd.canvasAnim.gameObject.AddComponent<CreditRoll>();
        crowd.creditRoll.container = Character.Point(crowd.canvasAnim.transform, "Credits", 0f, 0f, 0f).gameObject.AddComponent<RectTransform>();
        crowd.creditRoll.rollSpeed = 60f;
        crowd.crowd = new GameObject("People");
        Transform center = new GameObject("Center").transform;
        for (int i = 0; i < 8; i++)
        {
            // Eight men on a circle of radius 10 at 45° steps, each turned 180° from its angle to
            // face the center: i = 0 stands at (0, 0, 10) facing -z.
            var person = new Character("CenterMan", Quaternion.AngleAxis(45f * i, Vector3.up) * new Vector3(0f, 0f, 10f), 45f * i + 180f);
            person.root.transform.parent = crowd.crowd.transform;
            CenterMan man = person.root.AddComponent<CenterMan>();
            man.body = person.body;
            man.body.drag = 0.3f;
            man.moveForce = 4f;
            man.turnSpeed = 180f;
            man.center = center;
            man.radius = 2f;
        }
        // The People object is deactivated after all eight are parented under it, so they start
        // hidden.
        crowd.crowd.SetActive(false);

        return new Scene
        {
            Status = () =>
            {
                float[] distances = UnityEngine.Object.FindObjectsOfType<CenterMan>().Select(m => Vector3.Distance(m.body.position, center.position)).ToArray();
                // The length check keeps Average from throwing on an empty array.
                return $"crowd {crowd.crowd.activeSelf} distance to center {(distances.Length > 0 ? distances.Average() : 0f):0.0} credits at {crowd.creditRoll.container.anchoredPosition.y:0}";
            },
        };
    }
}
