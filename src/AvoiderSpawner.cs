/*
 * Runs the avoider scene: on a cooldown it spawns avoiders ahead of the target, destroys loose
 * ones that drift past despawnRange, and counts each one that starts shaking. Once at least
 * minShakers have shaken and sceneLength seconds have passed since Start, End runs once, banning
 * audio, playing the outro and an alarm, then loading nextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.SceneManagement;
using FMODUnity;

public class AvoiderSpawner : MonoBehaviour
{
    public GameObject avoiderPrefab;
    public Transform avoidTarget;
    public float despawnRange;
    public float spawnRange;
    public float randomRange;
    public float spawnCooldown;
    public float spawnRadius;
    private float lastSpawnTime;

    private List<HandShaker> looseAvoiders = new List<HandShaker>();

    /// <summary>
    /// Each shaking avoider is counted once, because the same pass removes it from looseAvoiders.
    /// </summary>
    private int shakers;
    public float minShakers;
    public float sceneLength;
    public Animator canvasAnim;
    public float endDelay;
    public float alarmDelay;
    public float sceneDelay;
    public string nextScene;
    private float startTime;
    private bool ended;

    private void Start()
    {
        startTime = Time.time;
    }

    private void FixedUpdate()
    {
        if (ended) return;

        // Shaking avoiders leave the loose list, so they are neither despawned nor used in the
        // spawn spacing check.
        for (int i = looseAvoiders.Count - 1; i >= 0; i--)
        {
            if (looseAvoiders[i] == null || looseAvoiders[i].shaking)
            {
                if (looseAvoiders[i].shaking)
                {
                    shakers++;
                }
                looseAvoiders.RemoveAt(i);
            }
        }

        foreach (HandShaker c in looseAvoiders)
        {
            float distance = Vector3.Distance(c.body.position, avoidTarget.position);
            if (!c.shaking && distance >= despawnRange)
            {
                // Destroyed avoiders stay listed until the next step, where the pass above drops
                // them as null.
                Destroy(c.gameObject);
            }
        }

        if (Time.time - lastSpawnTime >= spawnCooldown)
        {
            // The spawn point is spawnRange in front of the target, moved by an offset in a random
            // direction of random length up to randomRange.
            Vector3 spawnPosition = avoidTarget.position + avoidTarget.forward * spawnRange;
            Vector3 randomOffset = Random.insideUnitCircle;
            randomOffset.z = randomOffset.y;
            spawnPosition = spawnPosition + randomOffset.normalized * Random.Range(0f, randomRange);
            // If any loose avoider is within spawnRadius of the point, nothing spawns and
            // lastSpawnTime is left alone, so a fresh point is tried next step.
            if (!looseAvoiders.Any(c => Vector3.Distance(c.body.position, spawnPosition) < spawnRadius))
            {
                Quaternion spawnRotation = Quaternion.LookRotation(avoidTarget.position - spawnPosition);
                spawnPosition.y = 0f;
                GameObject avoider = Instantiate(avoiderPrefab, spawnPosition, spawnRotation, transform);
                // The target is set right after Instantiate, before the new Avoider's Start runs
                // and reads it.
                avoider.GetComponent<Avoider>().avoidTarget = avoidTarget;
                looseAvoiders.Add(avoider.GetComponent<HandShaker>());
                lastSpawnTime = Time.time;
            }
        }

        if (shakers >= minShakers && Time.time - startTime > sceneLength)
        {
            // ended is set before End's first yield, so the next step returns early and End is
            // started only once.
            StartCoroutine(End());
        }
    }

    private IEnumerator End()
    {
        ended = true;
        yield return new WaitForSeconds(endDelay);
        AudioPolice.Instance.banAll = true;
        canvasAnim.SetTrigger("Outro");
        yield return new WaitForSeconds(alarmDelay);
        FMODUnity.RuntimeManager.PlayOneShot("event:/Character/alarm");
        yield return new WaitForSeconds(sceneDelay);
        SceneManager.LoadScene(nextScene);
    }
}
