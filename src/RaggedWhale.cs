/*
 * An arena enemy that spreads markers over its parent arena's floor and attacks them in cycles.
 * Bullets rise harmlessly from its body, and then damaging bullets drop from their top points onto
 * the markers. Start needs a parent with TriggerArenaThing and a Collider; without the parent or
 * that component it logs an error, and neither markers nor attacks start. Each marker's
 * destination is kept in markerTargets, picked at random with a minimum spacing and handed out
 * through GetTargetPosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaggedWhale : HealthBarController, ICanBeDamaged, IPointerOwner, IEnemyAttack
{
    private float _hp = 20f;
    public bool _canBeDamaged = true;
    public GameObject bulletPrefab;
    public GameObject markerPrefab;
    public float attackInterval = 3f;
    public int numberOfMarkers = 5;
    public float bulletAscendTime = 1f;
    public float bulletDescendDelay = 0.5f;
    public float markerMoveSpeed = 2f;
    public float initialBulletHeight = 10f;

    /// <summary>
    /// Index i of bulletTopPositions belongs to the marker at index i, which ShootBulletsDown
    /// relies on.
    /// </summary>
    private readonly List<PointerMovement> markers = new List<PointerMovement>();
    private readonly List<Vector3> bulletTopPositions = new List<Vector3>();
    /// <summary>
    /// One target per marker, replaced whenever the markers are moved.
    /// </summary>
    private readonly Dictionary<PointerMovement, Vector3> markerTargets = new Dictionary<PointerMovement, Vector3>();
    private Transform parentTransform;
    private float damageMultiplier = 1f;

    // Arena boundaries
    private Bounds arenaBounds;

    // Random number generator
    private System.Random random;

    // Minimum distance between markers
    private readonly float minDistanceBetweenMarkers = 2f;

    public float hp
    {
        get { return _hp; }
        set { _hp = value; }
    }

    public bool canBeDamaged
    {
        get { return _canBeDamaged; }
        set { _canBeDamaged = value; }
    }

    public System.Action OnDeath { get; set; }

    void Start()
    {
        // Base Start runs first, so maxHp is taken from the starting hp of 20.
        base.Start();
        random = new System.Random();

        parentTransform = transform.parent;
        if (parentTransform == null)
        {
            Debug.LogError("RaggedWhale has no parent transform!");
            return;
        }


        TriggerArenaThing arena = parentTransform.GetComponent<TriggerArenaThing>();
        if (arena == null)
        {
            Debug.LogError("Parent does not have TriggerArenaThing component!");
            return;
        }

        // Get the arena's bounds
        Collider arenaCollider = arena.GetComponent<Collider>();
        // World-space bounds of the area where markers are placed; they stay zero-sized until set
        // here.
        arenaBounds = arenaCollider.bounds;

        InitializeMarkers();
        StartCoroutine(AttackRoutine());
    }

    void InitializeMarkers()
    {
        for (int i = 0; i < numberOfMarkers; i++)
        {
            Vector3 randomPosition = GetRandomPositionInArena();
            // The marker spawns at the prefab's own position, and the random point is only stored
            // as its target.
            GameObject markerObject = Instantiate(markerPrefab);
            markerObject.transform.SetParent(parentTransform, true);
            markerObject.transform.localScale = new Vector3(0.011f, 0.034f, 0.023f);
            markerObject.transform.Rotate(445, 0, 0);
            markerObject.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0.3f);

            if (markerObject.TryGetComponent<PointerMovement>(out PointerMovement movementComponent))
            {
                movementComponent.owner = this;
                markers.Add(movementComponent);
                markerTargets[movementComponent] = randomPosition;
            }
            else
            {
                Debug.LogError("Marker prefab is missing PointerMovement component!");
                // A marker without PointerMovement is dropped, so fewer than numberOfMarkers may
                // exist.
                Destroy(markerObject);
            }
        }
    }

    IEnumerator AttackRoutine()
    {
        while (true)
        {
            // With default values one cycle takes 3 + 1 + 1 + 0.5 + 1 = 6.5 seconds; the loop ends
            // only through StopAllCoroutines in Die or the object's destruction.
            yield return new WaitForSeconds(attackInterval);

            MoveMarkersToNewPositions();
            yield return new WaitForSeconds(1f);
            ShootBulletsUp();
            yield return new WaitForSeconds(bulletAscendTime);
            // Falling bullets aim at the markers' current transforms, not at markerTargets.
            ShootBulletsDown();
            yield return new WaitForSeconds(bulletDescendDelay);
            MoveMarkersToNewPositions();
            yield return new WaitForSeconds(1f);
        }
    }

    Vector3 GetRandomPositionInArena()
    {
        Vector3 size = arenaBounds.size;
        Vector3 center = arenaBounds.center;

        float x, z;
        Vector3 position;
        int attempts = 0;

        do
        {
            // NextDouble minus 0.5 lies in [-0.5, 0.5), and with the 0.9 factor a point stays
            // within 45% of the size on either side of the centre. In an arena 20 wide, x runs
            // from -9 to just under 9, leaving a 1-unit margin on each side; points sit at the
            // bottom of the bounds.
            x = (float)(random.NextDouble() - 0.5) * size.x * 0.9f;
            z = (float)(random.NextDouble() - 0.5) * size.z * 0.9f;
            position = new Vector3(center.x + x, arenaBounds.min.y, center.z + z);
            attempts++;
        } while (attempts < 50 && IsTooCloseToOtherMarkers(position));

        return position;
    }

    bool IsTooCloseToOtherMarkers(Vector3 position)
    {
        foreach (var target in markerTargets.Values)
        {
            // Compared against the markers' targets, including those just picked in the same
            // pass, since the markers head there.
            if (Vector3.Distance(target, position) < minDistanceBetweenMarkers)
            {
                return true;
            }
        }
        return false;
    }

    void MoveMarkersToNewPositions()
    {
        List<Vector3> occupiedPositions = new List<Vector3>();
        foreach (var markerMovement in markers)
        {
            // While a new point is drawn, this marker's old target is still stored, so the new
            // point also stays 2 units away from where the marker was heading.
            Vector3 newPosition = GetRandomPositionInArena();
            occupiedPositions.Add(newPosition);
            markerTargets[markerMovement] = newPosition;
        }
    }

    void ShootBulletsUp()
    {
        bulletTopPositions.Clear();
        foreach (var marker in markers)
        {
            // Destroyed markers compare equal to null in Unity and are skipped.
            if (marker == null) continue;

            Vector3 direction = Vector3.up; // Base direction for bullets

            // Generate a random offset only on the x and z axes
            Vector3 randomOffset = Random.insideUnitSphere * 0.5f; // Adjust multiplier for randomness magnitude
            randomOffset.y = 0f; // Only random x and z

            // Calculate the bullet's top position with the random offset
            Vector3 bulletTopPosition = transform.position + Vector3.up * initialBulletHeight + randomOffset;



            // Each top point is initialBulletHeight above the whale (10 by default) with up to 0.5
            // units of x and z jitter.
            bulletTopPositions.Add(bulletTopPosition); // Store the final position

            GameObject bulletObj = Instantiate(bulletPrefab, transform.position, Quaternion.identity);
            bulletObj.transform.SetParent(parentTransform, true);
            Bullet bulletComponent = bulletObj.GetComponent<Bullet>();

            if (bulletComponent != null)
            {
                // Rising bullets deal no damage and are removed after bulletAscendTime, which is
                // when the falling ones are fired.
                bulletComponent.damage = 0;
                bulletComponent.Initialize(direction, bulletTopPosition);
                bulletComponent.speed *= 2;
                Destroy(bulletObj, bulletAscendTime);
            }
            else
            {
                Debug.LogError("Bullet prefab is missing Bullet component!");
                Destroy(bulletObj);
            }
        }
    }

    void ShootBulletsDown()
    {
        for (int i = 0; i < bulletTopPositions.Count; i++)
        {
            Vector3 spawnPosition = bulletTopPositions[i];
            // Each falling bullet starts at the matching rising bullet's top point and aims at
            // marker i.
            Vector3 targetPosition = markers[i].transform.position;
            Vector3 direction = (targetPosition - spawnPosition).normalized;

            GameObject bulletObj = Instantiate(bulletPrefab, spawnPosition, Quaternion.identity);
            bulletObj.transform.SetParent(parentTransform, true);
            Bullet bulletComponent = bulletObj.GetComponent<Bullet>();

            if (bulletComponent != null)
            {
                // Only falling bullets get a hitbox and damage; with a multiplier of 2 each one
                // deals 2.
                bulletComponent.damage = 1 * damageMultiplier;
                bulletComponent.EnableHitbox();
                bulletComponent.Initialize(direction, targetPosition);
                bulletComponent.speed *= 1.5f;
            }
            else
            {
                Debug.LogError("Bullet prefab is missing Bullet component!");
                Destroy(bulletObj);
            }
        }
    }

    public Vector3 GetTargetPosition(PointerMovement caller)
    {
        if (caller != null && markerTargets.TryGetValue(caller, out Vector3 targetPosition))
        {
            return targetPosition;
        }
        // Callers without a stored target get the world origin.
        return Vector3.zero;
    }

    public void SetDamageMultiplier(float multiplier)
    {
        damageMultiplier = multiplier;
    }

    public void Damage(float damage)
    {
        // Once dead it takes no more hits, so Die and OnDeath run once.
        if (hp <= 0) return;
        hp -= damage;
        // hp never goes below 0: 20 hp and a 25-damage hit leave 0, the bar empties and Die runs.
        hp = Mathf.Max(hp, 0f);
        UpdateHealthBar();
        if (hp <= 0f)
        {
            Die();
        }
    }

    public void Die()
    {
        // OnDeath runs before anything is destroyed. Markers are parented to the arena, not to the
        // whale, so they are destroyed here explicitly.
        StopAllCoroutines(); OnDeath?.Invoke();
        foreach (var marker in markers)
        {
            if (marker != null)
                Destroy(marker.gameObject);
        }
        markers.Clear();
        Destroy(gameObject);
    }

    void OnDrawGizmosSelected()
    {
        // Draw arena boundaries
        if (arenaBounds.size != Vector3.zero)
        {
            // The box is drawn only once Start has read the arena bounds.
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(arenaBounds.center, arenaBounds.size);
        }

        Gizmos.color = Color.red;
        // Red spheres mark the targets, and blue lines join each marker to its target.
        foreach (var targetPos in markerTargets.Values)
        {
            Gizmos.DrawSphere(targetPos, 0.5f);
        }

        Gizmos.color = Color.blue;
        foreach (var marker in markers)
        {
            if (marker != null && markerTargets.TryGetValue(marker, out Vector3 targetPos))
            {
                Gizmos.DrawLine(marker.transform.position, targetPos);
            }
        }
    }
}
