/*
 * An enemy that keeps picking random points on the floor of its parent's arena collider and drives
 * straight to them, hurting any damageable thing it touches, with a cooldown between hits. A new
 * target is picked on arrival and also every markerUpdateInterval seconds. A marker parented to
 * the arena reads that target through GetTargetPosition, with this enemy as its owner. Damage
 * lowers hp, refreshes the health bar and calls Die once hp reaches zero.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider))]
public class JetskiEnemy : HealthBarController, IPointerOwner, ICanBeDamaged, IEnemyAttack
{
    public GameObject markerPrefab;
    public float moveSpeed = 10f;
    public float rotationSpeed = 5f;
    public float damagePerHit = 1f;
    public float markerUpdateInterval = 3f;
    public float damageCooldown = 0.5f; // Cooldown between hits
    
    private Transform parentTransform;
    private PointerMovement marker;
    private Vector3 targetPosition;
    private Bounds arenaBounds;
    private float lastDamageTime;
    private float damageMultiplier = 1f;

    private float _hp = 5f;
    public bool _canBeDamaged = true;

    public float hp
    {
        get => _hp;
        set => _hp = value;
    }

    public bool canBeDamaged
    {
        get => _canBeDamaged;
        set => _canBeDamaged = value;
    }

    public System.Action OnDeath { get; set; }

    void Start()
    {
        base.Start();
        parentTransform = transform.parent;
        // Without a parent arena, Start returns before the marker and the retarget coroutine
        // exist, so targetPosition stays at zero and the jetski heads for the world origin.
        if (parentTransform == null)
        {
            Debug.LogError("JetskiEnemy has no parent transform!");
            return;
        }

        TriggerArenaThing arena = parentTransform.GetComponent<TriggerArenaThing>();
        if (arena == null)
        {
            Debug.LogError("Parent does not have TriggerArenaThing component!");
            return;
        }

        arenaBounds = arena.GetComponent<Collider>().bounds;
        InitializeMarker();
        StartCoroutine(UpdateMarkerRoutine());
    }

    void InitializeMarker()
    {
        GameObject markerObj = Instantiate(markerPrefab);
        markerObj.transform.SetParent(parentTransform, true);
        // Fixed scale, tilt and translucent black tint for the marker sprite; a 445 degree turn
        // about X equals 85 degrees.
        markerObj.transform.localScale = new Vector3(0.011f, 0.034f, 0.023f);
        markerObj.transform.Rotate(445, 0, 0);
        markerObj.GetComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0.3f);
        
        marker = markerObj.GetComponent<PointerMovement>();
        if (marker == null)
        {
            Debug.LogError("Marker prefab is missing PointerMovement component!");
            Destroy(markerObj);
            return;
        }

        marker.owner = this;
        UpdateMarkerPosition();
    }

    void UpdateMarkerPosition()
    {
        targetPosition = GetRandomPositionInArena();
    }

    Vector3 GetRandomPositionInArena()
    {
        Vector3 center = arenaBounds.center;
        Vector3 size = arenaBounds.size;

        // Picks within 90% of each half-extent. For example, a 20-wide arena gives x in [-9, 9]
        // around the centre, and y is the bottom of the bounds, so targets sit on the arena floor.
        float randomX = Random.Range(-size.x / 2, size.x / 2) * 0.9f;
        float randomZ = Random.Range(-size.z / 2, size.z / 2) * 0.9f;

        return new Vector3(
            center.x + randomX,
            arenaBounds.min.y,
            center.z + randomZ
        );
    }

    void Update()
    {
        MoveTowardsTarget();
    }

    void MoveTowardsTarget()
    {
        transform.position = Vector3.MoveTowards(
            transform.position, 
            targetPosition, 
            moveSpeed * Time.deltaTime
        );

        // Retargets on arrival so the jetski keeps moving; MoveTowards lands exactly on the
        // target, so the 0.1 check is met.
        if (Vector3.Distance(transform.position, targetPosition) < 0.1f)
        {
            UpdateMarkerPosition();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // lastDamageTime starts at 0, so a contact during the first damageCooldown seconds of play
        // deals no damage.
        if (Time.time - lastDamageTime < damageCooldown)
        {
            return;
        }

        if (other.TryGetComponent<ICanBeDamaged>(out var damageable))
        {
            // There is one hit per cooldown window across all colliders, because the timestamp
            // updates only when something damageable is struck.
            damageable.Damage(damagePerHit * damageMultiplier);
            lastDamageTime = Time.time;
        }
    }

    IEnumerator UpdateMarkerRoutine()
    {
        while (true)
        {
            // The wait comes first, so the first timed retarget happens markerUpdateInterval
            // seconds after Start; retargeting on arrival does not reset this timer.
            yield return new WaitForSeconds(markerUpdateInterval);
            UpdateMarkerPosition();
        }
    }

    public void SetDamageMultiplier(float multiplier)
    {
        damageMultiplier = multiplier;
    }

    public Vector3 GetTargetPosition(PointerMovement caller)
    {
        return targetPosition;
    }

    void OnDrawGizmosSelected()
    {
        if (arenaBounds.size != Vector3.zero)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(arenaBounds.center, arenaBounds.size);
        }

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(targetPosition, 0.5f);

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(transform.position, targetPosition);
    }

    public void Damage(float damage)
    {
        // Once dead it takes no more hits, so Die and OnDeath run once.
        if (hp <= 0) return;
        hp -= damage;
        UpdateHealthBar();

        if (hp <= 0)
        {
            Die();
        }
    }

    public void Die()
    {
        // OnDeath runs before the destroys, so listeners still see this object and its marker.
        OnDeath?.Invoke();
        Destroy(marker.gameObject);
        Destroy(gameObject);
    }
}
