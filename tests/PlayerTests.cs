/*
 * Checks the player's own controls and body in an arena with waves off or trimmed: axis movement,
 * the mouse-driven pointer, shooting, the bullet's flight, damage, invincibility and death. Input
 * is set through Input before time moves on. Results are read from the player's rigidbody,
 * transform, sprite and hp.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    [Fact]
    public void MovesDiagonallyAtMoveSpeedInTheArenaPlane()
    {
        Arena(waves: false);
        // Full input on both axes should give a speed of exactly moveSpeed along the (1, 0, 1)
        // diagonal, not moveSpeed times the square root of 2, with no movement in y.
        Input.SetAxis("Horizontal", 1);
        Input.SetAxis("Vertical", 1);
        Vector3 start = player.transform.position;
        Run(1f);
        Vector3 velocity = player.GetComponent<Rigidbody>().velocity;
        Assert.Equal(player.moveSpeed, velocity.magnitude, 1);
        AssertNear(new Vector3(1, 0, 1).normalized * player.moveSpeed, velocity, 0.05f);
        Vector3 moved = player.transform.position - start;
        Assert.Equal(0f, moved.y, 3);
        Assert.Equal(moved.x, moved.z, 3);
    }

    [Fact]
    public void PointerFollowsTheMouseOverTheArenaAndStopsOffIt()
    {
        Arena(waves: false);
        PointerMovement pointer = FindAll<PointerMovement>().Single();
        // The pointer chases the mouse's spot on the arena plane and gets within 0.3 of (3, 0, 2)
        // in 2 seconds. A spot at x = 25 is off the arena, so the pointer stops dead and holds its
        // place.
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(3, 0, 2));
        Run(2f);
        AssertNear(new Vector3(3, 0, 2), pointer.transform.position, 0.3f);

        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(25, 0, 0));
        Run(0.1f);
        Vector3 stopped = pointer.transform.position;
        Run(0.5f);
        Assert.Equal(Vector3.zero, pointer.GetComponent<Rigidbody>().velocity);
        Assert.Equal(stopped, pointer.transform.position);
    }

    [Fact]
    public void ClickShootsAtThePointerAndTheSplashHurtsTheEnemyThere()
    {
        Arena(w =>
        {
            Only(w, "PirateShip", 1, new Vector3(0, 0, 3));
            // The pirate sits at (0, 0, 3) and will not fire, so its hp changes only through the
            // player's shot.
            Prefab(w, "PirateShip").GetComponent<PirateShipEnemy>().attackInterval = 100f;
        });
        var pirate = Find<PirateShipEnemy>();
        Input.mousePosition = Camera.main.WorldToScreenPoint(pirate.transform.position);
        Run(2f);
        // After 2 seconds the pointer is on the pirate, and one click fires a bullet that starts
        // at the player.
        Input.PressMouseButton(0);
        Engine.Frame();
        Bullet bullet = FindAll<Bullet>().Single();
        AssertNear(player.transform.position, bullet.transform.position, 0.3f);

        // A second click within shootCooldown fires nothing.
        Engine.Frame();
        Input.PressMouseButton(0);
        Engine.Frame();
        Assert.Single(FindAll<Bullet>());

        // The splash lands on the pirate and takes 1 of its 15 hp, leaving 14, and the splash
        // sound is logged.
        RunUntil(() => Find<WaterExplosionFucker>() != null, 2f);
        AssertNear(pirate.transform.position, Find<WaterExplosionFucker>().transform.position, 0.5f);
        Run(0.2f);
        Assert.Equal(14f, pirate.hp);
        Assert.Contains("[Sound] play once splash", log.ToString());

        // None fires while paused.
        Time.timeScale = 0;
        // With time stopped a click fires nothing, and the earlier bullet is already gone.
        Input.PressMouseButton(0);
        Engine.Frame();
        Assert.Empty(FindAll<Bullet>());
    }

    [Fact]
    public void BulletLandsOnItsTargetPastMaxDistanceAndMakesAHitboxOnlyWhenEnabled()
    {
        Arena(waves: false);
        var target = new Vector3(9, 0, 9);
        // From (-9, 0, -9) to (9, 0, 9) is about 25.5 units, and the armed bullet still lands on
        // the target. Its hitbox takes the bullet's damage of 2 and is gone within 0.2 seconds.
        Bullet armed = Object.Instantiate(player.bulletPrefab, new Vector3(-9, 0, -9), Quaternion.identity).GetComponent<Bullet>();
        armed.EnableHitbox();
        armed.damage = 2f;
        armed.Initialize((target - armed.transform.position).normalized, target);
        RunUntil(() => Find<WaterExplosionFucker>() != null, 1.2f);
        Assert.True(armed == null);
        WaterExplosionFucker hitbox = Find<WaterExplosionFucker>();
        AssertNear(target, hitbox.transform.position, 0.01f);
        Assert.Equal(2f, hitbox.damage);
        Run(0.2f);
        Assert.Null(Find<WaterExplosionFucker>());

        // Without EnableHitbox the bullet removes itself within 0.6 seconds and leaves no hitbox.
        Bullet harmless = Object.Instantiate(player.bulletPrefab, Vector3.zero, Quaternion.identity).GetComponent<Bullet>();
        harmless.Initialize(Vector3.up, Vector3.up * 5);
        Run(0.6f);
        Assert.True(harmless == null);
        Assert.Null(Find<WaterExplosionFucker>());
    }

    [Fact]
    public void HitLowersHpFlashesThenInvincibleAndDeathReloadsTheScene()
    {
        Arena(waves: false);
        var sprite = player.GetComponent<SpriteRenderer>();
        // A hit takes 1 hp and drops the sprite to 0.3 alpha, and a second hit 0.6 seconds later
        // is ignored. After invincibilityDuration more, the player can be hit again and is white
        // once more.
        player.Damage(1);
        Assert.Equal(9f, player.hp);
        Assert.Equal(0.3f, sprite.color.a);
        Run(0.6f);
        player.Damage(1);
        Assert.Equal(9f, player.hp);
        Run(player.invincibilityDuration);
        Assert.True(player.canBeDamaged);
        Assert.Equal(Color.white, sprite.color);

        PointerMovement pointer = Find<PointerMovement>();
        // A lethal hit sets the death status and starts the animator, and the pointer is destroyed
        // on the next frame. The player object lasts about 2 more seconds, then the scene reloads
        // with a new player at 10 hp.
        player.Damage(20);
        Assert.Equal(PlayerMovement.PlayerStatus.FUCKOFF, player.status);
        Assert.True(player.GetComponent<Animator>().enabled);
        Engine.Frame();
        Assert.True(pointer == null);
        Run(1.9f);
        Assert.True(player != null);
        Run(0.2f);
        Assert.True(player == null);
        Assert.Equal(10f, Find<PlayerMovement>().hp);
    }
}
