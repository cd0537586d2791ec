using UnityEngine;

/// <summary>
/// A pickup: when the player touches it, it applies its buff to the player and is gone. Timed
/// effects run on the player so they outlive the pickup.
/// </summary>
public abstract class BuffObject : MonoBehaviour
{
    public float duration = 5f;

    protected abstract void ApplyBuff(GameObject player);

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            ApplyBuff(other.gameObject);
            Destroy(gameObject);
        }
    }
}
