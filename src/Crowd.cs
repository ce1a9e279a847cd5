/*
 * Plays the closing scene as one timed sequence: shows the crowd, starts the music, rolls the
 * credits, triggers the outro and quits. Each delay counts from the step before, so the music
 * starts at crowdDelay plus musicDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class Crowd : MonoBehaviour
{
    public float musicDelay;
    public float crowdDelay;
    public float crowdTime;
    public float creditDelay;
    public float quitDelay;

    public StudioEventEmitter music;
    public GameObject crowd;
    public CreditRoll creditRoll;
    public Animator canvasAnim;

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(crowdDelay);
        crowd.SetActive(true);
        yield return new WaitForSeconds(musicDelay);
        music.Play();
        yield return new WaitForSeconds(creditDelay);
        creditRoll.StartRolling();
        yield return new WaitForSeconds(crowdTime);
        canvasAnim.SetTrigger("Outro");
        yield return new WaitForSeconds(quitDelay);
        Application.Quit();
    }
}
