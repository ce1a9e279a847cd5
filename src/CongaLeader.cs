/*
 * Puts the leader first in the shared conga list, and once the list, leader included, reaches
 * congaLimit, bans further audio requests, plays the outro and loads nextScene after endDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CongaLeader : MonoBehaviour
{
    public Rigidbody body;
    public int congaLimit;
    public float endDelay;
    public Animator canvasAnim;
    public string nextScene;
    private bool ending;

    private void Start()
    {
        CongaFollower.congaFollowers.Add(body.transform);
    }

    private void Update()
    {
        if (!ending && CongaFollower.congaFollowers.Count >= congaLimit)
        {
            StartCoroutine(EndScene());
        }
    }

    private IEnumerator EndScene()
    {
        ending = true;
        AudioPolice.Instance.banAll = true;
        canvasAnim.SetTrigger("Outro");
        yield return new WaitForSeconds(endDelay);
        SceneManager.LoadScene(nextScene);
    }
}
