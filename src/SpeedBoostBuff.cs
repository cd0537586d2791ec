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
        // The speed is captured when the boost starts and restored after duration, so overlapping
        // boosts restore to the speed seen when each began.
        float originalSpeed = playerMovement.moveSpeed;
        playerMovement.moveSpeed *= speedMultiplier;
        yield return new WaitForSeconds(duration);
        playerMovement.moveSpeed = originalSpeed;
    }
}
