/*
 * Heals the player by applying negative damage, and Mathf.Abs stops a negative healAmount from
 * turning the heal into damage.
 */
using UnityEngine;

public class HPRestorationBuff : BuffObject
{
    public float healAmount = 5f;

    protected override void ApplyBuff(GameObject player)
    {
        PlayerMovement playerMovement = player.GetComponent<PlayerMovement>();
        if (playerMovement != null)
        {
            playerMovement.Damage(-Mathf.Abs(healAmount));
        }
    }
}
