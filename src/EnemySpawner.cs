using UnityEngine;

/// <summary>
/// Spawns its enemy, and again some time after it is gone unless the enemy said not to. Spawners
/// under a common parent form a group that shares the parent's position.
/// </summary>
public class EnemySpawner : MonoBehaviourExtend {
    public GameObject enemyPrefab;
    public bool isGroupSpawn;
    public float respawnTime = 3f;

    EnemyContoller spawned;
    float respawnTimer;

    public bool IsGroupSpawn { get { return isGroupSpawn; } }
    public Vector3 GroupSpawnerPos { get { return transform.parent.position; } }
    public bool DontRespawn { get; set; }

    void Update() {
        if (spawned || DontRespawn || StageMngr.FreezingOthers)
            return;
        respawnTimer -= Time.deltaTime;
        if (respawnTimer <= 0f) {
            spawned = InstantiateWithParent(enemyPrefab, transform.position, "Enemies", enemyPrefab.name).GetComponent<EnemyContoller>();
            spawned.MySpawner = this;
            respawnTimer = respawnTime;
        }
    }
}
