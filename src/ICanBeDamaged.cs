using System;
using UnityEngine;

/// <summary>
/// Implemented by anything WaveManager spawns so it can scale hp and watch for death.
/// </summary>
public interface ICanBeDamaged
{
  bool canBeDamaged { get; set; }
  float hp { get; set; }
  /// <summary>
  /// Settable delegate; WaveManager subscribes with += to count kills.
  /// </summary>
  Action OnDeath { get; set; }
  void Damage(float damage); // Custom damage method
  void Die(); // Custom death method
}
