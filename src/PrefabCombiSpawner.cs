/*
 * Fires a group of child spawners once, when the player first comes within range. Start gathers
 * the direct children whose Spawner is not set to instantiate on load. Update checks the distance
 * each frame until it calls GoSpawn on all of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabCombiSpawner : MonoBehaviourExtend
{
    public Vector2 spawnDistance;

    List<Spawner> spawners;
    bool spawned;

    private void Start()
    {
        spawners = new List<Spawner>();
        foreach (Transform t in transform)
        {
            if (t.HasComponent<Spawner>())
            {
                Spawner s = t.GetComponent<Spawner>();
                if (!s.instantiateOnLoad)
                    spawners.Add(s);
            }
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (spawners.Count > 0 && !spawned)
        {
            // Each axis is checked on its own, and 0 switches that axis off: with spawnDistance
            // (10, 0), the group fires when the player is within 10 units in x at any height.
            bool isTime =
                (Mathf.Abs(transform.position.x - Player.Position.x) < spawnDistance.x || spawnDistance.x == 0) &&
                (Mathf.Abs(transform.position.y - Player.Position.y) < spawnDistance.y || spawnDistance.y == 0);

            if (isTime)
            {
                // The flag is set before spawning, so the group fires once.
                spawned = true;
                SpawnChildren();
            }
        }
    }

    void SpawnChildren()
    {
        foreach(Spawner s in spawners)
        {
            s.GoSpawn();
        }
    }
}
