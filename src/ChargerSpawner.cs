/*
 * Spawns chargers at its own position and rotation once startDelay has passed, easing the gap
 * between spawns and their push force over time.
 */
using UnityEngine;

public class ChargerSpawner : MonoBehaviour
{
    public GameObject chargerPrefab;
    public Vector3 direction;
    public float cooldown;
    public float startDelay;
    public float maxMoveForce;
    public float minMoveForce;
    public float maxCooldown;
    public float minCooldown;
    public float moveDecayStart;
    public float moveDecayTime;

    private float lastSpawnTime;
    private float startTime;

    private void Start()
    {
        startTime = Time.time;
        lastSpawnTime = Time.time;
    }

    private void Update()
    {
        // alpha climbs from 0 to 1 over moveDecayTime, starting moveDecayStart seconds after
        // startDelay, and is clamped at both ends; with delay 2, decay start 3 and decay time 10,
        // at 10 seconds alpha is 0.5, so gap and force sit halfway between their limits.
        float alpha = Mathf.InverseLerp(startTime + startDelay + moveDecayStart, startTime + startDelay + moveDecayStart + moveDecayTime, Time.time);
        if (Time.time - startTime >= startDelay && Time.time - lastSpawnTime >= Mathf.Lerp(minCooldown, maxCooldown, alpha))
        {
            Charger charger = Instantiate(chargerPrefab, transform.position, transform.rotation).GetComponent<Charger>();
            charger.moveForce = Mathf.Lerp(maxMoveForce, minMoveForce, alpha);
            charger.direction = direction;
            lastSpawnTime = Time.time;
        }
    }
}
