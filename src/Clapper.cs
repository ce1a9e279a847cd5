/*
 * Makes two hands clap: StartClapping records their current local positions and midpoint, then
 * Update swings each between its start and the midpoint along a sine wave, shaped by clapCurveIn
 * while closing and clapCurveOut while opening.
 */
using UnityEngine;

public class Clapper : MonoBehaviour
{
    public Transform[] hands;
    public float clapSpeed;
    public AnimationCurve clapCurveIn;
    public AnimationCurve clapCurveOut;
    private Vector3[] handStarts;
    private Vector3 handCenter;
    private bool isClapping;
    private float clapStartTime;
    private float lastClapAlpha;
    private bool increasing;

    private void Update()
    {
        if (isClapping)
        {
            float clapAlpha = Mathf.Sin((Time.time - clapStartTime) * clapSpeed);
            // Maps the sine from -1..1 to 0..1, where 0 is hands apart and 1 is hands meeting.
            clapAlpha = (clapAlpha + 1f) * 0.5f;
            float alpha = clapAlpha > lastClapAlpha ? clapCurveIn.Evaluate(clapAlpha) : clapCurveOut.Evaluate(clapAlpha);
            if (increasing && clapAlpha < lastClapAlpha)
            {
                increasing = false;
            }
            if (!increasing && clapAlpha > lastClapAlpha)
            {
                increasing = true;
            }
            lastClapAlpha = clapAlpha;
            for (int i = 0; i < 2; i++)
            {
                hands[i].localPosition = Vector3.Lerp(handStarts[i], handCenter, alpha);
            }
        }
    }

    public void StartClapping()
    {
        isClapping = true;
        handCenter = (hands[0].localPosition + hands[1].localPosition) * 0.5f;
        // The start is pushed up to 3.14 seconds later at random, so clappers started together are
        // out of step.
        clapStartTime = Time.time + Random.Range(0f, 3.14f);
        handStarts = new Vector3[2];
        handStarts[0] = hands[0].transform.localPosition;
        handStarts[1] = hands[1].transform.localPosition;
    }
}
