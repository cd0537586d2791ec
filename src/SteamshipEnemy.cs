/*
 * A ship enemy that fires from its left and right cannons in turn. Each cycle it records the
 * player's position and shows a marker there, then sends a harmless bullet up from the active
 * cannon. It then hides the marker and drops a damaging bullet from above the ship toward the
 * recorded spot. A separate faint marker follows the player every frame, and since all markers are
 * parented to the ship's parent, Die destroys them before removing the ship.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SteamshipEnemy : HealthBarController, ICanBeDamaged, IPointerOwner, IEnemyAttack
{
    public float _hp = 10f;
    public bool _canBeDamaged = true;
    public GameObject bulletPrefab;
    public GameObject markerPrefab;
    public Transform leftCannon;
    public Transform rightCannon;
    public Transform player;
    public float attackInterval = 2f;
    public float bulletAscendTime = 1f;
    public float bulletDescendDelay = 0.5f;
    public float initialBulletHeight = 10f;
    public int numberOfMarkers = 2;

    private bool useLeftCannon = true;
    private List<GameObject> markers = new List<GameObject>();
    private Vector3 lastPlayerPosition;
    private GameObject playerMarker;
    private float damageMultiplier = 1f;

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
        base.Start();
        // Without an assigned player it takes the PlayerMovement that FindObjectOfType returns;
        // the player marker is then created at that position.
        if (player == null)
        {
            player = FindObjectOfType<PlayerMovement>().transform;
        }
        InitializeMarkers();
        CreatePlayerMarker();
        StartCoroutine(AttackRoutine());
    }

    void Update()
    {
        if (player != null && playerMarker != null)
        {
            // Only this marker tracks the player live; the attack markers stay where the player
            // was when the attack began.
            playerMarker.transform.position = player.position;
        }
    }

    void InitializeMarkers()
    {
        // Index 0 serves the left cannon and index 1 the right, so ShowMarker and HideMarker need
        // at least two markers.
        for (int i = 0; i < numberOfMarkers; i++)
        {
            GameObject markerInstance = Instantiate(markerPrefab);
            markerInstance.transform.SetParent(transform.parent, true);
            markerInstance.transform.localScale = new Vector3(0.011f, 0.034f, 0.023f);
            markerInstance.transform.Rotate(445, 0, 0);
            markerInstance.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0.7f);
            // Attack markers stay hidden until ShowMarker places one.
            markerInstance.SetActive(false);
            markers.Add(markerInstance);
        }
    }

    void CreatePlayerMarker()
    {
        playerMarker = Instantiate(markerPrefab, player.position, Quaternion.identity);
        playerMarker.transform.SetParent(transform.parent, true);
        playerMarker.transform.localScale = new Vector3(0.011f, 0.034f, 0.023f);
        playerMarker.transform.Rotate(445, 0, 0);
        playerMarker.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0.3f);
    }

    IEnumerator AttackRoutine()
    {
        while (true)
        {
            // With defaults a cycle takes 2 + 1 + 1 = 4 seconds; without a player the loop only
            // waits and tries again.
            yield return new WaitForSeconds(attackInterval);

            if (player != null)
            {
                // The snapshot is taken before the telegraph, so a player who moves during the
                // next 2 seconds is not where the falling bullet lands.
                lastPlayerPosition = player.position;
                ShowMarker();
                yield return new WaitForSeconds(1f); // Visual telegraph
                ShootBulletUp();
                yield return new WaitForSeconds(bulletAscendTime);
                HideMarker();
                ShootBulletDown();
                // Flipped only after both ShowMarker and HideMarker, so both use the same marker,
                // and the next cycle uses the other cannon and marker.
                useLeftCannon = !useLeftCannon;
            }
        }
    }

    void ShowMarker()
    {
        int index = useLeftCannon ? 0 : 1;
        GameObject marker = markers[index];
        marker.transform.position = lastPlayerPosition;
        marker.SetActive(true);
    }

    void HideMarker()
    {
        int index = useLeftCannon ? 0 : 1;
        GameObject marker = markers[index];
        marker.SetActive(false);
    }

    void ShootBulletUp()
    {
        Transform cannon = useLeftCannon ? leftCannon : rightCannon;
        Vector3 direction = Vector3.up;

        Vector3 randomOffset = Random.insideUnitSphere * 0.5f; // Adjust multiplier for randomness magnitude
        randomOffset.y = 0f; // Only random x and z

        // The rising bullet tops out initialBulletHeight above the cannon with up to 0.5 units of
        // x and z jitter; it deals no damage and is removed after bulletAscendTime.
        Vector3 bulletTopPosition = cannon.position + Vector3.up * initialBulletHeight + randomOffset;
        GameObject bulletObj = Instantiate(bulletPrefab, cannon.position, Quaternion.identity);
        bulletObj.transform.SetParent(transform.parent, true);
        Bullet bulletComponent = bulletObj.GetComponent<Bullet>();

        if (bulletComponent != null)
        {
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

    void ShootBulletDown()
    {
        // The falling bullet starts above the ship's centre, not above a cannon.
        Vector3 spawnPosition = transform.position + Vector3.up * initialBulletHeight;
        Vector3 direction = (lastPlayerPosition - spawnPosition).normalized;

        GameObject bulletObj = Instantiate(bulletPrefab, spawnPosition, Quaternion.identity);
        bulletObj.transform.SetParent(transform.parent, true);
        Bullet bulletComponent = bulletObj.GetComponent<Bullet>();

        if (bulletComponent != null)
        {
            // With a multiplier of 1.5 the bullet deals 1.5, and only this bullet gets a hitbox.
            bulletComponent.damage = 1 * damageMultiplier;
            bulletComponent.EnableHitbox();
            bulletComponent.Initialize(direction, lastPlayerPosition);
            bulletComponent.speed *= 1.5f;
        }
        else
        {
            Debug.LogError("Bullet prefab is missing Bullet component!");
            Destroy(bulletObj);
        }
    }

    public Vector3 GetTargetPosition(PointerMovement caller)
    {
        // Every caller gets the world origin; the markers here are positioned by ShowMarker and
        // Update.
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
        // Clamped at 0: 10 hp and a 12-damage hit leave 0, the bar empties and Die runs.
        hp = Mathf.Max(hp, 0f);
        UpdateHealthBar();
        if (hp <= 0f)
        {
            Die();
        }
    }

    public void Die()
    {
        StopAllCoroutines();
        // OnDeath runs before the markers and the ship are destroyed.
        OnDeath?.Invoke();
        foreach (var marker in markers)
        {
            if (marker != null)
                Destroy(marker);
        }
        if (playerMarker != null)
        {
            Destroy(playerMarker);
        }
        markers.Clear();
        Destroy(gameObject);
    }

    void OnDrawGizmosSelected()
    {
        if (player != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, player.position);
        }

        if (leftCannon != null && rightCannon != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(leftCannon.position, 0.2f);
            Gizmos.DrawSphere(rightCannon.position, 0.2f);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 2);

        // Draw lines to markers
        if (markers.Count >= 2)
        {
            Gizmos.color = Color.green;
            // Only the first two markers, which belong to the two cannons, are drawn, and only
            // while they are shown.
            for (int i = 0; i < 2; i++)
            {
                if (markers[i].activeSelf)
                {
                    Gizmos.DrawLine(i == 0 ? leftCannon.position : rightCannon.position, markers[i].transform.position);
                }
            }
        }

        // Draw line to player marker
        if (playerMarker != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, playerMarker.transform.position);
        }
    }
}
