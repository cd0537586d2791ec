/*
 * A stationary enemy that waits attackInterval seconds, then shows a marker that follows the
 * player for aimDuration seconds and fires a bullet at the player's last tracked position.
 * AttackRoutine drives this cycle and toggles isAiming, which Update reads to keep targetPosition
 * on the player. The marker reads the same point through GetTargetPosition. Damage clamps hp at
 * zero, and Die stops the attack loop and removes the marker before raising OnDeath.
 */
using UnityEngine;
using System.Collections;

public class PirateShipEnemy : HealthBarController, ICanBeDamaged, IPointerOwner, IEnemyAttack
{
    public GameObject bulletPrefab;
    public GameObject markerPrefab;
    public Transform cannon;
    public Transform player;
    public float attackInterval = 3f;
    public float aimDuration = 1.5f;
    public float bulletSpeed = 5f;

    private PointerMovement marker;
    private Vector3 targetPosition;
    private bool isAiming = false;
    private float damageMultiplier = 1f;

    // ICanBeDamaged implementation
    public float _hp = 15f;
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
        if (player == null)
        {
            // Falls back to the scene's PlayerMovement when no player is assigned in the
            // Inspector.
            player = FindObjectOfType<PlayerMovement>().transform;
        }
        
        InitializeMarker();
        StartCoroutine(AttackRoutine());
    }

    void Update()
    {
        if (isAiming && player != null)
        {
            targetPosition = player.position;
        }
    }

    void InitializeMarker()
    {
        GameObject markerObj = Instantiate(markerPrefab);
        markerObj.transform.SetParent(transform.parent, true);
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

        // This overwrites the translucent tint set above with opaque white.
        var spriteRenderer = markerObj.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }

        // The marker starts hidden and is shown only during the aiming window.
        marker.gameObject.SetActive(false);
    }

    IEnumerator AttackRoutine()
    {
        while (true)
        {
            // Timing example: with a 3 s interval and 1.5 s of aiming, the first shot fires about
            // 4.5 s after Start and later shots every 4.5 s, since the two waits run back to back.
            yield return new WaitForSeconds(attackInterval);

            if (player != null)
            {
                isAiming = true;
                marker.gameObject.SetActive(true);

                yield return new WaitForSeconds(aimDuration);

                // The shot uses the target as last set by Update while isAiming was still true.
                ShootBullet();

                isAiming = false;
                marker.gameObject.SetActive(false);
            }
        }
    }

    private void ShootBullet()
    {
        if (cannon != null && bulletPrefab != null)
        {
            GameObject bulletObj = Instantiate(bulletPrefab, cannon.position, Quaternion.identity);
            bulletObj.transform.SetParent(transform.parent, true);
            var bullet = bulletObj.GetComponent<Bullet>();
            if (bullet != null)
            {
                // Shell damage is 1 times the wave's multiplier, whatever the bullet prefab's setting.
                bullet.damage = 1f * damageMultiplier;
                bullet.EnableHitbox();
                // Direction and end point both come from the same target, so the bullet stops
                // where the player was when the aim ended.
                bullet.Initialize((targetPosition - cannon.position).normalized, targetPosition);

                // Speed can be set after Initialize because the bullet reads it only in its
                // per-frame movement.
                bullet.speed = bulletSpeed;
            }
            else
            {
                Debug.LogError("Bullet prefab is missing Bullet component!");
                Destroy(bulletObj);
            }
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
    
    public void Damage(float damage)
    {
        // Once dead it takes no more hits, so Die and OnDeath run once.
        if (hp <= 0) return;
        hp -= damage;
        // Clamping keeps hp from reading negative; for example, 2 hp hit for 5 leaves 0 rather
        // than -3.
        hp = Mathf.Max(hp, 0);
        UpdateHealthBar();
        
        if (hp <= 0)
        {
            Die();
        }
    }

    public void Die()
    {
        // Ends the attack cycle at once, ahead of the deferred Destroy at the end of the frame.
        StopAllCoroutines();
        if (marker != null)
        {
            Destroy(marker.gameObject);
        }
        OnDeath?.Invoke();
        Destroy(gameObject);
    }

    void OnDrawGizmosSelected()
    {
        if (player != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, player.position);
        }

        if (cannon != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(cannon.position, 0.2f);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 2f);

        if (marker != null && marker.gameObject.activeSelf)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(cannon.position, targetPosition);
        }
    }
}
