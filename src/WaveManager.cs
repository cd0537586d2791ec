/*
 * Runs the enemy waves of a match, in one of two modes chosen by a saved preference: a fixed list
 * of waves that ends by loading the victory scene, or an endless loop of waves generated from a
 * base wave and scaled by wave number. Each wave runs in order: SpawnWaveEnemies spawns enemies up
 * to a concurrency cap, the mode coroutine waits for enemiesAlive to reach zero, then an optional
 * boss runs until isBossSpawned is cleared. Both counters change through OnDeath callbacks
 * subscribed at spawn time. A separate coroutine drops timed buff pickups at random spawn points,
 * except while a boss is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class WaveManager : MonoBehaviour
{
    /// <summary>
    /// maxCount caps how many of this type may exist in the scene at once and also adds to the
    /// wave's total spawn count.
    /// </summary>
    [System.Serializable]
    public class EnemyType
    {
        public GameObject enemyPrefab;
        public int maxCount;
        public float healthMultiplier = 1f;
        public float damageMultiplier = 1f;
    }

    [System.Serializable]
    public class Wave
    {
        public List<EnemyType> enemies;
        public GameObject bossPrefab;
        public float timeBetweenSpawns = 2f;
        public int maxEnemiesAtOnce = 5;
    }

    [Header("Mode Settings")]
    public List<Wave> normalModeWaves;
    public Wave endlessModeBaseWave;
    public float timeBetweenWaves = 5f;
    [Header("Endless Mode Settings")]
    public float enemyIncreasePerWave = 0.1f;
    public float bossHealthIncreasePerWave = 0.2f;
    public float enemyDamageIncreasePerWave = 0.05f;
    public int wavesPerBoss = 5;

    [Header("Spawn Settings")]
    public Transform[] spawnPoints;

    [Header("Audio")]
    public AudioClip bossMusic;
    public AudioClip normalMusic;

    [Header("Buff Objects")]
    public List<BuffObject> buffObjectPrefabs;
    public float minTimeBetweenBuffs = 10f;
    public float maxTimeBetweenBuffs = 30f;

    private bool isEndlessMode;
    /// <summary>
    /// Zero-based index into normalModeWaves, used only in normal mode.
    /// </summary>
    private int currentWaveIndex;
    /// <summary>
    /// Endless wave counter, incremented before each wave is generated, so the first wave is 1.
    /// </summary>
    private int currentWaveNumber;
    /// <summary>
    /// Raised in SpawnEnemy and lowered by OnEnemyDeath; a wave only ends when it is back to zero.
    /// </summary>
    private int enemiesAlive;
    private int totalEnemiesSpawned;
    private bool isSpawning;
    /// <summary>
    /// Cleared by OnBossDeath; gates the waits after a boss and blocks buff spawning.
    /// </summary>
    private bool isBossSpawned;
    private MusicSoundSync musicManager;
    private PlayerMovement player;

    void Start()
    {
        // A missing key or any value other than "Endless" selects normal mode.
        isEndlessMode = PlayerPrefs.GetString("GameMode", "Normal") == "Endless";
        musicManager = FindObjectOfType<MusicSoundSync>();
        player = FindObjectOfType<PlayerMovement>();

        if (isEndlessMode)
        {
            StartCoroutine(StartEndlessMode());
        }
        else
        {
            StartCoroutine(StartNormalMode());
        }

        // Runs alongside the wave coroutine for the life of this object.
        StartCoroutine(SpawnBuffObjects());
    }

    IEnumerator StartNormalMode()
    {
        while (currentWaveIndex < normalModeWaves.Count)
        {
            yield return StartCoroutine(SpawnWaveEnemies(normalModeWaves[currentWaveIndex]));

            // SpawnWaveEnemies has already returned after the last spawn, so this waits for the
            // remaining kills.
            while (enemiesAlive > 0)
            {
                yield return null;
            }

            if (!isBossSpawned && normalModeWaves[currentWaveIndex].bossPrefab != null)
            {
                PlayBossMusic();
                yield return StartCoroutine(SpawnBoss(normalModeWaves[currentWaveIndex]));
            }

            // Passes at once when the wave had no boss.
            while (isBossSpawned)
            {
                yield return null;
            }

            PlayNormalMusic();
            yield return new WaitForSeconds(timeBetweenWaves);
            currentWaveIndex++;
            totalEnemiesSpawned = 0;
        }

        // Victory scene
        SceneManager.LoadScene("You Win");
    }

    IEnumerator StartEndlessMode()
    {
        while (true)
        {
            currentWaveNumber++;
            // Wave 3 with a base maxCount of 10 and an increase of 0.1 gives 13 of that enemy.
            Wave currentWave = GenerateWave();

            yield return StartCoroutine(SpawnWaveEnemies(currentWave));

            while (enemiesAlive > 0)
            {
                yield return null;
            }

            // Boss every wavesPerBoss waves, e.g. waves 5, 10, 15 with the default of 5, when the
            // base wave has a boss prefab; a value of zero would divide by zero here.
            if (currentWaveNumber % wavesPerBoss == 0 && currentWave.bossPrefab != null)
            {
                PlayBossMusic();
                yield return StartCoroutine(SpawnBoss(currentWave));
                while (isBossSpawned)
                {
                    yield return null;
                }
                PlayNormalMusic();
            }

            yield return new WaitForSeconds(timeBetweenWaves);

            if (player != null)
            {
                player.Damage(-10); // Health reward
            }

            DisplayWaveCompletionMessage(currentWaveNumber);
        }
    }

    /// <summary>
    /// Builds a scaled copy of endlessModeBaseWave: counts and health grow by enemyIncreasePerWave
    /// per wave and damage by enemyDamageIncreasePerWave, e.g. wave 3 gives a health factor of 1.3
    /// and a damage factor of 1.15 with the defaults.
    /// </summary>
    Wave GenerateWave()
    {
        Wave generatedWave = new Wave();
        generatedWave.enemies = new List<EnemyType>();

        foreach (var baseEnemy in endlessModeBaseWave.enemies)
        {
            EnemyType newEnemy = new EnemyType
            {
                enemyPrefab = baseEnemy.enemyPrefab,
                maxCount = Mathf.RoundToInt(baseEnemy.maxCount * (1 + enemyIncreasePerWave * currentWaveNumber)),
                healthMultiplier = baseEnemy.healthMultiplier * (1 + enemyIncreasePerWave * currentWaveNumber),
                damageMultiplier = baseEnemy.damageMultiplier * (1 + enemyDamageIncreasePerWave * currentWaveNumber)
            };
            generatedWave.enemies.Add(newEnemy);
        }

        generatedWave.bossPrefab = endlessModeBaseWave.bossPrefab;
        // The interval drops by 0.1 s per wave down to 0.5 s, so a 2 s base reaches 1 s at wave 10
        // and 0.5 s from wave 15.
        generatedWave.timeBetweenSpawns = Mathf.Max(0.5f, endlessModeBaseWave.timeBetweenSpawns - 0.1f * currentWaveNumber);
        // Integer division adds one concurrent slot every five waves: waves 1–4 add 0, wave 5 adds
        // 1.
        generatedWave.maxEnemiesAtOnce = endlessModeBaseWave.maxEnemiesAtOnce + currentWaveNumber / 5;

        return generatedWave;
    }

    IEnumerator SpawnWaveEnemies(Wave wave)
    {
        isSpawning = true;
        totalEnemiesSpawned = 0;

        // The target is the sum of maxCount, e.g. types of 13 and 7 give 20 spawns.
        while (totalEnemiesSpawned < GetTotalEnemiesInWave(wave))
        {
            // At the cap it polls every frame until deaths free a slot.
            if (enemiesAlive < wave.maxEnemiesAtOnce)
            {
                SpawnEnemy(wave);
                yield return new WaitForSeconds(wave.timeBetweenSpawns);
            }
            else
            {
                yield return null;
            }
        }
        isSpawning = false;
    }

    void SpawnEnemy(Wave wave)
    {
        // Null when every type has reached its cap; nothing is counted and the loop tries again
        // after the wait.
        EnemyType enemyType = ChooseEnemyToSpawn(wave);
        if (enemyType != null)
        {
            Vector3 spawnPosition = spawnPoints[Random.Range(0, spawnPoints.Length)].position;
            GameObject enemy = Instantiate(enemyType.enemyPrefab);
            enemy.transform.position = spawnPosition;

            // The position is set before parenting, and SetParent keeps the world position by
            // default, so only scale and rotation become local to the Arena child.
            Transform arenaTransform = transform.Find("Arena");
            enemy.transform.SetParent(arenaTransform);
            enemy.transform.localScale = new Vector3(0.025f, 0.075f, 0.05f);
            enemy.transform.Rotate(445f, 0f, 0f);

            if (enemy.TryGetComponent(out ICanBeDamaged enemyHealth))
            {
                // Scaled after instantiation so each copy starts with its prefab's hp times the
                // wave multiplier.
                enemyHealth.hp *= enemyType.healthMultiplier;
                enemyHealth.OnDeath += OnEnemyDeath;
            }

            if (enemy.TryGetComponent(out IEnemyAttack enemyAttack))
            {
                enemyAttack.SetDamageMultiplier(enemyType.damageMultiplier);
            }

            enemiesAlive++;
            totalEnemiesSpawned++;
        }
    }

    EnemyType ChooseEnemyToSpawn(Wave wave)
    {
        // Availability comes from live objects in the scene, not from spawns so far, so a kill
        // makes room for another of that type.
        List<EnemyType> availableEnemies = wave.enemies.FindAll(e => GetSpawnedCount(e.enemyPrefab) < e.maxCount);
        return availableEnemies.Count > 0 ? availableEnemies[Random.Range(0, availableEnemies.Count)] : null;
    }

    int GetSpawnedCount(GameObject enemyPrefab)
    {
        // Counts every loaded active object whose component has the same class as the prefab's
        // ICanBeDamaged component.
        return FindObjectsOfType(enemyPrefab.GetComponent<ICanBeDamaged>().GetType()).Length;
    }

    int GetTotalEnemiesInWave(Wave wave)
    {
        int total = 0;
        foreach (var enemy in wave.enemies)
        {
            total += enemy.maxCount;
        }
        return total;
    }

    /// <summary>
    /// Placed and oriented the same way as a regular enemy; in endless mode wave 10 with the
    /// default 0.2 gives the boss three times its prefab hp.
    /// </summary>
    IEnumerator SpawnBoss(Wave wave)
    {
        isBossSpawned = true;
        Vector3 bossSpawnPosition = spawnPoints[Random.Range(0, spawnPoints.Length)].position;
        GameObject boss = Instantiate(wave.bossPrefab);
        boss.transform.position = bossSpawnPosition;

        Transform arenaTransform = transform.Find("Arena");
        boss.transform.SetParent(arenaTransform);
        boss.transform.localScale = new Vector3(0.025f, 0.075f, 0.05f);
        boss.transform.Rotate(445f, 0f, 0f);

        if (boss.TryGetComponent(out ICanBeDamaged bossHealth))
        {
            if (isEndlessMode)
            {
                bossHealth.hp *= 1 + bossHealthIncreasePerWave * currentWaveNumber;
            }
            bossHealth.OnDeath += OnBossDeath;
        }

        if (boss.TryGetComponent(out IEnemyAttack bossAttack))
        {
            if (isEndlessMode)
            {
                // Normal mode leaves the boss's damage multiplier at whatever the prefab holds.
                bossAttack.SetDamageMultiplier(1 + enemyDamageIncreasePerWave * currentWaveNumber);
            }
        }

        // One frame of delay; the boss is already in the scene when the caller resumes.
        yield return null;
    }

    void OnEnemyDeath()
    {
        enemiesAlive--;
    }

    /// <summary>
    /// Also restores normal music right away; endless mode calls PlayNormalMusic again once its
    /// wait loop ends.
    /// </summary>
    void OnBossDeath()
    {
        isBossSpawned = false;
        PlayNormalMusic();
    }

    void PlayBossMusic()
    {
        if (musicManager != null && bossMusic != null) musicManager.PlayMusic(bossMusic);
    }

    void PlayNormalMusic()
    {
        if (musicManager != null && normalMusic != null) musicManager.PlayMusic(normalMusic);
    }

    void DisplayWaveCompletionMessage(int waveNumber)
    {
        Debug.Log($"Wave {waveNumber} completed!");
    }

    IEnumerator SpawnBuffObjects()
    {
        while (true)
        {
            // Float overload, so both limits can be drawn.
            float waitTime = Random.Range(minTimeBetweenBuffs, maxTimeBetweenBuffs);
            yield return new WaitForSeconds(waitTime);

            // The count check here is what lets SpawnRandomBuff index the list without its own
            // check.
            if (buffObjectPrefabs.Count > 0 && !isBossSpawned)
            {
                SpawnRandomBuff();
            }
        }
    }

    void SpawnRandomBuff()
    {
        if (spawnPoints.Length == 0)
        {
            return;
        }

        int randomBuffIndex = Random.Range(0, buffObjectPrefabs.Count);
        int randomSpawnPointIndex = Random.Range(0, spawnPoints.Length);

        Vector3 spawnPosition = spawnPoints[randomSpawnPointIndex].position;
        GameObject buffObject = Instantiate(buffObjectPrefabs[randomBuffIndex].gameObject, spawnPosition, Quaternion.identity);

        buffObject.transform.SetParent(transform.Find("Arena"));

        buffObject.transform.localScale = new Vector3(0.025f, 0.075f, 0.05f);
        buffObject.transform.Rotate(445f, 0f, 0f);

        // Each buff gets its own 10 second timer.
        StartCoroutine(DestroyBuffAfterDelay(buffObject));
    }

    IEnumerator DestroyBuffAfterDelay(GameObject buffObject)
    {
        yield return new WaitForSeconds(10f);
        // The object may already have been destroyed elsewhere, in which case Unity's null
        // comparison skips it.
        if (buffObject != null)
        {
            Destroy(buffObject);
        }
    }

    private void OnDestroy()
    {
        PlayNormalMusic();
    }

    /// <summary>
    /// Normal mode reports the index as a one-based number to match the endless counter.
    /// </summary>
    public int GetCurrentWave() { return isEndlessMode ? currentWaveNumber : currentWaveIndex + 1; }
    public bool IsEndlessMode() { return isEndlessMode; }
    public int GetEnemiesRemaining() { return enemiesAlive; }
}
