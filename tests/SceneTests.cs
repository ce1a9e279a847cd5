/*
 * Scene tests play each scene through Scenes.Play with a per-frame watch callback, and record what
 * that callback sees in flags, maxima and sets. After the scene ends, each test checks which scene
 * came next, the recorded values and the printed lines. Play resets the random seed, the static
 * conga list and the scene registry before every run, so the tests do not depend on each other's
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>One test per scene's job: the scene runs with its scripted user, as the example joins it.</summary>
public class SceneTests
{
    /// <summary>
    /// Plays a scene until it loads the next one, the game quits or the time runs out; watch sees
    /// every frame of the scene. Gives the lines printed meanwhile.
    /// </summary>
    public static List<string> Play(string scene, float seconds, Action watch = null)
    {
        // A fixed seed makes random spawning repeat the same way on every run.
        Random.InitState(7);
        // The conga list is static and survives between plays, so it is cleared here or it would
        // still hold transforms from an earlier scene.
        CongaFollower.congaFollowers.Clear();
        Scenes.RegisterAll();
        // Host.Lines keeps growing across plays, so this index marks where this run's output
        // begins.
        int from = Host.Lines.Count;
        Scenes.Play(scene, seconds, () =>
        {
            // Returning true stops the run as soon as another scene is loaded, so watch never sees
            // frames of the next scene.
            if (Host.Scene != scene) return true;
            watch?.Invoke();
            return false;
        });
        List<string> lines = Host.Lines.Skip(from).ToList();
        // Every test fails if any line printed during its scene mentions an exception.
        Assert.DoesNotContain(lines, l => l.Contains("exception"));
        return lines;
    }

    static T One<T>() where T : Object => Object.FindObjectsOfType<T>().FirstOrDefault();

    static bool Has(List<string> lines, string text) => lines.Any(l => l.Contains(text));

    [Fact]
    public void IntroWalksInTeachesShakesAndShowsTheTitle()
    {
        bool frozen = false, freedAfter = false, shown = false, closeup = false;
        float hand = 0f;
        List<string> lines = Play("Intro", 60f, () =>
        {
            var keys = One<KeyboardController>();
            frozen |= keys.freeze;
            // This is only set once the keyboard has been frozen and is later seen unfrozen, so it
            // proves the order freeze, then release.
            freedAfter |= frozen && !keys.freeze;
            var walker = One<IntroWalker>();
            shown |= walker.tutorialGroup.alpha >= 1f;
            closeup |= walker.closeupCam.activeSelf;
            hand = Mathf.Max(hand, walker.handShakeMan.handTarget.position.y);
        });
        Assert.Equal("Corridor", Host.Scene);
        Assert.True(shown && frozen && freedAfter && closeup);
        Assert.True(hand > 1f);
        Assert.True(Has(lines, "Player footstep plays") && Has(lines, "jacketFastUp") && Has(lines, "trigger ShowTitle"));
    }

    [Fact]
    public void CorridorSendsChargersRespawnsThePlayerAndApplauds()
    {
        var chargers = new List<Charger>();
        var claps = new HashSet<Vector3>();
        bool respawned = false, ended = false, passed = false;
        List<string> lines = Play("Corridor", 90f, () =>
        {
            // Every charger is kept even after it is destroyed, so the list holds them in the
            // order they appeared.
            chargers.AddRange(Object.FindObjectsOfType<Charger>().Except(chargers));
            // Unity compares a destroyed object equal to null, so this becomes true once any
            // charger has been removed.
            passed |= chargers.Any(c => c == null);
            var player = One<Corridor>().player;
            // This counts only when the player is seen at x exactly -10 after more than two
            // chargers have appeared.
            respawned |= player.position.x == -10f && chargers.Count > 2;
            ended |= Object.FindObjectsOfType<ChargerSpawner>().All(s => !s.enabled) && Object.FindObjectsOfType<Charger>().All(c => c.lookAt == player);
            // Distinct clapping hand positions are collected only after the end state, so more
            // than ten means the hands kept moving.
            if (ended) claps.Add(One<Clapper>().hands[0].localPosition);
        });
        Assert.Equal("Conga", Host.Scene);
        Assert.True(respawned && ended && passed && claps.Count > 10);
        // The first charger seen must have a larger move force than the last one.
        Assert.True(chargers[0].moveForce > chargers.Last().moveForce);
        Assert.True(Has(lines, "applause") && Has(lines, "trigger Outro"));
    }

    [Fact]
    public void CongaLineGrowsInJoinOrderUntilTheLimit()
    {
        var guys = new HashSet<CongaFollower>();
        bool banned = false;
        Play("Conga", 120f, () =>
        {
            guys.UnionWith(Object.FindObjectsOfType<CongaFollower>());
            banned = One<AudioPolice>().banAll;
        });
        Assert.Equal("Avoiders", Host.Scene);
        Assert.True(banned);
        List<Transform> line = CongaFollower.congaFollowers;
        Assert.True(line.Count >= 5);
        foreach (CongaFollower guy in guys.Where(g => g.following != null))
        {
            int place = line.IndexOf(guy.body.transform);
            // Each follower must follow the transform just before its own body in the shared list,
            // and its head must aim at that same target.
            Assert.Same(line[place - 1], guy.following);
            Assert.Same(guy.following, guy.GetComponent<HeadIK>().overrideTarget);
        }
        // A destroyed follower can still have its fields read, so this needs at least one that was
        // removed while following nothing.
        Assert.Contains(guys, g => g == null && g.following == null);
    }

    [Fact]
    public void AvoidersShakeInPairsUntilTheAlarm()
    {
        int shaking = 0;
        bool handRaised = false;
        var rumble = new HashSet<float>();
        List<string> lines = Play("Avoiders", 120f, () =>
        {
            // This is overwritten on each frame rather than accumulated, so the check after the
            // run sees the count from the last watched frame.
            shaking = Object.FindObjectsOfType<HandShaker>().Count(h => h.shaking);
            handRaised |= One<HandShakeReady>().shakeTarget != null;
            // Reading the Rumble parameter on each frame and collecting more than two distinct
            // values shows that it changed during the scene.
            rumble.Add(One<FMODUnity.StudioEventEmitter>()["Rumble"]);
        });
        Assert.Equal("End", Host.Scene);
        Assert.True(shaking >= 6 && shaking % 2 == 0);
        Assert.True(handRaised && rumble.Count > 2);
        Assert.True(Has(lines, "clap") && Has(lines, "alarm") && Has(lines, "trigger Outro"));
    }

    [Fact]
    public void EndFlocksAndEndsWithThePlayersShake()
    {
        bool frozenAtStart = false, boidsShook = false;
        List<string> lines = Play("End", 90f, () =>
        {
            var end = One<EndScene>();
            frozenAtStart |= end.keyboardController.freeze;
            boidsShook |= Object.FindObjectsOfType<HandShaker>().Any(h => h.shaking);
        });
        Assert.Equal("Credits", Host.Scene);
        Assert.True(frozenAtStart && boidsShook);
        Assert.True(Has(lines, "Ambience plays") && Has(lines, "trigger Outro"));
    }

    [Fact]
    public void CreditsWalkTheCrowdInAndOutThenQuit()
    {
        float nearest = float.MaxValue, farthest = 0f, credits = 0f;
        List<string> lines = Play("Credits", 60f, () =>
        {
            foreach (CenterMan man in Object.FindObjectsOfType<CenterMan>())
            {
                float d = Vector3.Distance(man.body.position, man.center.position);
                nearest = Mathf.Min(nearest, d);
                // Distances count toward farthest only after some man has come within his radius,
                // so farthest measures the walk back out.
                if (nearest < man.radius) farthest = Mathf.Max(farthest, d);
            }
            credits = One<CreditRoll>().container.anchoredPosition.y;
        });
        Assert.True(Host.Quit);
        Assert.True(nearest < 2f && farthest > 12f && credits > 0f);
        Assert.True(Has(lines, "Music plays") && Has(lines, "trigger Outro"));
    }
}
