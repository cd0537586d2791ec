using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Rigidbody))]
public class PlayerMovement : HealthBarController, ICanBeDamaged
{
    
    public enum PlayerStatus
    {
        FUCKOFF,
        FUCKON
    }
    public PlayerStatus status;
    
    [SerializeField] private float _hp = 10f;
    [SerializeField] public bool _canBeDamaged = true;
    
    
    public float moveSpeed = 5f;
    public float smoothTime = 0.1f;
    public float shootCooldown = 0.5f; // Delay between shots
    private Transform parentTransform;
    private Rigidbody rb;
    private Vector3 currentVelocity;
    
    public GameObject mousePointerPrefab;
    private PointerMovement pointer;
    
    public GameObject pauseUI;
    
    public GameObject bulletPrefab; // Assign in Inspector
    private float damage = 1f;
    private float lastShootTime; // Timestamp of the last shot
    
    private SpriteRenderer spriteRenderer;
    public float invincibilityDuration = 3f;
    public float colorChangeInterval = 0.1f;
    public float hurtFlashDuration = 0.5f;
    public int hurtFlashCount = 3;
    private Coroutine invincibilityCoroutine;
    private Coroutine hurtCoroutine;
   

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

    public Action OnDeath { get; set; }
    
    void Start()
    {
        base.Start();
        parentTransform = transform.parent;
        
        // The parent is required because movement is rotated by its rotation, and the pointer and
        // bullets are parented to it.
        if (parentTransform == null)
            Debug.LogError("oh no i have no parent i am parentless waaaaaaaaah");

        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true; // Prevent physics-based rotation
        rb.useGravity = false;    // Disable gravity for a top-down setup

        // Instantiate the mouse pointer prefab as a child of the parent object
        pointer = Instantiate(mousePointerPrefab).GetComponent<PointerMovement>();
        pointer.transform.SetParent(parentTransform, false); // Set as child keeping its local position
        // A PlayerMovement owner makes the pointer follow the mouse rather than an IPointerOwner
        // target.
        pointer.owner = this;
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // Added if missing so the flash and colour code always has a renderer to write to.
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
        
        // Start with white color
        SetPlayerColor(Color.white);
        status = PlayerStatus.FUCKON;
        
        var pauseMenu = Instantiate(pauseUI).GetComponent<PauseMenuUI>();
        pauseMenu.player = this;
    }

    /// <summary>
    /// GetMouseButtonDown is true only on the press frame, so holding the button does not
    /// auto-fire. The cooldown check is strict, and firing is blocked while timeScale is 0 and once
    /// the player is dead and the pointer gone.
    /// </summary>
    void Update()
    {
        // Check for left mouse button press
        if (Input.GetMouseButtonDown(0) && Time.time - lastShootTime > shootCooldown && Time.timeScale > 0 && status != PlayerStatus.FUCKOFF)
        {
            Shoot();
            lastShootTime = Time.time;
        }
    }

    void Shoot()
    {
        // Calculate the direction towards the mouse pointer
        var direction = (pointer.transform.position - transform.position).normalized;

        // Instantiate the bullet prefab
        var bulletInstance = Instantiate(bulletPrefab, transform.position, Quaternion.identity);

        // Set the same parent as the player
        bulletInstance.transform.SetParent(parentTransform, true); // `true` to keep the world position

        // Pass the direction to the bullet's Initialize method
        var bullet = bulletInstance.GetComponent<Bullet>();
        bullet.EnableHitbox();
        bullet.damage = damage;
        bullet.Initialize(direction, pointer.transform.position);
    }

    /// <summary>
    /// Normalising keeps diagonals from being faster: with moveSpeed 5, input (1, 1) gives 5
    /// units/s instead of about 7.07. The result is rotated by the parent so movement follows its
    /// orientation.
    /// </summary>
    void FixedUpdate()
    {
        // Get raw input for smoother responsiveness
        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");

        // Movement input relative to the parent's local axes
        var localInput = new Vector3(horizontal, vertical, 0).normalized * moveSpeed;

        // Transform the movement input to be relative to the parent's rotation
        localInput = parentTransform.rotation * localInput;

        // Smoothly move towards the target velocity using SmoothDamp
        rb.velocity = Vector3.SmoothDamp(rb.velocity, localInput, ref currentVelocity, smoothTime);
    }

