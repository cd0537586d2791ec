/*
 * Lets a spawner scale an attacking object's damage by a multiplier.
 */
using UnityEngine;


public interface IEnemyAttack
{
    void SetDamageMultiplier(float multiplier);
}
