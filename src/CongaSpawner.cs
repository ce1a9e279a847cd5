/*
 * Spawns loose conga dancers ahead of the leader on a cooldown, facing it, unless one already
 * stands within spawnRadius of the chosen point, and destroys loose ones that stray despawnRange
 * away. Dancers that start following are dropped from the loose list, so they are kept.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CongaSpawner : MonoBehaviour
{
    public GameObject congaGuyPrefab;
    public Transform congaLeader;
    public float despawnRange;
    public float spawnRange;
    public float randomRange;
    public float spawnCooldown;
    public float spawnRadius;
    private float lastSpawnTime;

    private List<CongaFollower> looseCongaGuys = new List<CongaFollower>();

    private void FixedUpdate()
    {
        for (int i = looseCongaGuys.Count - 1; i >= 0; i--)
        {
            // following is a Transform, so its truth test is true once a target is assigned and
            // that object still exists.
            if (looseCongaGuys[i] == null || looseCongaGuys[i].following)
            {
                looseCongaGuys.RemoveAt(i);
            }
        }

        foreach (CongaFollower c in looseCongaGuys)
        {
            float distance = Vector3.Distance(c.body.position, congaLeader.position);
            if (!c.following && distance >= despawnRange)
            {
                // Destroyed dancers are dropped as null on the next step.
                Destroy(c.gameObject);
            }
        }

        if (Time.time - lastSpawnTime >= spawnCooldown)
        {
            Vector3 spawnPosition = congaLeader.position + congaLeader.forward * spawnRange;
            Vector3 randomOffset = Random.insideUnitCircle;
            // The y of the unit-circle sample is moved into z, so the offset is level.
            randomOffset.z = randomOffset.y;
            randomOffset.y = 0f;
            // The point moves in a random level direction by a random distance up to randomRange.
            spawnPosition = spawnPosition + randomOffset.normalized * Random.Range(0f, randomRange);
            if (!looseCongaGuys.Any(c => Vector3.Distance(c.body.position, spawnPosition) < spawnRadius))
            {
                Quaternion spawnRotation = Quaternion.LookRotation(congaLeader.position - spawnPosition);
                spawnPosition.y = 0f;
                GameObject spawn = Instantiate(congaGuyPrefab, spawnPosition, spawnRotation, transform);
                looseCongaGuys.Add(spawn.GetComponent<CongaFollower>());
                lastSpawnTime = Time.time;
            }
        }
    }
}
