/*
 * Plays one kind of enemy at a time in the arena and checks its health bar, markers, attacks,
 * shells and death. Each test first trims the first wave with Only, so only the enemy under test
 * spawns at a chosen point. Some tests also edit a prefab before the wave manager starts. Time
 * then moves on with Run or RunUntil, and the test reads positions, hp and log output. Markers are
 * PointerMovement objects whose owner field ties them to an enemy. Shells appear as Bullet objects
 * and their landing as WaterExplosionFucker objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EnemyTests : GameTest
{
    /// <summary>
    /// Picks the markers an enemy moves by matching their owner field against it; an enemy with no
    /// markers gives an empty array.
    /// </summary>
    static PointerMovement[] MarkersOf(MonoBehaviour owner) => FindAll<PointerMovement>().Where(p => p.owner == owner).ToArray();

    [Fact]
    public void HealthBarShowsOnAHitWithItsFillAndHidesAfterDisplayDuration()
    {
        Arena(w =>
        {
            Only(w, "PirateShip", 1, new Vector3(0, 0, 5));
            // A 100-second attack interval keeps the pirate from firing during the test, so only
            // the hits made here change its state.
            Prefab(w, "PirateShip").GetComponent<PirateShipEnemy>().attackInterval = 100f;
        });
        var pirate = Find<PirateShipEnemy>();
        GameObject bar = pirate.transform.Find("HealthBar(Clone)").gameObject;
        Assert.False(bar.activeSelf);
        pirate.Damage(5);
        Assert.True(bar.activeSelf);
        // The fill is hp over max hp. The test expects 15 hp at the start, so one 5-damage hit
        // leaves 10 and a fill of 10/15, about 0.6667, checked to four places.
        Assert.Equal(10f / 15f, bar.transform.Find("Fill").GetComponent<Image>().fillAmount, 4);
        Run(2f);
        // The second hit at 2 seconds restarts the display time. The bar is still up 2 seconds
        // later, at 4 seconds, and is off by 5.1, about 3 seconds after the last hit.
        pirate.Damage(1);
        Run(2f);
        Assert.True(bar.activeSelf);
        Run(1.1f);
        Assert.False(bar.activeSelf);
    }

    [Fact]
    public void EnemyWithoutHealthBarPrefabLogsItsErrorAndStillTakesDamage()
    {
        Arena(w =>
        {
            Only(w, "Jetski", 1, new Vector3(0, 0, 5));
            // With no health bar prefab the enemy has logged its error by the time Arena returns.
            // Damage still lowers its hp from 5 to 3.
            Prefab(w, "Jetski").GetComponent<JetskiEnemy>().healthBarPrefab = null;
        });
        Assert.Contains("GIVE THEM HEALTHBAR", log.ToString());
        var jetski = Find<JetskiEnemy>();
        jetski.Damage(2);
        Assert.Equal(3f, jetski.hp);
    }

    [Fact]
    public void JetskiRoamsInsideTheArenaHitsWithCooldownAndDies()
    {
        Arena(w =>
        {
            Only(w, "Jetski", 1, new Vector3(0, 0, 5));
            // Zero move speed keeps the jetski on its spawn point so the player can be placed on
            // it, while its marker still roams.
            Prefab(w, "Jetski").GetComponent<JetskiEnemy>().moveSpeed = 0;
        });
        var jetski = Find<JetskiEnemy>();
        Run(0.1f);
        Assert.Single(MarkersOf(jetski));
        var targets = new HashSet<Vector3>();
        for (int i = 0; i < 8; i++)
        {
            // Each wait of one marker interval should give the jetski a new target. All eight
            // draws must stay within ±9 on x and z on the plane y = 0, and more than four must
            // differ.
            Run(jetski.markerUpdateInterval);
            Vector3 t = jetski.GetTargetPosition(null);
            targets.Add(t);
            Assert.InRange(t.x, -9f, 9f);
            Assert.InRange(t.z, -9f, 9f);
            Assert.Equal(0f, t.y, 4);
        }
        Assert.True(targets.Count > 4);

        // Standing on the jetski costs one damagePerHit from the player's 10 hp. Leaving and
        // coming back within the next 0.1 seconds costs nothing more, since the hit cooldown has
        // not run out.
        player.transform.position = jetski.transform.position;
        Run(0.05f);
        Assert.Equal(10f - jetski.damagePerHit, player.hp);
        player.transform.position = new Vector3(-5, 0, -5);
        Run(0.05f);
        player.transform.position = jetski.transform.position;
        Run(0.05f);
        Assert.Equal(10f - jetski.damagePerHit, player.hp);

        // A second hit in the frame it dies counts no second kill.
        jetski.Damage(5);
        jetski.Damage(5);
        Assert.Equal(0, wm.GetEnemiesRemaining());
        // The jetski is destroyed at the end of the frame and its marker with it, leaving one
        // PointerMovement in the scene.
        Engine.Frame();
        Assert.True(jetski == null);
        Assert.Single(FindAll<PointerMovement>());
    }

    [Fact]
    public void PirateShipAimsAtThePlayerThenItsShellLandsWhereThePlayerWas()
    {
        Arena(w => Only(w, "PirateShip", 1, new Vector3(0, 0, 5)));
        var pirate = Find<PirateShipEnemy>();
        player.transform.position = new Vector3(-4, 0, -2);
        // The pirate's marker appears between 2.9 and 3.1 seconds after the wave starts.
        Run(2.9f);
        Assert.Empty(MarkersOf(pirate));
        Run(0.2f);
        Assert.Single(MarkersOf(pirate));
        Run(0.7f);
        // The player moves before the shot, and the shell still lands on this new spot. The shell
        // rises from the cannon, and once it is fired the marker is gone.
        player.transform.position = new Vector3(3, 0, -3);
        RunUntil(() => Find<Bullet>() != null, 1f);
        AssertNear(pirate.cannon.position, Find<Bullet>().transform.position, 0.3f);
        Assert.Empty(MarkersOf(pirate));

        RunUntil(() => Find<WaterExplosionFucker>() != null, 2f);
        AssertNear(new Vector3(3, 0, -3), Find<WaterExplosionFucker>().transform.position, 0.01f);
        Run(0.1f);
        // The player still stands on the landing spot, so the splash costs 1 of the 10 hp.
        Assert.Equal(9f, player.hp);
    }

    [Fact]
    public void PufferfishStopsNearThePlayerDriftsLeftToTheArenaEdgeThenExplodesOnceAndItsWaveGoesOn()
    {
        Arena(w => Only(w, "Pufferfish", 1, new Vector3(-6, 0, 8)));
        var puffer = Find<PufferfishEnemy>();
        // Within its detection radius it stays put.
        player.transform.position = new Vector3(-6, 0, 4);
        // The pufferfish spawns at x = -6 and drifts toward lower x. With the player 4 units away,
        // it holds its x to three places for a full second.
        Run(0.6f);
        float stopped = puffer.transform.position.x;
        Run(1f);
        Assert.Equal(stopped, puffer.transform.position.x, 3);
        // Out of it, it drifts on.
        player.transform.position = new Vector3(-9, 0, 2);
        // With the player out of range, it reaches the arena edge at about x = -9.5 within 2.5
        // seconds. It keeps y = 0 and z = 8 and has not yet turned red, the colour that marks its
        // explosion.
        Run(2.5f);
        Assert.InRange(puffer.transform.position.x, -9.6f, -9.4f);
        Assert.Equal(0f, puffer.transform.position.y, 4);
        Assert.Equal(8f, puffer.transform.position.z, 3);
        Assert.NotEqual(Color.red, puffer.GetComponent<SpriteRenderer>().color);

        RunUntil(() => puffer.GetComponent<SpriteRenderer>().color.Equals(Color.red), 3f);
        // Within its explosion radius.
        player.transform.position = new Vector3(-8, 0, 6);
        // Damage that reaches it while exploding does not start a second explosion.
        puffer.Damage(5);
        // At most 1.2 seconds pass between turning red and being destroyed. The player at (-8, 0,
        // 6), 2.5 units from (-9.5, 0, 8), loses exactly one explosionDamage.
        RunUntil(() => puffer == null, 1.2f);
        Assert.Equal(10f - puffer.explosionDamage, player.hp);
        // The kill brings the count to 0 and plays the blowup sound, and the wave then goes on to
        // its boss, RaggedWhale.
        Assert.Equal(0, wm.GetEnemiesRemaining());
        Assert.Contains("[Sound] play once blowup", log.ToString());
        RunUntil(() => Find<RaggedWhale>() != null, 2.5f);
    }

    [Fact]
    public void PufferfishExplosionSparesItselfAndHurtsOthersInRadius()
    {
        Arena(w => Only(w, "Pufferfish", 2, new Vector3(0, 0, 8)));
        // Both pufferfish share one spawn point, and 2.1 seconds lets both appear. The player goes
        // to a far corner to stay out of the blast.
        Run(2.1f);
        PufferfishEnemy[] puffers = FindAll<PufferfishEnemy>();
        Assert.Equal(2, puffers.Length);
        player.transform.position = new Vector3(-9, 0, -9);
        // One point of damage sets off puffers[0], which turns red within 0.5 seconds. Until the
        // blast lands, puffers[1] keeps its 1 hp.
        puffers[0].Damage(1);
        Run(0.5f);
        Assert.Equal(Color.red, puffers[0].GetComponent<SpriteRenderer>().color);
        Assert.Equal(1f, puffers[1].hp);
        // By 1.1 seconds after the hit, the exploding fish is gone and its blast has taken
        // explosionDamage from the other fish. The distant player still has 10 hp.
        Run(0.6f);
        Assert.True(puffers[0] == null);
        Assert.Equal(1f - puffers[0].explosionDamage, puffers[1].hp);
        Assert.Equal(10f, player.hp);
    }

    [Fact]
    public void RaggedWhaleMovesItsMarkersAndDropsAShellOnEach()
    {
        // Matching no prefab named none empties the first wave, so the wave manager goes straight
        // to its boss, the whale.
        Arena(w => Only(w, "none", 0, new Vector3(0, 0, 5)));
        var whale = Find<RaggedWhale>();
        Run(0.1f);
        PointerMovement[] markers = MarkersOf(whale);
        // The whale owns numberOfMarkers markers and gives each its own target within ±9 on x and
        // z.
        Assert.Equal(whale.numberOfMarkers, markers.Length);
        foreach (PointerMovement m in markers)
        {
            Vector3 t = whale.GetTargetPosition(m);
            Assert.InRange(t.x, -9f, 9f);
            Assert.InRange(t.z, -9f, 9f);
        }
        // A marker must close at least 3 units on its target in one second, or end within 0.5 of
        // it if it started nearer than 3.5.
        float away = Vector3.Distance(whale.GetTargetPosition(markers[0]), markers[0].transform.position);
        Run(1f);
        Assert.True(Vector3.Distance(whale.GetTargetPosition(markers[0]), markers[0].transform.position) < System.Math.Max(away - 3f, 0.5f));

        // Each marker first gets a rising shell of 0 damage and then a falling one of 1 damage,
        // one of each per marker.
        RunUntil(() => FindAll<Bullet>().Length == whale.numberOfMarkers, 3f);
        Assert.All(FindAll<Bullet>(), b => Assert.Equal(0f, b.damage));
        RunUntil(() => FindAll<Bullet>().Any(b => b.damage == 1f), 2f);
        Assert.Equal(whale.numberOfMarkers, FindAll<Bullet>().Count(b => b.damage == 1f));
        // Marker positions are read once the falling shells exist. The test expects every splash
        // within 0.01 of one of them, so the markers hold still from then on.
        List<Vector3> spots = markers.Select(m => m.transform.position).ToList();
        var landed = new List<Vector3>();
        RunUntil(() =>
        {
            // Splashes are gathered every frame, so the same one is added many times. Distinct
            // counts each spot once until every marker's spot has been seen.
            landed.AddRange(FindAll<WaterExplosionFucker>().Select(h => h.transform.position));
            return landed.Distinct().Count() >= whale.numberOfMarkers;
        }, 3f);
        Assert.All(landed, p => Assert.Contains(spots, s => Vector3.Distance(s, p) < 0.01f));
    }

    [Fact]
    public void SteamshipAlternatesCannonsAndDropsOnWhereThePlayerStood()
    {
        Arena(w =>
        {
            Only(w, "none", 0, new Vector3(0, 0, 5));
            // The Steamship becomes the first wave's boss and appears at once, since the wave has
            // no enemies.
            w.normalModeWaves[0].bossPrefab = Prefab(w, "Steamship");
        });
        var ship = Find<SteamshipEnemy>();
        var start = new Vector3(-4, 0, -4);
        player.transform.position = start;
        Run(0.2f);
        // The steamship's marker is the only one with no owner, and it sits on the player at 0.3
        // alpha.
        PointerMovement faint = FindAll<PointerMovement>().Single(p => p.owner == null);
        AssertNear(start, faint.transform.position, 0.01f);
        Assert.Equal(0.3f, faint.GetComponent<SpriteRenderer>().color.a);

        // About 2.1 seconds in, the marker still tracks the player's new position. The first
        // rising shell comes from the left cannon, within 0.5, with 0 damage.
        Run(1.9f);
        player.transform.position = new Vector3(4, 0, -4);
        Run(0.1f);
        AssertNear(player.transform.position, faint.transform.position, 0.01f);
        RunUntil(() => Find<Bullet>() != null, 1.5f);
        Bullet rising = Find<Bullet>();
        AssertNear(ship.leftCannon.position, rising.transform.position, 0.5f);
        Assert.Equal(0f, rising.damage);

        // The falling shell lands on start, where the player stood before moving, so the player at
        // (4, 0, -4) keeps 10 hp.
        RunUntil(() => FindAll<Bullet>().Any(b => b.damage == 1f), 1.5f);
        RunUntil(() => Find<WaterExplosionFucker>() != null, 2f);
        AssertNear(start, Find<WaterExplosionFucker>().transform.position, 0.01f);
        Assert.Equal(10f, player.hp);

        // The next rising shell comes from the right cannon, so the cannons take turns.
        RunUntil(() => FindAll<Bullet>().Any(b => b.damage == 0f), 4f);
        AssertNear(ship.rightCannon.position, FindAll<Bullet>().First(b => b.damage == 0f).transform.position, 0.5f);
    }

    [Fact]
    public void ArenaPutsTargetLayerObjectsBackOnItsBorderAndStopsThem()
    {
        Arena(waves: false);
        var body = player.GetComponent<Rigidbody>();
        // The player starts 5 units beyond the x border, moving outward at 5 units per second.
        player.transform.position = new Vector3(15, 0, 2);
        body.velocity = new Vector3(5, 0, 0);
        Run(0.05f);
        // One step later it is back at the border, x between 9.9 and 10, with z kept at 2.
        Assert.InRange(player.transform.position.x, 9.9f, 10f);
        Assert.Equal(2f, player.transform.position.z, 2);

        // A new GameObject is on the default layer, and this crate stays at z = 15, so objects off
        // the arena's target layer are left alone.
        var other = new GameObject("Crate");
        other.AddComponent<BoxCollider>();
        other.AddComponent<Rigidbody>();
        other.transform.SetParent(player.transform.parent);
        Run(0.05f);
        other.transform.position = new Vector3(0, 0, 15);
        Run(0.05f);
        Assert.Equal(15f, other.transform.position.z, 3);
    }
}
