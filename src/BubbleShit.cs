/*
 * Drifts an object in a small horizontal circle around its spawn point while bobbing up and down,
 * and slides it left at a constant rate until it passes despawnX, where it is destroyed. Start
 * records the spawn point and random phases. Update recomputes the whole position from elapsed
 * time each frame instead of adding up small moves.
 */
using UnityEngine;

public class BubbleShit : MonoBehaviour
{
    public Vector3 startPosition;
    public float circleRadius = 0.1f;
    public float circleSpeed = 1f;
    public float verticalSpeed = 0.1f;
    public float verticalRange = 0.5f;
    public float leftwardSpeed = 0.5f;
    public float despawnX = -10f;
    private float randomOffset;
    private float verticalOffset;
    private float elapsedTime;

    void Start()
    {
        startPosition = transform.position;
        // Random phases in [0, 2π) keep bubbles that spawn together from moving in step.
        randomOffset = Random.Range(0f, Mathf.PI * 2f);
        verticalOffset = Random.Range(0f, Mathf.PI * 2f);
        elapsedTime = 0f; // Initialize elapsed time
    }

    void Update()
    {
        elapsedTime += Time.deltaTime; // Increment elapsed time

        float angle = elapsedTime * circleSpeed + randomOffset;
        float offsetX = Mathf.Cos(angle) * circleRadius;
        float offsetZ = Mathf.Sin(angle) * circleRadius;

        float offsetY = Mathf.Sin(elapsedTime * verticalSpeed + verticalOffset) * verticalRange;

        Vector3 targetPosition = startPosition + new Vector3(offsetX, offsetY, offsetZ);

        // Move leftward based on elapsed time
        targetPosition.x -= leftwardSpeed * elapsedTime; // Move leftward

        transform.position = targetPosition;

        // Check if the position is out of bounds on the X-axis
        if (transform.position.x < despawnX)
        {
            Destroy(gameObject);
        }
    }
}
