using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PointerMovement : MonoBehaviour
{
    public float moveSpeed = 5f; // Speed of the pointer movement
    public float smoothTime = 0.1f; // Smoothing factor for SmoothDamp

    public LayerMask arenaLayer; // Layer mask to detect the arena floor

    private Transform parentTransform; // The parent object
    private Rigidbody rb;
    private Vector3 currentVelocity;
    private Vector3 localTargetPosition;

    public MonoBehaviour owner;

    void Start()
    {
        parentTransform = transform.parent;

        // Disabled when parentless because every target is converted through the parent's
        // transform.
        if (parentTransform == null)
        {
            Debug.LogError("Pointer must be a child of another object!");
            enabled = false; // Disable script if not a child
            return;
        }

        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true; // Prevent physics-based rotation
        rb.useGravity = false;    // Disable gravity for a top-down setup
    }

    void FixedUpdate()
    {
        switch (owner)
        {
            case PlayerMovement:
                HandlePlayerMovement();
                break;
            default:
                HandleGenericMovement();
                break;
        }
    }

    private void HandlePlayerMovement()
    {
        // Convert mouse position to world space
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Only hits on arenaLayer count. A miss stops the pointer instead of keeping its last
        // velocity.
        if (Physics.Raycast(ray, out var hit, Mathf.Infinity, arenaLayer))
        {
            MoveTowardsPosition(hit.point);
        }
        else
        {
            rb.velocity = Vector3.zero; // Stop movement if no valid target
        }
    }

    private void HandleGenericMovement()
    {
        if (owner is IPointerOwner iPointerOwner)
        {
            var pointerTargetPosition = iPointerOwner.GetTargetPosition(this);
            MoveTowardsPosition(pointerTargetPosition);
        }
        else
        {
            rb.velocity = Vector3.zero; // Stop movement if owner is not valid
        }
    }

    private void MoveTowardsPosition(Vector3 worldTargetPosition)
    {
        localTargetPosition = parentTransform.InverseTransformPoint(worldTargetPosition); // Convert to local space
        // Zeroing local z keeps the target on the parent's XY plane.
        localTargetPosition.z = 0; // Ensure z-axis is locked for 2D-like behavior
        
        var localDirection = localTargetPosition - transform.localPosition; // Direction in local space

        // Speed is the same at any distance, and at the target the direction normalises to zero,
        // so the pointer slows to rest. TransformVector applies the parent's scale: local 5 with
        // parent scale 2 gives 10 units/s in world space.
        var localForce = localDirection.normalized * moveSpeed;
        var forceInWorldSpace = parentTransform.TransformVector(localForce);

        rb.velocity = Vector3.SmoothDamp(rb.velocity, forceInWorldSpace, ref currentVelocity, smoothTime);
    }

    void OnDrawGizmos()
    {
        if (owner == null)
            return;
        
        // Draw a line from the pointer to the target position in world space
        Gizmos.color = Color.red;
        var worldTarget = parentTransform.TransformPoint(localTargetPosition);
        
        Gizmos.DrawLine(transform.position, worldTarget);

        // Draw a sphere at the target position
        if (localTargetPosition != Vector3.zero)
        {
            // Skipped while the target is the local origin, which is also its value before any
            // target is set.
            Gizmos.DrawSphere(worldTarget, 0.1f);
        }

        // Draw the pointer's current position
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, 0.1f);
    }
}
