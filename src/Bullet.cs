/*
 * Moves a projectile straight along the direction given to Initialize. Once it has travelled
 * maxDistance or come within 0.1 of the target point, it snaps to that point, spawns a damaging
 * hitbox if EnableHitbox was called, and destroys itself. Initialize records the current position
 * as the start, so it must run after the bullet is placed.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    private Vector3 startPosition;
    private Vector3 targetPosition;
    private Vector3 direction;
    public float speed = 10f;
    public float maxDistance = 10f;
    public float damage = 0f;
    public GameObject hitboxPrefab;

    private bool hitboxEnabled = false;

    public void Initialize(Vector3 shootDirection, Vector3 pointerPosition)
    {
        startPosition = transform.position;
        direction = shootDirection;
        targetPosition = pointerPosition;
    }

    void Update()
    {
        // Translate works in local space by default, so direction is applied relative to the
        // bullet's own rotation.
        transform.Translate(speed * Time.deltaTime * direction);

        if (Vector3.Distance(startPosition, transform.position) >= maxDistance
            || Vector3.Distance(transform.position, targetPosition) < 0.1f)
        {
            transform.position = targetPosition;
            CreateHitbox();
            Destroy(gameObject);
        }
    }

    public void EnableHitbox()
    {
        hitboxEnabled = true;
    }

    public void DisableHitbox()
    {
        hitboxEnabled = false;
    }

    private void CreateHitbox()
    {
        if (hitboxEnabled)
        {
            GameObject hitbox = Instantiate(hitboxPrefab, transform.position, Quaternion.identity);
            hitbox.transform.SetParent(transform.parent, true);
            hitbox.GetComponent<WaterExplosionFucker>().damage = damage;
        }
    }
}
