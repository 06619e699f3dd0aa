/*
 * Runs in the editor beside a Spawner and copies the chosen prefab's sprite and sorting settings
 * onto the spawner's renderer as a preview. preSpawnerPrefab records the last prefab applied, so
 * Update reapplies only when the inspector flag is set and the prefab reference has changed.
 */
using UnityEngine;

[RequireComponent(typeof(Spawner))]
[ExecuteInEditMode]
public class SpawnerInEditor : MonoBehaviourExtend {
    Spawner spawner;
    SpriteRenderer spawnerSprd;
    GameObject preSpawnerPrefab;

    // Use this for initialization
    void Start() {
        spawner = GetComponent<Spawner>();
        spawnerSprd = spawner.GetComponent<SpriteRenderer>();
        preSpawnerPrefab = spawner.spawnPrefab;

        // In play Spawner.Awake has cleared the preview, so it is not put back.
        if (!Application.isPlaying && spawner.spawnPrefab != null) {
            ApplyPrefabInfo();
        }
    }

    void Update() {
        if (spawner.valueChanged) {
            if (!Application.isPlaying && spawner.spawnPrefab) {
                if (preSpawnerPrefab != spawner.spawnPrefab) {
                    ApplyPrefabInfo();
                }
            }
            // The flag is cleared even in play mode or with no prefab set, so each inspector edit
            // is checked only once.
            spawner.valueChanged = false;
        }
    }

    void ApplyPrefabInfo() {
        SpriteRenderer prefabSprd = spawner.spawnPrefab.GetComponent<SpriteRenderer>();
        spawnerSprd.sprite = prefabSprd.sprite;
        spawnerSprd.sortingLayerName = prefabSprd.sortingLayerName;
        spawnerSprd.sortingOrder = prefabSprd.sortingOrder;
        preSpawnerPrefab = spawner.spawnPrefab;
    }
}
