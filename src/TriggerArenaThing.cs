using UnityEngine;

/// <summary>
/// Keeps objects on targetLayer inside this trigger: when one exits, it is snapped back to the
/// border and stopped.
/// </summary>
public class TriggerArenaThing : MonoBehaviour
{
    public LayerMask targetLayer; // Specify the layer that this script will work with
    private Collider triggerCollider;

    void Start()
    {
        triggerCollider = GetComponent<Collider>();
    }

    /// <summary>
    /// The mask test checks the object's layer bit, so layer 8 matches when bit 1 &lt;&lt; 8 = 256
    /// is set.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        // Check if the object exiting the trigger is on the specified layer
        if (((1 << other.gameObject.layer) & targetLayer) != 0)
        {
            // Calculate the closest point on the border
            Vector3 closestPoint = GetClosestPointOnBorder(other.transform.position);

            // Update the position of the object to the closest point on the border
            other.transform.position = closestPoint;
            
            // Zeroing velocity keeps the object from sliding straight back out.
            other.GetComponent<Rigidbody>().velocity = Vector3.zero;
        }
    }

    Vector3 GetClosestPointOnBorder(Vector3 position)
    {
        // Calculate the closest point on the trigger collider
        Vector3 closestPoint = triggerCollider.ClosestPoint(position);

        Vector3 center = triggerCollider.bounds.center;
        Vector3 extents = triggerCollider.bounds.extents;

        // Clamp the closest point to the border of the collider
        float clampedX = Mathf.Clamp(closestPoint.x, center.x - extents.x, center.x + extents.x);
        float clampedY = Mathf.Clamp(closestPoint.y, center.y - extents.y, center.y + extents.y);
        float clampedZ = Mathf.Clamp(closestPoint.z, center.z - extents.z, center.z + extents.z);

        return new Vector3(clampedX, clampedY, clampedZ);
    }
}
