using UnityEngine;

/// <summary>The scenes of the prototypes that no level of the game holds.</summary>
public static class Prototype
{
    public static Scenes.Scene Controllers() => new Scenes.Scene();
    public static Scenes.Scene Sumo() => new Scenes.Scene();
    public static Scenes.Scene Spring() => new Scenes.Scene();
}
