using UnityEngine;
using System.Collections;

public class SpeedBoostBuff : BuffObject
{
    public float speedMultiplier = 2f;

    protected override void ApplyBuff(GameObject player)
    {
        PlayerMovement playerMovement = player.GetComponent<PlayerMovement>();
        if (playerMovement != null)
        {
            // Runs on the player, since the pickup is destroyed once it is picked up.
            playerMovement.StartCoroutine(ApplySpeedBoost(playerMovement));
        }
    }

    IEnumerator ApplySpeedBoost(PlayerMovement playerMovement)
    {
        // Each boost divides its own multiplier back out after duration, so overlapping boosts
        // end on the base speed.
        playerMovement.moveSpeed *= speedMultiplier;
        yield return new WaitForSeconds(duration);
        playerMovement.moveSpeed /= speedMultiplier;
    }
}
