/*
 * Moves a rigidbody on the ground plane from a 2D moveInput. Update fills moveInput from the
 * Horizontal and Vertical axes, unless freeze zeroes it or mindControlled leaves it to other
 * scripts such as the walkers. FixedUpdate pushes in the input direction, brakes when there is no
 * input, and turns the body toward the push.
 */
using UnityEngine;

public class KeyboardController : MonoBehaviour
{
    public Rigidbody body;
    public float moveForce;
    public AnimationCurve forceCurve;
    public float forceCurveMaxSpeed;
    public float turnSpeed;
    public float stopForce;
    public float maxStopForce;
    public Vector2 moveInput = Vector2.zero;
    public float speed;
    public bool freeze;
    public bool mindControlled;

    // Start is called before the first frame update
    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        
        if(freeze)
        {
            moveInput = Vector2.zero;
            return;
        }

        if(!mindControlled)
        {
            moveInput.x = Input.GetAxis("Horizontal");
            moveInput.y = Input.GetAxis("Vertical");
        }
    }

    private void FixedUpdate()
    {
        speed = body.velocity.magnitude;

        // At speed 5 with forceCurveMaxSpeed 10 the curve is sampled at 0.5, and any speed of 10
        // or more samples it at 1.
        var speedFactor = Mathf.Clamp01(speed / forceCurveMaxSpeed);
        var curveFactor = forceCurve.Evaluate(speedFactor);
        // Normalizing gives every nonzero input the full moveForce, diagonals included, and leaves
        // zero input as a zero vector, which the braking check below relies on.
        var force = new Vector3(moveInput.x, 0, moveInput.y).normalized * moveForce;

        body.AddForce(force * curveFactor);

        if(force == Vector3.zero && speed > 0f)
        {
            // Braking opposes the velocity and grows with speed up to maxStopForce.
            var stopForceAmount = Mathf.Min(stopForce * speed, maxStopForce);
            var resultStopForce = -(body.velocity / speed) * stopForceAmount;
            body.AddForce(resultStopForce);
        }        

        if(force.sqrMagnitude > 0f)
        {
            var angle = Vector3.SignedAngle(body.transform.forward, force, Vector3.up);
            // Capped at the remaining angle so the turn does not overshoot the push direction.
            var turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }
    }
}
