/*
 * Builds a vertical ladder of brick prefabs from this transform up to ladderEndPos. Start picks
 * the prefab by theme and fixes the brick count. InitLadderGrown places every brick at once,
 * already grown. GrowLadder places bricks one at a time, playing the sound and waiting for each
 * brick to finish growing before the next.
 */
using System.Collections;
using UnityEngine;

public class VineLadderPortal : MonoBehaviourExtend
{
    public StageTheme ladderTheme;
    public Transform ladderEndPos;

    GameObject ladderPrefab;
    LadderBrick[] ladders;

    int ladderCount;

    private void Start()
    {
        // Example: with ladderBrickHeight 1 and an end 3.2 above, the count is floor(3.2) + 1 = 4;
        // without ladderEndPos, it is 0.
        ladderCount = ladderEndPos ? Mathf.FloorToInt((ladderEndPos.position.y - transform.position.y) / ladderBrickHeight) + 1 : 0;

        // Any other theme leaves ladderPrefab null, and the coroutines below keep waiting.
        switch (ladderTheme)
        {
            case StageTheme.mountain:
                ladderPrefab = Prefabs.ladder_vine;
                break;
            case StageTheme.halloween:
                ladderPrefab = Prefabs.ladder_vine_hw;
                break;
            case StageTheme.underground:
                ladderPrefab = Prefabs.ladder_vine_under;
                break;
        }
    }

    public IEnumerator InitLadderGrown()
    {
        // Waits for Start to choose the prefab, in case the coroutine starts first.
        yield return new WaitWhile(() => ladderPrefab == null);
        if (ladderPrefab)
        {
            Vector3 ladderPos = transform.position;
            ladders = new LadderBrick[ladderCount];
            for (int i = 0; i < ladderCount; i++)
            {
                GameObject ladder = InstantiateWithParent(ladderPrefab, ladderPos, transform, ladderPrefab.name);
                LadderBrick ladderBrick = ladder.GetComponent<LadderBrick>();
                BoxCollider2D ladderBc = ladder.GetComponent<BoxCollider2D>();
                ladderBrick.startGrown = true;
                // Each brick is stacked by its collider height, not by ladderBrickHeight.
                ladderPos = new Vector3(ladderPos.x, ladderPos.y + ladderBc.size.y, ladderPos.z);
                ladders[i] = ladderBrick;
            }
        }
    }

    public IEnumerator GrowLadder()
    {
        yield return new WaitWhile(() => ladderPrefab == null);
        if (ladderPrefab)
        {
            Vector3 ladderPos = transform.position;
            ladders = new LadderBrick[ladderCount];
            SoundMngr.PlaySingle(Sounds.vineladder, 1f);
            for (int i = 0; i < ladderCount; i++)
            {
                GameObject ladder = InstantiateWithParent(ladderPrefab, ladderPos, transform, ladderPrefab.name);
                LadderBrick ladderBrick = ladder.GetComponent<LadderBrick>();
                BoxCollider2D ladderBc = ladder.GetComponent<BoxCollider2D>();
                ladderPos = new Vector3(ladderPos.x, ladderPos.y + ladderBc.size.y, ladderPos.z);
                ladders[i] = ladderBrick;

                // The next brick is placed only after this one reports GrowEnded.
                yield return new WaitWhile(() => !ladderBrick.GrowEnded);
            }
        }
    }
}
