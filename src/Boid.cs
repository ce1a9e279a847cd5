/*
 * Steers one crowd member: it always pushes forward and turns toward a wanted heading. Outside the
 * x/z bounds that heading points at the world origin; inside, it is the current heading plus
 * alignment, cohesion and separation from boids within flockRange. It registers with CrowdManager
 * in Awake, which answers the neighbor query and overwrites the flock weights every frame.
 */
using UnityEngine;

public class Boid : MonoBehaviour
{
    public Rigidbody body;
    public float moveForce;
    public float turnSpeed;

    public float flockAlignment;
    public float flockCohesion;
    public float flockRange;
    public float flockSeparation;

    [Header("Bounds")]
    public float minX;
    public float maxX;
    public float minZ;
    public float maxZ;

    /// <summary>
    /// Heading from the previous step; Start seeds it with a random level direction.
    /// </summary>
    private Vector3 direction;

    private Vector3 flockForward;
    private Vector3 flockCenter;
    private Vector3 flockAvoidance;

    private void Awake()
    {
        CrowdManager.Instance.AddBody(this);
    }

    private void Start()
    {
        Vector2 randomDir = Random.insideUnitCircle;
        direction = new Vector3(randomDir.x, 0f, randomDir.y);
        transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        // Each boid's push is scaled once by 0.8 to 1.2, so moveForce 10 becomes somewhere between
        // 8 and 12.
        moveForce *= Random.Range(0.8f, 1.2f);
    }

    private void FixedUpdate()
    {
        body.AddForce(body.transform.forward * moveForce);

        Vector3 newDir = direction;

        // Only the first bound found broken counts, and every case aims at the origin rather than
        // at the bounds' center.
        if (body.position.x < minX)
        {
            newDir = Vector3.zero - body.position;
            newDir.y = 0;
        }

        else if (body.position.x > maxX)
        {
            newDir = Vector3.zero - body.position;
            newDir.y = 0;
        }

        else if (body.position.z < minZ)
        {
            newDir = Vector3.zero - body.position;
            newDir.y = 0;
        }

        else if (body.position.z > maxZ)
        {
            newDir = Vector3.zero - body.position;
            newDir.y = 0;
        }

        else
        {
            Boid[] neighbors = CrowdManager.Instance.GetBodiesWithinRange(body.position, flockRange);
            // The query includes this boid itself, so more than one result is needed to have any
            // neighbor.
            if (neighbors != null && neighbors.Length > 1)
            {
                int validNeighbours = 0;
                flockForward = Vector3.zero;
                flockCenter = Vector3.zero;
                flockAvoidance = Vector3.zero;
                foreach (Boid neighbor in neighbors)
                {
                    if (neighbor != this)
                    {
                        flockForward += neighbor.body.transform.forward;
                        flockCenter += neighbor.body.position;
                        Vector3 delta = body.position - neighbor.body.position;
                        float dist = delta.magnitude;
                        // Separation weight falls linearly with distance: a neighbor at half of
                        // flockRange gives 0.5, one almost touching gives nearly 1, then it is
                        // scaled by 4.
                        float avoidMag = (flockRange - dist) / flockRange;
                        flockAvoidance += (delta / dist) * avoidMag * 4f;
                        validNeighbours++;
                    }
                }
                flockForward = flockForward.normalized;
                flockCenter = (flockCenter / validNeighbours);
                flockAvoidance /= validNeighbours;
                Vector3 directionToCenter = (flockCenter - body.position).normalized;

                // The flock terms are added to the current heading, so they bend it rather than
                // replace it.
                newDir += flockForward * flockAlignment + directionToCenter * flockCohesion + flockAvoidance * flockSeparation;
            }
        }

        float angle = Vector3.SignedAngle(body.transform.forward, newDir, Vector3.up);
        float turnThisFrame = Mathf.Min(Mathf.Abs(angle), turnSpeed * Time.deltaTime);
        body.transform.Rotate(Vector3.up, turnThisFrame * Mathf.Sign(angle));

        // Stored after turning, so the next step starts from the real facing.
        direction = body.transform.forward;
    }
}
