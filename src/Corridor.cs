/*
 * Runs the corridor scene: whenever the player leaves the minZ to maxZ band it is teleported back
 * to its starting pose and set walking again. StopChargers ends the scene by disabling every
 * spawner, making every charger face and clap at the player, playing applause and banning audio,
 * then triggering the outro and loading nextScene after the two delays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Corridor : MonoBehaviour
{
    public Transform player;
    public float minZ;
    public float maxZ;
    private Vector3 playerStartPosition;
    private Quaternion playerStartRotation;
    public float endDelay;
    public float sceneDelay;
    public Animator canvasAnim;
    public string nextScene;

    private void Start()
    {
        playerStartPosition = player.position;
        playerStartRotation = player.rotation;
    }

    private void Update()
    {
        if (player.position.z < minZ || player.position.z > maxZ)
        {
            // The start pose is captured in Start; the teleport goes through a LegIK found under
            // the player's parent, so the player needs a parent.
            player.parent.GetComponentInChildren<LegIK>().Teleport(playerStartPosition, playerStartRotation);
            player.GetComponentInParent<Walker>().StartWalking();
        }
    }

    public void StopChargers()
    {
        foreach (ChargerSpawner s in FindObjectsOfType<ChargerSpawner>())
        {
            s.enabled = false;
        }

        foreach (Charger c in FindObjectsOfType<Charger>())
        {
            c.lookAt = player;
            c.GetComponent<Clapper>().StartClapping();
        }

        FMODUnity.RuntimeManager.PlayOneShot("event:/Character/applause");
        AudioPolice.Instance.banAll = true;
        StartCoroutine(End());
    }

    private IEnumerator End()
    {
        yield return new WaitForSeconds(endDelay);
        canvasAnim.SetTrigger("Outro");
        yield return new WaitForSeconds(sceneDelay);
        SceneManager.LoadScene(nextScene);
    }
}
