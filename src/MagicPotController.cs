/*
 * Spawns enemies from a pot while the player is horizontally within spawnDistance, up to an
 * optional cap. Update starts one StartSpawnEnemy coroutine at a time and counts down spawnTimer,
 * which the coroutine waits on between spawns. Each spawned EnemyContoller gets a back-reference
 * to this pot, a launch force and destroy settings. Spawned enemies that touch the pot's trigger
 * are destroyed, and SpawnedEnemyKilled frees a slot under the cap.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MagicPotController : MonoBehaviourExtend
{
	public Transform spawnPos;
	public Vector2 spawnForce;
	public SpawnDirection spawnDirection;
	public float spawnDistance;
	public int spawnMaxCount;
	int spawnCount;
	public float spawnInterval;
	float spawnTimer;
	public Vector2 enemyDestroyDistance;

	public MagicPotCanSpawnEnemy[] canSpawnList;
	GameObject[] spawnObjList;

	bool spawnStart;
	bool playerApproached;

	Vector2 spawnTo;

	Animator anim;

	public enum SpawnDirection { right, left, random }

	void Start()
    {
		anim = GetComponent<Animator>();
		anim.SetAnimFreezing(false);
		// The prefab table matches canSpawnList index for index; an entry whose Prefabs lookup
		// yields nothing stays null.
		spawnObjList = new GameObject[canSpawnList.Length];
		if (spawnObjList.Length > 0)
		{
			for (int i = 0; i < spawnObjList.Length; i++)
			{
				GameObject spawnObj = Prefabs[canSpawnList[i].ToString()] as GameObject;
				if (spawnObj)
				{
					spawnObjList[i] = spawnObj;
				}
			}
		}
	}

	void Update()
	{
		float xDist = transform.position.x - Player.transform.position.x;
		playerApproached = Mathf.Abs(xDist) <= spawnDistance;
		if (!spawnStart)
		{
			if (playerApproached)
			{
				if (spawnObjList.Length > 0)
				{
					// A spawnMaxCount of 0 means no cap; with a cap of 3 and 3 enemies alive,
					// nothing starts until SpawnedEnemyKilled lowers the count.
					if (spawnMaxCount == 0 || spawnCount < spawnMaxCount)
					{
						spawnStart = true;
						StartCoroutine(StartSpawnEnemy());
					}
				}
			}
		}
		if (spawnStart)
		{
			// The coroutine's wait between spawns ends only when this countdown reaches zero; with
			// a spawnInterval of 0 or less the countdown is skipped, and the timer is already not
			// above zero.
			if (spawnInterval > 0)
				spawnTimer -= Time.deltaTime;
		}
	}

	IEnumerator StartSpawnEnemy()
	{
		// Runs until the player leaves range or the cap is reached, then clears spawnStart so
		// Update can start a new run.
		while (playerApproached)
		{
			int randomIdx = UnityEngine.Random.Range(0, spawnObjList.Length);
			SpawnDirection direction = spawnDirection;
			if (direction == SpawnDirection.random)
			{
				direction = UnityEngine.Random.Range(0f, 1f) > 0.5 ? SpawnDirection.right : SpawnDirection.left;
			}
			// The horizontal force sign follows the direction: a spawnForce of (3, 5) sent left
			// becomes (-3, 5).
			spawnTo = direction == SpawnDirection.right ? Vector2.right : Vector2.left;
			GameObject spawnObj = InstantiateWithParent(spawnObjList[randomIdx]
				, spawnPos.position, spawnObjList[randomIdx].name.GetPrefix(), spawnObjList[randomIdx].name);
			EnemyContoller enemy = null;
			if (spawnObj.HasComponent<EnemyContoller>())
			{
				enemy = spawnObj.GetComponent<EnemyContoller>();
			}
			else if (spawnObj.HasComponentInChildren<EnemyContoller>())
			{
				enemy = spawnObj.GetComponentInChildren<EnemyContoller>();
			}
			if (enemy)
			{
				enemy.myMagicPot = this;
				enemy.FromMagicPot = true;
				enemy.MagicPotSpawnForce = new Vector2(spawnForce.x * spawnTo.x, spawnForce.y);
				enemy.destroyDistance = enemyDestroyDistance;
				enemy.destroyState = EnemyState.move;
			}
			
			spawnCount++;
			spawnTimer = spawnInterval;
			yield return new WaitWhile(() => { return spawnTimer > 0; });
			if (spawnMaxCount > 0 && spawnCount >= spawnMaxCount)
			{
				break;
			}
		}
		spawnStart = false;
		yield return StageMngr._sync("other");
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		// Only solid enemy colliders marked FromMagicPot are removed, so the pot's own spawns
		// vanish when they return to it and other enemies pass.
		if (collider.tag.ToLower() == "enemy" && !collider.isTrigger
			&& collider.transform.HasComponent<EnemyContoller>()
			&& collider.GetComponent<EnemyContoller>().FromMagicPot)
		{
			Destroy(collider.gameObject);
		}
	}

	public void SpawnedEnemyKilled()
	{
		spawnCount--;
	}
}
