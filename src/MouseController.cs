/*
 * Turns mouse motion into pushes on a rigidbody, with the cursor locked and hidden. Update sums
 * the mouse deltas, and FixedUpdate applies the sum once as a ground-plane force, clears it, and
 * turns the body toward the push.
 */
using UnityEngine;

public class MouseController : MonoBehaviour
{
    public Rigidbody body;

    public float moveForce;

    public float turnSpeed;

    private Vector2 moveInput = Vector2.zero;

    // Start is called before the first frame update
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    // Update is called once per frame
    void Update()
    {
        
        // Deltas are summed because several frames may pass between physics steps, so no movement
        // is lost.
        moveInput.x += Input.GetAxis("Mouse X");
        moveInput.y += Input.GetAxis("Mouse Y");
    }

    void FixedUpdate()
    {
        // The force is not normalized, so faster mouse movement pushes harder.
        var force = new Vector3(moveInput.x, 0, moveInput.y) * moveForce;

        body.AddForce(force);
        moveInput = Vector2.zero;

        if(force.sqrMagnitude > 0f)
        {
            var angle = Vector3.SignedAngle(body.transform.forward, force, Vector3.up);
            var turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }
    }
}
