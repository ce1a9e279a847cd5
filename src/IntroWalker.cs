/*
 * Scripts the intro. It takes over the keyboardController, walks the character right past
 * targetXPosition, then gives control back to the player. A tutorial panel fades in and stays
 * until the player has moved 2 units. The script then waits for handShakeMan to start shaking,
 * aims a close-up camera at the pair, triggers the title animation, and loads nextScene once that
 * animator reaches its Done state. All stages run in one coroutine, so each waits for the one
 * before it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroWalker : MonoBehaviour
{
    public KeyboardController keyboardController;
    public float targetXPosition;
    public CanvasGroup tutorialGroup;
    public float startDelay;
    public float tutorialFadeTime;
    public float tutorialDelay;
    public float tutorialFadeDelay;
    public HandShakeMan handShakeMan;
    public Animator titleAnimator;
    public float closeUpDelay;
    public Transform closeupCamPivot;
    public GameObject closeupCam;
    public float titleDelay;
    public string nextScene;

    // Start is called before the first frame update
    private void Start()
    {
        
        // Keeps KeyboardController.Update from reading the axes during startDelay, leaving
        // moveInput to this script.
        keyboardController.mindControlled = true;

        StartCoroutine(Walk());
    }

    private IEnumerator Walk()
    {
        yield return new WaitForSeconds(startDelay);

        keyboardController.moveInput = Vector2.right;

        while(keyboardController.body.position.x < targetXPosition)
        {
            yield return null;
        }

        // moveInput is still (1, 0) here; the next KeyboardController.Update replaces it with axis
        // input.
        keyboardController.mindControlled = false;

        yield return new WaitForSeconds(tutorialDelay);

        // Captured before the fade starts, so movement made while the panel is still fading in
        // counts toward the 2-unit threshold.
        var initialPosition = keyboardController.body.position;
        yield return tutorialGroup.DOFade(1f, tutorialFadeTime).WaitForCompletion();

        while(Vector3.Distance(initialPosition, keyboardController.body.position) < 2f)
        {
            yield return null;
        }

        tutorialGroup.DOFade(0f, tutorialFadeTime);

        while(!handShakeMan.shaking)
        {
            yield return null;
        }

        yield return new WaitForSeconds(closeUpDelay);

        closeupCamPivot.position = (keyboardController.body.position + handShakeMan.body.position) * 0.5f;

        var targetVector = keyboardController.body.position - handShakeMan.body.position;
        // With the vertical part removed, crossing with up gives a horizontal perpendicular, so
        // the camera looks across the pair from the side. A targetVector of (2, 0, 0) gives a
        // crossVector of (0, 0, 2), facing +z.
        targetVector.y = 0f;

        Debug.DrawRay(closeupCamPivot.position, Vector3.right, Color.red, 99f);

        var crossVector = Vector3.Cross(targetVector, Vector3.up);

        Debug.DrawRay(closeupCamPivot.position, crossVector, Color.blue, 99f);

        closeupCamPivot.transform.rotation = Quaternion.LookRotation(crossVector);

        

        closeupCam.SetActive(true);

        yield return new WaitForSeconds(titleDelay);

        titleAnimator.SetTrigger("ShowTitle");

        // Polls layer 0 each frame; the scene loads only once a state named Done is current.
        while(!titleAnimator.GetCurrentAnimatorStateInfo(0).IsName("Done"))
        {
            yield return null;
        }

        SceneManager.LoadScene(nextScene);
    }
}
