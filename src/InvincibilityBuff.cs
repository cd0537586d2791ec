using UnityEngine;
using System.Collections;

public class InvincibilityBuff : BuffObject
{
    protected override void ApplyBuff(GameObject player)
    {
        ICanBeDamaged healthSystem = player.GetComponent<ICanBeDamaged>();
        if (healthSystem != null)
        {
            StartCoroutine(ApplyInvincibility(healthSystem));
        }
    }

    IEnumerator ApplyInvincibility(ICanBeDamaged healthSystem)
    {
        // Only works when the ICanBeDamaged component is a PlayerMovement; the player's own
        // invincibility runs on the player for the buff's duration, so it outlives this pickup.
        PlayerMovement playerMovement = healthSystem as PlayerMovement;
        playerMovement.StartCoroutine(playerMovement.InvincibilityRoutine(duration));
        yield break;
    }
}
