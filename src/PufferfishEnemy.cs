/*
 * An enemy that swims left under physics until something blocks it or the player comes within
 * detectionRadius. It explodes once it has barely moved for maxStationaryTime or when Damage or
 * Die start the explosion. One coroutine sets its velocity each physics step and tracks how long
 * it has stood still, while another polls for the player every nearbyObjectCheckInterval seconds
 * and shares the result through playerNearby. Explode turns the sprite red, waits explosionDelay,
 * damages every other ICanBeDamaged in explosionRadius, raises OnDeath and destroys the object;
 * isExploding keeps it from running twice.
 */
using UnityEngine;
using System.Collections;

public class PufferfishEnemy : HealthBarController, ICanBeDamaged, IEnemyAttack
{
    public float moveSpeed = 2f;
    public float explosionRadius = 3f;
    public float explosionDamage = 5f;
    public float detectionRadius = 5f;
    public float explosionDelay = 1f;
    public GameObject explosionEffectPrefab;
    [SerializeField] private float maxStationaryTime = 3f;
    [SerializeField] private float movementThreshold = 0.01f;
    [SerializeField] private float collisionCheckDistance = 0.5f;
	[SerializeField] private float nearbyObjectCheckInterval = 0.5f;

    private float _hp = 1f;
    public bool _canBeDamaged = true;
    private bool isExploding = false;
    private Rigidbody rb;
    private Vector3 lastPosition;
    private float stationaryTime = 0f;
    private float damageMultiplier = 1f;
    private bool playerNearby = false;
    [SerializeField] private AudioClip blowup;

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

    protected override void Start()
    {
        base.Start();
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
        }
        // No gravity and a frozen Y keep the fish on its plane, and frozen rotation stops
        // collisions from spinning it.
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        lastPosition = transform.position;
        
        StartCoroutine(MoveAndCheckCollision());
        StartCoroutine(CheckNearbyObjects());
    }

    private IEnumerator MoveAndCheckCollision()
    {
        while (true)
        {
            if (!isExploding)
            {
                // Stays put while the last check found the player within detectionRadius.
                rb.velocity = playerNearby ? Vector3.zero : Vector3.left * moveSpeed;
                
                RaycastHit hit;
                // Anything within collisionCheckDistance to the left halts it for this step.
                if (Physics.Raycast(transform.position, Vector3.left, out hit, collisionCheckDistance))
                {
                    rb.velocity = Vector3.zero;
                }

                // Example: when the player or a blocker holds it still, stationaryTime grows by
                // about one fixed timestep per step, so with the default 3 s the fish explodes
                // about 3 s later.
                if (Vector3.Distance(transform.position, lastPosition) < movementThreshold)
                {
                    stationaryTime += Time.deltaTime;
                    if (stationaryTime >= maxStationaryTime)
                    {
                        StartCoroutine(Explode());
                        // Explode takes over from here, and ending this loop stops further
                        // velocity updates.
                        yield break;
                    }
                }
                else
                {
                    stationaryTime = 0f;
                }

                lastPosition = transform.position;
            }
            yield return new WaitForFixedUpdate();
        }
    }

	private IEnumerator CheckNearbyObjects()
	{
		while (true)
		{
			if (!isExploding)
			{
				playerNearby = false;
				Collider[] nearbyObjects = Physics.OverlapSphere(transform.position, detectionRadius);
				foreach (Collider obj in nearbyObjects)
				{
					// Needs the player to carry the Player tag; only the first match matters.
					if (obj.gameObject != gameObject && obj.CompareTag("Player"))
					{
						// The movement loop reads this on each physics step and holds the fish
						// still.
						playerNearby = true;
						break;
					}
				}
			}
			yield return new WaitForSeconds(nearbyObjectCheckInterval);
		}
	}

    private IEnumerator Explode()
    {
        // Guards against a second start, for example when Damage and the stationary timer both
        // trigger the explosion during its delay.
        if (isExploding) yield break;
        FindObjectOfType<MusicSoundSync>()?.PlaySound(blowup);
        isExploding = true;
        rb.velocity = Vector3.zero;
        GetComponent<SpriteRenderer>().color = Color.red;

        yield return new WaitForSeconds(explosionDelay);

        if (explosionEffectPrefab != null)
        {
            Instantiate(explosionEffectPrefab, transform.position, Quaternion.identity);
        }

        Collider[] hitColliders = Physics.OverlapSphere(transform.position, explosionRadius);

        foreach (var hitCollider in hitColliders)
        {
            ICanBeDamaged damageable = hitCollider.GetComponent<ICanBeDamaged>();
            // Other pufferfish in range take this damage too and can start their own explosions.
            if (damageable != null && hitCollider.gameObject != gameObject)
            {
                damageable.Damage(explosionDamage * damageMultiplier);
            }
        }

        OnDeath?.Invoke();
        Destroy(gameObject);
    }

    public void SetDamageMultiplier(float multiplier)
    {
        damageMultiplier = multiplier;
    }

    public void Damage(float damage)
    {
        // Here hp can go negative, and hits keep landing while the fuse runs; only the start of
        // the explosion is guarded.
        hp -= damage;
        UpdateHealthBar();
        if (hp <= 0 && !isExploding)
        {
            StartCoroutine(Explode());
        }
    }

    public void Die()
    {
        if (!isExploding)
        {
            StartCoroutine(Explode());
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, explosionRadius);
        Gizmos.color = Color.blue;
        Gizmos.DrawRay(transform.position, Vector3.left * collisionCheckDistance);
    }
}
