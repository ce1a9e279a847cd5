/*
 * Runs a scene's opening and closing. On start it keeps the player frozen for startDelay seconds,
 * then unfreezes the player and starts the ambience. EndIt later plays the canvas "Outro" trigger
 * and loads nextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndScene : MonoBehaviour
{
    public KeyboardController keyboardController;
		public FMODUnity.StudioEventEmitter ambience;

    public float startDelay;
    public float endDelay;
    public float sceneDelay;

    public Animator canvasAnim;

    public string nextScene;

    void Start()
    {
        StartCoroutine(StartScene());
    }

    IEnumerator StartScene()
    {
        keyboardController.freeze = true;

        yield return new WaitForSeconds(startDelay);

        keyboardController.freeze = false;

        ambience.Play();
    }

    public void EndIt()
    {
        StartCoroutine(End());
    }

    /// <summary>
    /// The scene changes endDelay + sceneDelay seconds after EndIt is called, and each call starts
    /// its own countdown.
    /// </summary>
    IEnumerator End()
    {
        yield return new WaitForSeconds(endDelay);

        canvasAnim.SetTrigger("Outro");

        yield return new WaitForSeconds(sceneDelay);

        SceneManager.LoadScene(nextScene);
    }
}
