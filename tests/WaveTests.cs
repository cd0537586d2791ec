/*
 * Runs the wave manager through normal play, endless play and buff pickups, reading the wave
 * number, enemies remaining, hp and log lines. KillAll clears each spawn. Enemies are found
 * through their HealthBarController components that also implement ICanBeDamaged, with the player
 * left out. PickUp sets up an arena that spawns only one kind of buff, on the player.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WaveTests : GameTest
{
    /// <summary>
    /// Any health-bar holder that can take damage counts except the player, so bosses count as
    /// enemies too.
    /// </summary>
    static ICanBeDamaged[] Enemies() => FindAll<HealthBarController>().OfType<ICanBeDamaged>().Where(e => !(e is PlayerMovement)).ToArray();

    static int KillAll()
    {
        // The first frame lets new spawns register, and 1000 damage kills any of them. The second
        // frame lets the destroyed objects go, and the return value is the number killed.
        Engine.Frame();
        ICanBeDamaged[] enemies = Enemies();
        foreach (ICanBeDamaged e in enemies)
        {
            e.Damage(1000);
        }
        Engine.Frame();
        return enemies.Length;
    }

    [Fact]
    public void NormalModeSpawnsEachWaveThenItsBossThenWins()
    {
        Arena(w =>
        {
            Only(w, "Jetski", 2, new Vector3(0, 0, 5));
            // The two jetskis of wave one come one after another, since only one may be alive at a
            // time. Wave two spawns at most one of each enemy type.
            w.normalModeWaves[0].maxEnemiesAtOnce = 1;
            w.normalModeWaves[1].enemies.ForEach(e => e.maxCount = 1);
        });
        Run(3f);
        Assert.Single(Enemies());
        KillAll();
        Assert.IsType<JetskiEnemy>(Enemies().Single());
        KillAll();
        // Clearing the wave brings its boss, the whale, and boss music, while wave 1 is still
        // current.
        RunUntil(() => Find<RaggedWhale>() != null, 2.5f);
        Assert.Contains("[Music] play boss", log.ToString());
        Assert.Equal(1, wm.GetCurrentWave());

        // Killing the boss brings back normal music. The next wave starts just after
        // timeBetweenWaves, not 0.1 seconds before.
        KillAll();
        Assert.Contains("[Music] play normal", log.ToString());
        Run(wm.timeBetweenWaves - 0.1f);
        Assert.Equal(1, wm.GetCurrentWave());
        Run(0.2f);
        Assert.Equal(2, wm.GetCurrentWave());
        // Wave 2 is cleared spawn by spawn until its boss, the Steamship, appears. Killing it and
        // waiting timeBetweenWaves loads You Win.
        while (Find<SteamshipEnemy>() == null)
        {
            KillAll();
            Run(0.5f);
        }
        KillAll();
        Run(wm.timeBetweenWaves + 0.1f);
        Assert.Equal("You Win", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EnemiesOfOneComponentTypeShareOneCap()
    {
        Arena(w =>
        {
            Only(w, "Jetski", 1, new Vector3(0, 0, 5));
            WaveManager.Wave wave = w.normalModeWaves[0];
            // A second entry with the same prefab, each allowing 1, still gives one jetski at a
            // time and one enemy remaining. After the kill, another jetski appears within 0.6
            // seconds.
            wave.enemies.Add(new WaveManager.EnemyType { enemyPrefab = wave.enemies[0].enemyPrefab, maxCount = 1 });
            wave.timeBetweenSpawns = 0.5f;
        });
        Run(2f);
        Assert.Single(Enemies());
        Assert.Equal(1, wm.GetEnemiesRemaining());
        KillAll();
        Run(0.6f);
        Assert.Single(Enemies());
    }

    [Fact]
    public void EndlessModeScalesCountsHpDamageAndBossThenHeals()
    {
        // The mode is set in PlayerPrefs before Arena loads the scene, and the wave manager starts
        // in endless mode.
        PlayerPrefs.SetString("GameMode", "Endless");
        Arena(w =>
        {
            w.endlessModeBaseWave.enemies = w.endlessModeBaseWave.enemies.Where(e => e.enemyPrefab.name == "Jetski").ToList();
            w.endlessModeBaseWave.maxEnemiesAtOnce = 1;
            w.enemyIncreasePerWave = 0.5f;
            w.enemyDamageIncreasePerWave = 0.5f;
            w.wavesPerBoss = 2;
            foreach (Transform p in w.spawnPoints)
            {
                p.position = new Vector3(0, 0, 5);
            }
            Prefab(w, "Jetski").GetComponent<JetskiEnemy>().moveSpeed = 0;
        });
        Assert.True(wm.IsEndlessMode());
        // Stats scale by 1 + 0.5 × wave. In wave 1 the jetski has 5 × 1.5 = 7.5 hp, and a hit
        // costs the player 1.5 of 10 hp.
        var jetski = (JetskiEnemy)Enemies().Single();
        Assert.Equal(5f * 1.5f, jetski.hp);
        Run(0.5f);
        player.transform.position = jetski.transform.position;
        Run(0.1f);
        Assert.Equal(10f - 1.5f, player.hp);
        player.transform.position = new Vector3(-8, 0, -8);

        // Wave 1 has round(2 x 1.5) = 3 jetskis.
        int spawned = 0;
        // Twelve rounds of kill-then-wait-half-a-second count every jetski of wave 1, which allows
        // only one alive at a time.
        for (int i = 0; i < 12; i++)
        {
            spawned += KillAll();
            Run(0.5f);
        }
        Assert.Equal(3, spawned);
        // Finishing the wave restores 10 hp, so 8.5 becomes 18.5.
        Run(wm.timeBetweenWaves);
        Assert.Equal(10f - 1.5f + 10f, player.hp);

        // Wave 2: 4 jetskis with hp and damage scaled by 2, then the boss.
        Assert.Equal(2, wm.GetCurrentWave());
        // At factor 2 the jetski has 10 hp, and wavesPerBoss of 2 ends this wave with the whale.
        // The whale has 20 × (1 + bossHealthIncreasePerWave × 2) hp, and its falling shells do 1 +
        // 0.5 × 2 = 2 damage.
        Assert.Equal(5f * 2f, ((JetskiEnemy)Enemies().Single()).hp);
        while (Find<RaggedWhale>() == null)
        {
            KillAll();
            Run(0.5f);
        }
        var whale = Find<RaggedWhale>();
        Assert.Equal(20f * (1 + wm.bossHealthIncreasePerWave * 2), whale.hp, 3);
        RunUntil(() => FindAll<Bullet>().Any(b => b.damage > 0), 6f);
        Assert.All(FindAll<Bullet>().Where(b => b.damage > 0), b => Assert.Equal(1f + 0.5f * 2, b.damage));
    }

    [Fact]
    public void EndlessBossWaveWithoutABossGoesOnToTheNextWave()
    {
        PlayerPrefs.SetString("GameMode", "Endless");
        Arena(w =>
        {
            // An endless boss wave with no enemies and no boss still moves on to wave 2 after
            // timeBetweenWaves.
            w.endlessModeBaseWave.enemies.Clear();
            w.endlessModeBaseWave.bossPrefab = null;
            w.wavesPerBoss = 1;
        });
        Run(wm.timeBetweenWaves + 0.1f);
        Assert.Equal(2, wm.GetCurrentWave());
    }

    [Fact]
    public void BuffsSpawnBetweenTheirTimesNeverDuringABossAndGoAfterTenSeconds()
    {
        Arena(w =>
        {
            Only(w, "Jetski", 1, new Vector3(0, 0, 5));
            w.minTimeBetweenBuffs = 2f;
            w.maxTimeBetweenBuffs = 3f;
        });
        // A buff comes 2 to 3 seconds in, at the spawn point, and lasts 10 seconds: still there at
        // 9.8, gone by 10.1.
        Run(1.9f);
        Assert.Null(Find<BuffObject>());
        RunUntil(() => Find<BuffObject>() != null, 1.2f);
        BuffObject buff = Find<BuffObject>();
        AssertNear(new Vector3(0, 0, 5), buff.transform.position, 0.01f);
        Run(9.8f);
        Assert.True(buff != null);
        Run(0.3f);
        Assert.True(buff == null);

        // The reload skips Arena, so waves stay on and the buff timer is 0.5 seconds. With only
        // the boss in the wave, no buff appears in 5 seconds.
        SceneManager.LoadScene("Arena");
        Engine.Frame();
        Only(Find<WaveManager>(), "none", 0, Vector3.zero);
        Find<WaveManager>().minTimeBetweenBuffs = 0.5f;
        Find<WaveManager>().maxTimeBetweenBuffs = 0.5f;
        Run(5f);
        Assert.NotNull(Find<RaggedWhale>());
        Assert.Null(Find<BuffObject>());
    }

    // Spawns only the named buff, on the player.
    void PickUp(string buff)
    {
        // Only the named buff can spawn, every 0.5 seconds. The wave has neither enemies nor a
        // boss, since no buff spawns during a boss. Spawn points sit at (-3, 0, -3) where the
        // player stands, so the first buff is picked up within 0.1 seconds, and then the player
        // moves off the spot.
        Arena(w =>
        {
            w.buffObjectPrefabs = w.buffObjectPrefabs.Where(b => b.name == buff).ToList();
            w.minTimeBetweenBuffs = w.maxTimeBetweenBuffs = 0.5f;
            Only(w, "none", 1, new Vector3(-3, 0, -3));
            w.normalModeWaves[0].bossPrefab = null;
        });
        player.transform.position = new Vector3(-3, 0, -3);
        RunUntil(() => Find<BuffObject>() != null, 1f);
        Run(0.1f);
        Assert.Null(Find<BuffObject>());
        player.transform.position = new Vector3(5, 0, 5);
    }

    [Fact]
    public void HealthPickupHeals()
    {
        PickUp("HPRestoration");
        // The heal of 5 is not capped at the starting 10 hp.
        Assert.Equal(10f + 5f, player.hp);
    }

    [Fact]
    public void SpeedPickupDoublesMoveSpeedForItsDuration()
    {
        PickUp("SpeedBoost");
        // Base speed 5 doubles to 10 for 5 seconds: still 10 at 4.7 and back to 5 by 5.0.
        Assert.Equal(10f, player.moveSpeed);
        Run(4.7f);
        Assert.Equal(10f, player.moveSpeed);
        Run(0.3f);
        Assert.Equal(5f, player.moveSpeed);

        // Two boosts that overlap end back on the base speed.
        GameObject boost = wm.buffObjectPrefabs[0].gameObject;
        Object.Instantiate(boost, player.transform.position, Quaternion.identity);
        Run(1f);
        Object.Instantiate(boost, player.transform.position, Quaternion.identity);
        Run(0.1f);
        Assert.Equal(20f, player.moveSpeed);
        Run(5f);
        Assert.Equal(5f, player.moveSpeed);
    }

    [Fact]
    public void InvincibilityPickupMakesThePlayerUnhurtableForItsDuration()
    {
        PickUp("Invincibility");
        // Invincibility lasts about 5 seconds. Hits at once and at 4.7 seconds do nothing, and one
        // at 5.0 takes 3 of the 10 hp.
        player.Damage(3);
        Assert.Equal(10f, player.hp);
        Run(4.7f);
        player.Damage(3);
        Assert.Equal(10f, player.hp);
        Run(0.3f);
        player.Damage(3);
        Assert.Equal(7f, player.hp);
    }
}
