// Stand-in for FMOD's Unity integration (FMODUnity), the sound device: no sound is played; each
// sound is printed as a line instead, and an emitter keeps the parameter values set on it.
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    public class StudioEventEmitter : MonoBehaviour
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public float this[string parameter] => parameters.TryGetValue(parameter, out float value) ? value : 0f;

        public void Play() => Host.Print($"sound: {name} plays");

        public void SetParameter(string name, float value) => parameters[name] = value;
    }

    public static class RuntimeManager
    {
        public static void PlayOneShot(string path, Vector3 position = default) => Host.Print($"sound: {path}");
    }
}
