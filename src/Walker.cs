/*
 * Takes control of keyboardController and walks it right until its body passes targetXPosition,
 * then gives control back. Start does this after startDelay, and StartWalking repeats it after
 * respawnDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Walker : MonoBehaviour
{
    public KeyboardController keyboardController;
    public float targetXPosition;
    public float startDelay;
    public float respawnDelay;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(StartWalk());
    }

    public void StartWalking()
    {
        StartCoroutine(Walk());
    }

    private IEnumerator StartWalk()
    {
        keyboardController.mindControlled = true;

        yield return new WaitForSeconds(startDelay);

        keyboardController.moveInput = Vector2.right;

        // Only x is checked, so control is handed back only once the body gets past
        // targetXPosition.
        while(keyboardController.body.position.x < targetXPosition)
        {
            yield return null;
        }

        keyboardController.mindControlled = false;
    }

    private IEnumerator Walk()
    {
        keyboardController.mindControlled = true;

        yield return new WaitForSeconds(respawnDelay);

        // moveInput stays (1, 0) for the whole walk; once mindControlled is cleared, the next
        // Update overwrites it with axis input.
        keyboardController.moveInput = Vector2.right;

        while (keyboardController.body.position.x < targetXPosition)
        {
            yield return null;
        }

        keyboardController.mindControlled = false;
    }
}
