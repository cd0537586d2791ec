using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns bubble groups. Each group copies the prefab's children under this object at a random
/// point in the placement box, then the prefab copy is discarded.
/// </summary>
public class RandomBubbleFucker : MonoBehaviour
{
    public GameObject prefab; // The prefab to be instantiated
    public int numberOfInstances = 10; // Number of prefab instances
    public Vector3 prefabPlacementRange = Vector3.one; // Restricted range for prefab placement
    public Vector3 childMovementRange = Vector3.one; // Permissible range for child movement
    public BoxCollider placementArea; // The BoxCollider representing the placement area
    public float spawnInterval = 2f; // Time interval in seconds for spawning new groups
    public int spriteOrderInLayer; // Order in the sprite layer
    private List<GameObject> bubbles = new List<GameObject>(); // List to keep track of spawned bubbles
    private float timeSinceLastSpawn = 0f;

    // Start is called before the first frame update
    void Start()
    {
        if (prefab == null || placementArea == null)
        {
            Debug.LogError("Prefab or BoxCollider not assigned!");
            return;
        }

        // Initialize the first group of bubbles
        SpawnInitialBubbles();
    }

    // Update is called once per frame
    void Update()
    {
        // Remove destroyed bubbles from the list
        bubbles.RemoveAll(item => item == null);

        // Update time since last spawn
        timeSinceLastSpawn += Time.deltaTime;

        // Check if it's time to spawn new bubbles
        if (timeSinceLastSpawn >= spawnInterval)
        {
            SpawnBubbleGroup();
            // Resetting to zero drops any overshoot, so each spawn comes at spawnInterval or
            // slightly later and never in bursts.
            timeSinceLastSpawn = 0f; // Reset timer
        }
    }

    void SpawnInitialBubbles()
    {
        for (int i = 0; i < numberOfInstances; i++)
        {
            SpawnBubbleGroup();
        }
    }

    /// <summary>
    /// Each child is copied at the group position plus its local offset. The template's rotation
    /// and scale are not applied to that offset. Destroy runs at the end of the frame, so the
    /// template's children can still be iterated here.
    /// </summary>
    void SpawnBubbleGroup()
    {
        // Get a random position for the parent prefab within the restricted range
        Vector3 parentPosition = GetRandomSpawnPosition();

        // Instantiate the prefab instance as the parent
        GameObject instance = Instantiate(prefab, parentPosition, Quaternion.identity);

        // Instantiate and parent the prefab's children
        foreach (Transform child in instance.transform)
        {
            // Create a new instance of the child prefab, considering the parent's position
            GameObject childInstance = Instantiate(child.gameObject, parentPosition + child.localPosition, child.rotation);
            // SetParent keeps the world position, and the random offset below is then added in
            // this object's local space.
            childInstance.transform.SetParent(transform); // Set the manager as the parent

            // Apply random permissible movement within the specified range
            ApplyRandomMovement(childInstance);

            // Apply sprite order in layer to the new child instance
            SetOrderInLayer(childInstance);

            // Set start position if the child has the BubbleShit script
            BubbleShit bubbleShit = childInstance.GetComponent<BubbleShit>();
            if (bubbleShit != null)
            {
                // Recorded after the random offset, so it holds the bubble's final spawn position.
                bubbleShit.startPosition = childInstance.transform.position;
            }

            // Add the new child instance to the list of bubbles
            bubbles.Add(childInstance);
        }

        // Destroy the original instance to avoid clutter
        Destroy(instance);
    }

    /// <summary>
    /// The range is half the scaled size on either side of the collider's transform origin; the
    /// collider's center offset is not added. Size (10, 4, 2) with range (0.5, 1, 1) gives x in
    /// [-2.5, 2.5], y in [-2, 2] and z in [-1, 1].
    /// </summary>
    Vector3 GetRandomSpawnPosition()
    {
        // Get a random position for the parent prefab within the restricted range
        Vector3 scaledRange = Vector3.Scale(placementArea.size, prefabPlacementRange); // Scale placement range by size
        Vector3 randomPosition = new Vector3(
            Random.Range(-scaledRange.x / 2, scaledRange.x / 2),
            Random.Range(-scaledRange.y / 2, scaledRange.y / 2),
            Random.Range(-scaledRange.z / 2, scaledRange.z / 2)
        );

        return placementArea.transform.TransformPoint(randomPosition);
    }

    /// <summary>
    /// Offsets span the full range on either side, unlike placement, which halves it. (1, 1, 1)
    /// allows up to ±1 per axis.
    /// </summary>
    void ApplyRandomMovement(GameObject bubble)
    {
        // Get a random permissible offset within the specified range
        Vector3 randomMovement = new Vector3(
            Random.Range(-childMovementRange.x, childMovementRange.x),
            Random.Range(-childMovementRange.y, childMovementRange.y),
            Random.Range(-childMovementRange.z, childMovementRange.z)
        );

        // Apply the movement offset to the child instance's position
        bubble.transform.localPosition += randomMovement;
    }

    void SetOrderInLayer(GameObject bubble)
    {
        SpriteRenderer spriteRenderer = bubble.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = spriteOrderInLayer;
        }
    }
}
