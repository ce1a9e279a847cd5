// Stand-in for the Unity engine's built-in components and services (UnityEngine,
// UnityEngine.Events, UnityEngine.SceneManagement): physics without gravity or collisions, the
// user's input as the host sets it, a camera without rendering, animators that keep their state
// machine's transitions, UI values, events, scene loading, quitting and logging as printed lines.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector3 velocity;
        /// <summary>Radians per second about its axis.</summary>
        public Vector3 angularVelocity;
        Vector3 force;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>Adds up over the fixed step; the step turns the sum into velocity.</summary>
        public void AddForce(Vector3 force) => this.force += force;

        /// <summary>One fixed step: springs, then forces into velocity, drag, and the move.</summary>
        internal static void Simulate(List<Rigidbody> bodies)
        {
            float dt = Time.deltaTime;
            foreach (SpringJoint joint in bodies.SelectMany(b => b.gameObject.components.OfType<SpringJoint>()).ToList())
            {
                joint.Pull();
            }
            foreach (Rigidbody b in bodies)
            {
                b.velocity = (b.velocity + b.force / b.mass * dt) * Mathf.Max(0f, 1f - b.drag * dt);
                b.force = Vector3.zero;
                b.angularVelocity *= Mathf.Max(0f, 1f - b.angularDrag * dt);
                float turn = b.angularVelocity.magnitude * Mathf.Rad2Deg * dt;
                if (turn > 0f) b.rotation = Quaternion.AngleAxis(turn, b.angularVelocity) * b.rotation;
                b.position += b.velocity * dt;
            }
        }
    }

    /// <summary>Pulls its anchor on its own body and the connected anchor together, until destroyed.</summary>
    public class SpringJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public float spring;
        public float damper;

        internal void Pull()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (!body || !connectedBody) return;
            Vector3 stretch = connectedBody.transform.TransformPoint(connectedAnchor) - transform.TransformPoint(anchor);
            Vector3 force = stretch * spring + (connectedBody.velocity - body.velocity) * damper;
            body.AddForce(force);
            connectedBody.AddForce(-force);
        }
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mouse;
        internal static bool leftButton;

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static bool GetMouseButton(int button) => button == 0 && leftButton;
        public static Vector3 mousePosition => mouse;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        public const float Width = 1920f, Height = 1080f;
        public float fieldOfView = 60f;

        /// <summary>The scene's first enabled camera.</summary>
        public static Camera main => Host.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled);

        /// <summary>A perspective ray through a pixel of a Width x Height screen.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var direction = new Vector3((pos.x / Width * 2f - 1f) * tan * Width / Height, (pos.y / Height * 2f - 1f) * tan, 1f);
            return new Ray(transform.position, transform.TransformDirection(direction));
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>The controller's transitions: a trigger leads to a state.</summary>
        public Dictionary<string, string> triggers = new Dictionary<string, string>();
        /// <summary>A state that leads on to another after some seconds.</summary>
        public Dictionary<string, (float seconds, string next)> exits = new Dictionary<string, (float, string)>();
        string state = "Entry";
        float entered;

        public void SetTrigger(string name)
        {
            Host.Print($"animator {this.name}: trigger {name}");
            if (triggers.TryGetValue(name, out string next)) Enter(next, Time.time);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            while (exits.TryGetValue(state, out var exit) && Time.time >= entered + exit.seconds) Enter(exit.next, entered + exit.seconds);
            return new AnimatorStateInfo(state);
        }

        void Enter(string next, float time)
        {
            state = next;
            entered = time;
            Host.Print($"animator {name}: state {next}");
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        internal AnimatorStateInfo(string state) { this.state = state; }
        public bool IsName(string name) => state == name;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        /// <summary>Linear between its keys, held past the ends.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public static class Application
    {
        /// <summary>Ends the run at the end of the frame.</summary>
        public static void Quit()
        {
            Host.Print("application quits");
            Host.Quit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print($"log: {message}");
        public static void LogError(object message) => Host.Print($"error: {message}");
        // No renderer: lines are not drawn.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        internal readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToList()) listener();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene is unloaded and the named one is built.</summary>
        public static void LoadScene(string sceneName) => Host.pendingScene = sceneName;
    }
}
