/*
 * Shared registry reached through Instance: it holds the boids, heads, hand shakers and avoiders
 * that other components add, answers range queries over boids, and copies its own flock settings
 * onto every boid each frame, so changing them here retunes the whole crowd.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CrowdManager : CalreFen.Simpleton<CrowdManager>
{
    public List<Boid> crowdBoids = new List<Boid>();
    public List<HeadIK> IKHeads = new List<HeadIK>();
    public List<HandShaker> handShakers = new List<HandShaker>();
    public List<Avoider> avoiders = new List<Avoider>();

    [Header("Flock Settings")]
    public float flockRange;
    [Range(0f, 1f)]
    public float flockAlignment;
    [Range(0f, 1f)]
    public float flockCohesion;
    [Range(0f, 1f)]
    public float flockSeparation;

    public void AddBody(Boid body)
    {
        crowdBoids.Add(body);
    }

    public Boid[] GetBodiesWithinRange(Vector3 point, float range)
    {
        float sqRange = range * range;
        // A linear scan with a strict bound; the querying boid itself is included in the result.
        return crowdBoids.Where(cb => (cb.body.position - point).sqrMagnitude < sqRange).ToArray();
    }

    private void Update()
    {
        foreach (Boid body in crowdBoids)
        {
            body.flockRange = flockRange;
            body.flockAlignment = flockAlignment;
            body.flockCohesion = flockCohesion;
            body.flockSeparation = flockSeparation;
        }
    }
}
