/*
 * Tank-style driving. The vertical axis pushes the body along its facing, and the horizontal axis
 * rotates it at up to turnSpeed degrees per second. The cursor is locked and hidden at start.
 */
using UnityEngine;

public class TankController : MonoBehaviour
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
        moveInput.x = Input.GetAxis("Horizontal");
        moveInput.y = Input.GetAxis("Vertical");
    }

    private void FixedUpdate()
    {
        // Negative vertical input pushes backwards.
        body.AddForce(body.transform.forward * moveInput.y * moveForce);

        if(moveInput.x != 0f)
        {
            body.transform.Rotate(Vector3.up, turnSpeed * moveInput.x * Time.deltaTime);
        }
    }
}
