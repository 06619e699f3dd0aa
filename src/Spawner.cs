/*
 * Spawns one prefab at its own position under a named parent, then destroys itself once the
 * spawned object exists and is active. Awake clears the preview sprite, and OnValidate flags
 * inspector edits for SpawnerInEditor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviourExtend {
    public GameObject spawnPrefab;
    public bool instantiateOnLoad;
    public StageTheme theme;

    SpriteRenderer sprd;
    GameObject spawnedObj;

    [HideInInspector] public bool valueChanged;

    void Awake() {
        sprd = GetComponent<SpriteRenderer>();
        sprd.sprite = null;
        if (instantiateOnLoad) {
            GoSpawn();
        }
    }

    public void GoSpawn() {
        // The parent name is the prefab's SetParentInEditor.parentName when it has that component,
        // else the GetPrefix result of its name. A name with an empty prefix goes under "Others".
        if (spawnPrefab.name.GetPrefix() != string.Empty) {
            if (spawnPrefab.HasComponent<SetParentInEditor>()) {
                string parentStr = spawnPrefab.GetComponent<SetParentInEditor>().parentName;
                spawnedObj = InstantiateWithParent(spawnPrefab, transform.position, parentStr, spawnPrefab.name);
            }
            else {
                spawnedObj = InstantiateWithParent(spawnPrefab, transform.position, spawnPrefab.name.GetPrefix(), spawnPrefab.name);
            }
        }
        else {
            spawnedObj = InstantiateWithParent(spawnPrefab, transform.position, "Others", spawnPrefab.name);
        }
        if (spawnedObj.HasComponent<StageEndingStone>()) {
            spawnedObj.GetComponent<StageEndingStone>().stoneTheme = theme;
        }
        StartCoroutine(DestroySpawner());
    }

    IEnumerator DestroySpawner() {
        // Waits until the spawned object exists and is active before destroying the spawner's
        // GameObject.
        yield return new WaitWhile(() => spawnedObj == null);
        yield return new WaitWhile(() => spawnedObj.activeSelf is false);
        Destroy(gameObject);
    }

    void OnValidate() {
        valueChanged = true;
    }
}