    /// <summary>
    /// Ignored while invulnerable or dead. A hit that takes hp to 0 or below calls Die and skips
    /// the health bar update and the hurt effect.
    /// </summary>
    public void Damage(float damage)
    {
        if (!_canBeDamaged || hp <= 0) return;
        
        hp -= damage;
        
        if (hp <= 0)
        {
            Die();
            return;
        }
        
        UpdateHealthBar();
        StartHurtEffect();
    }
    
    /// <summary>
    /// Stopping the earlier flash keeps two routines from fighting over alpha. Each hit during a
    /// flash pushes back the invulnerability that follows it.
    /// </summary>
    private void StartHurtEffect()
    {
        if (hurtCoroutine != null)
            StopCoroutine(hurtCoroutine);
            
        hurtCoroutine = StartCoroutine(HurtFlashRoutine());
    }
    
    private IEnumerator HurtFlashRoutine()
    {
        // Each flash has an off half and an on half, so the defaults give 0.5 / (3 * 2), about
        // 0.083 s per half. Damage still lands during the flash; invulnerability starts only after
        // it.
        float flashDuration = hurtFlashDuration / (hurtFlashCount * 2); // each flash is on/off
        
        for (int i = 0; i < hurtFlashCount; i++)
        {
            // Flash to semi-transparent
            SetPlayerAlpha(0.3f);
            yield return new WaitForSeconds(flashDuration);
            
            // Flash back to normal
            SetPlayerAlpha(1f);
            yield return new WaitForSeconds(flashDuration);
        }
        
        // Start invincibility after hurt animation
        StartInvincibility();
    }
    
    private void StartInvincibility()
    {
        if (invincibilityCoroutine != null)
            StopCoroutine(invincibilityCoroutine);
            
        invincibilityCoroutine = StartCoroutine(InvincibilityRoutine());
    }
    
    /// <summary>
    /// A negative time, the default, uses invincibilityDuration, and 0 ends at once.
    /// </summary>
    public IEnumerator InvincibilityRoutine(float time = -1)
    {
        _canBeDamaged = false;
        float endTime = Time.time + (time >= 0 ? time : invincibilityDuration);
        
        // The hue ping-pongs 0 to 1 and back every second because of Time.time * 2. It follows the
        // clock, not the time since invulnerability began.
        while (Time.time < endTime)
        {
            // Calculate elapsed time as a fraction of the full cycle
            float elapsedTime = Time.time * 2; // multiply by 2 to make it cycle faster
            
            // Get the hue value oscillating between 0 and 1
            float hue = Mathf.PingPong(elapsedTime, 1.0f);
            
            // Convert HSV to RGB (H, S, V) with maximum value
            Color rainbowColor = Color.HSVToRGB(hue, 1f, 1f);
            SetPlayerColor(rainbowColor);
            
            yield return null;
        }
        
        _canBeDamaged = true;
        SetPlayerColor(Color.white);
    }
    
    /// <summary>
    /// Keeps the renderer's alpha so a colour change does not undo a flash in progress.
    /// </summary>
    private void SetPlayerColor(Color color)
    {
        if (spriteRenderer != null)
        {
            // Preserve the current alpha when changing color
            color.a = spriteRenderer.color.a;
            spriteRenderer.color = color;
        }
    }
    
    private void SetPlayerAlpha(float alpha)
    {
        if (spriteRenderer != null)
        {
            Color currentColor = spriteRenderer.color;
            currentColor.a = alpha;
            spriteRenderer.color = currentColor;
        }
    }

    public void Die()
    {
        status = PlayerStatus.FUCKOFF;
        
        // The reload coroutine runs on a fresh object so it keeps running if the player object is
        // disabled or destroyed.
        new GameObject("fuck you").AddComponent<Blank>().StartCoroutine(ReloadSceneAfterDelay());
        
        Destroy(pointer.gameObject);
        GetComponent<Animator>().enabled = true;
    }

    private IEnumerator ReloadSceneAfterDelay()
    {
        // WaitForSeconds uses scaled time, so the reload also waits while timeScale is 0.
        yield return new WaitForSeconds(2);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
    
    /// <summary>
    /// Reloads immediately, without the delay used on death.
    /// </summary>
    public void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public class Blank : MonoBehaviour
    {
        
    }
}
