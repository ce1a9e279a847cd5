using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;

/// <summary>
/// Moves the body toward the point under the mouse while the left button is held.
/// </summary>
public class ClickController : MonoBehaviour
{
    public Rigidbody body;
    public float moveForce;
    public float turnSpeed;

    private Vector2 moveInput = Vector2.zero;

    private void Update()
    {
        if (Input.GetMouseButton(0))
        {

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // The plane passes through the body's height, so the target is level with it. If the
            // ray misses, point stays at the body and no force results.
            Plane floor = new Plane(Vector3.up, body.position);

            float enter;
            Vector3 point = body.position;
            if (floor.Raycast(ray, out enter))
            {
                point = ray.GetPoint(enter);
            }
            moveInput.x = point.x - body.position.x;
            moveInput.y = point.z - body.position.z;
        }
    }

    private void FixedUpdate()
    {
        Vector3 velocity = new Vector3(moveInput.x, 0f, moveInput.y).normalized * moveForce;

        body.AddForce(velocity);

        // Input is kept while the button is held, so every physics step of a frame gets it, and is
        // cleared on release, so movement stops within one step.
        if (!Input.GetMouseButton(0)) moveInput = Vector2.zero;

        if (velocity.sqrMagnitude > 0f)
        {
            float angle = Vector3.SignedAngle(body.transform.forward, velocity, Vector3.up);
            float turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
            body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));
        }
    }
}
