/*
 * Shows a floating health bar above a damageable component. The bar is built from a prefab that
 * must have a child named "Fill" holding an Image. Subclasses call Start first, which reads the
 * starting hp as the bar's full value, and then call UpdateHealthBar after each change of hp. That
 * call shows the bar, sets its fill and restarts a timer that hides it again after displayDuration
 * seconds, while LateUpdate keeps the bar above the owner and turned to the main camera.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HealthBarController : MonoBehaviour
{
    public GameObject healthBarPrefab;
    public Vector3 offset = new Vector3(0, 1.5f, 0);
    public float displayDuration = 3f;

    public Vector2 healthBarSize = new Vector2(100, 10);
    public Color backgroundColor = Color.gray;
    public Color fillColor = Color.green;

    private GameObject healthBarInstance;
    private Image healthBarFill;
    protected float maxHp;
    private Coroutine hideCoroutine;

    protected virtual void Start()
    {
        // The check is on this component itself, so only a subclass that implements ICanBeDamaged
        // passes; anything else logs an error and disables itself.
        if (!(this is ICanBeDamaged))
        {
            Debug.LogError("HealthBarController requires an ICanBeDamaged component!");
            enabled = false;
            return;
        }

        // Read once here, so whatever hp holds when Start runs becomes the full bar, and later hp
        // is measured against it.
        maxHp = (this as ICanBeDamaged).hp;

        CreateHealthBar();
        if (healthBarInstance != null)
        {
            healthBarInstance.transform.localScale = new Vector3(0.03421F, 0.20567F, 0.20354F);
        }
    }

    void CreateHealthBar()
    {
        if (healthBarPrefab != null)
        {
            healthBarInstance = Instantiate(healthBarPrefab, transform.position + offset, Quaternion.identity, transform);
            healthBarFill = healthBarInstance.transform.Find("Fill").GetComponent<Image>();
            // Hidden until the first UpdateHealthBar call.
            healthBarInstance.SetActive(false);
        }
        else
        {
            Debug.LogError("FUCK YOU DUMBASS GIVE THEM HEALTHBAR!!!");
        }
    }

    void CreateHealthBarFromScratch()
    {
        healthBarInstance = new GameObject("HealthBar");
        healthBarInstance.transform.SetParent(transform);
        healthBarInstance.transform.localPosition = offset;

        Canvas canvas = healthBarInstance.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = Camera.main;
        canvas.GetComponent<RectTransform>().sizeDelta = healthBarSize;

        GameObject backgroundObj = new GameObject("Background");
        backgroundObj.transform.SetParent(healthBarInstance.transform);
        Image background = backgroundObj.AddComponent<Image>();
        background.color = backgroundColor;
        RectTransform bgRect = backgroundObj.GetComponent<RectTransform>();
        bgRect.anchorMin = Vector2.zero;
        bgRect.anchorMax = Vector2.one;
        bgRect.sizeDelta = Vector2.zero; // Ensures it fills the canvas

        GameObject fillObj = new GameObject("Fill");
        fillObj.transform.SetParent(healthBarInstance.transform);
        healthBarFill = fillObj.AddComponent<Image>();
        healthBarFill.color = fillColor;
        RectTransform fillRect = fillObj.GetComponent<RectTransform>();
        fillRect.anchorMin = Vector2.zero;
        fillRect.anchorMax = Vector2.one;
        fillRect.sizeDelta = Vector2.zero; // Ensures it fills the canvas
    }

    protected void UpdateHealthBar()
    {
        if (healthBarInstance == null)
        {
            return;
        }

        float currentHp = (this as ICanBeDamaged).hp;

        // Fraction of the starting hp: maxHp 20 and hp 15 give 0.75, and hp 0 gives an empty bar.
        healthBarFill.fillAmount = currentHp / maxHp;
        healthBarInstance.SetActive(true);

        // Reset the hide timer
        if (hideCoroutine != null)
        {
            // Stopping the old timer first means every hit restarts the full delay: hits at 0 s
            // and 2 s with displayDuration 3 hide the bar at 5 s, not at 3 s.
            StopCoroutine(hideCoroutine);
        }
        hideCoroutine = StartCoroutine(HideHealthBarAfterDelay());
    }

    IEnumerator HideHealthBarAfterDelay()
    {
        yield return new WaitForSeconds(displayDuration);
        healthBarInstance.SetActive(false);
    }

    void LateUpdate()
    {
        if (healthBarInstance != null)
        {
            // Running after Update moves the bar after the owner has moved that frame, and copying
            // the camera's rotation keeps the bar facing the view.
            healthBarInstance.transform.position = transform.position + offset;
            healthBarInstance.transform.rotation = Camera.main.transform.rotation;
        }
    }

    void OnDestroy()
    {
        if (healthBarInstance != null)
        {
            // Removes the bar together with its owner.
            Destroy(healthBarInstance);
        }
    }
}
