/*
 * Spawns a water explosion visual and plays an optional splash through any MusicSoundSync in the
 * scene. It then acts as a short-lived trigger that damages each ICanBeDamaged collider entering
 * it, and it is destroyed after lifetime seconds.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class WaterExplosionFucker : MonoBehaviour
{
    public GameObject actualWaterExplosion;
    public AudioClip splash;
    public float damage = 1f;
    public float lifetime = 0.1f;

    void Start()
    {
        Instantiate(actualWaterExplosion, transform.position, Quaternion.identity);

        if (splash != null)
        {
            FindAnyObjectByType<MusicSoundSync>()?.PlaySound(splash);
        }
        
        GetComponent<BoxCollider>().isTrigger = true;
        Destroy(gameObject, lifetime);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent<ICanBeDamaged>(out var obj))
        {
            obj.Damage(damage);
        }
    }
}
