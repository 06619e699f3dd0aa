using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// TITLE매니저
/// 
/// 타이틀 연출 관리
/// 
/// </summary>
public class TitleManager : MonoBehaviourExtend {

    #region PUBLIC
    // TITLE 캐릭터 
    public Transform witch;
    // TOUCH BUTTON
    public Transform btnTouch;

    // titleLettr등장 속도
    public float letterSpeed;
    // titleLetter 회전 속도
    public float letterRotateSpeed;
    // titleLetter 출현 위치 Y
    public float letterStartPosY;

    // titleLetter 시작까지 딜레이 
    public float forestDelay;
    public float andDelay;
    public float rDelay;
    public float eDelay;
    public float dDelay;
    public float yDelay;

    // TitleLetter 
    public Transform letterR;
    public Transform letterE;
    public Transform letterD;
    public Transform letterY;
    public Transform letterAnd;
    public Transform letterForest;
    // TitleLetter 도착 위치
    public Transform letterTargetPosR;
    public Transform letterTargetPosE;
    public Transform letterTargetPosD;
    public Transform letterTargetPosY;
    public Transform letterTargetPosAnd;
    public Transform letterTargetPosForest;

    // 캐릭터 출발 지점 idx
    public int movePointIdxForWitch;

    // 캐릭터 이동 포인트
    public PlayerMovePoint[] redyMovePos;

    #endregion

    #region PRIVATE
    private WitchController withchController;
    #endregion

    /// <summary>
    /// Each letter starts straight above its target at letterStartPosY, so DropLetter only needs to
    /// move it down; its x and z are kept.
    /// </summary>
    private void Awake () {
        //스타트 포지션
        letterR.transform.position = new Vector3(letterTargetPosR.position.x, letterStartPosY, letterR.position.z);
        letterE.transform.position = new Vector3(letterTargetPosE.position.x, letterStartPosY, letterE.position.z);
        letterD.transform.position = new Vector3(letterTargetPosD.position.x, letterStartPosY, letterD.position.z);
        letterY.transform.position = new Vector3(letterTargetPosY.position.x, letterStartPosY, letterY.position.z);
        letterAnd.transform.position = new Vector3(letterTargetPosAnd.position.x, letterStartPosY, letterAnd.position.z);
        letterForest.transform.position = new Vector3(letterTargetPosForest.position.x, letterStartPosY, letterForest.position.z);
    }

    // Use this for initialization
    void Start () {
        // 현재 타이틀
        GameMngr.playerIn = WhereIsPlayer.title;
        
        withchController = witch.GetComponent<WitchController>();

        // The title sequence runs as one coroutine: letters drop first, then the character walks
        // the move points.
        StartCoroutine(PlayTitleAnimation());
	}
	
    private IEnumerator PlayTitleAnimation() {
        yield return StartCoroutine(DropLetters());

        #region 캐릭터 이동
        // Every point is waited on in order; the witch is started only after the point whose index
        // equals movePointIdxForWitch, so an index outside the array never starts her.
        for (int i=0; i < redyMovePos.Length; i++) {
            //캐릭터속도 변경
            TitlePlayer.SetMoveSpeed = redyMovePos[i].speed;
            // On the last point the loop waits for the jump (goCustomJump, or isOnJumpTrigger while
            // the jump lasts) rather than for arrival, then raises the speed to 10 so the run-off is
            // faster than any set speed.
            TitlePlayer.GoMoveTo(redyMovePos[i].transform.position, true);

            if (i == redyMovePos.Length - 1) {
                // 점프 한 번 뛰기
                // goCustomJump lasts one frame only; isOnJumpTrigger holds until the landing.
                yield return new WaitUntil(() => TitlePlayer.goCustomJump || TitlePlayer.isOnJumpTrigger);
                
                // 마지막 TitlePlayer 움직임속도 증가
                TitlePlayer.SetMoveSpeed = 10f;
            }
            else {
                //캐릭터 이동 중에는 다음 Position 갈 때까지 연기
                yield return new WaitWhile(() => TitlePlayer.IsMoving);
            }
            //Position 도착 시 잠시 연기
            if (redyMovePos[i].delayTime > 0f) {
                // A delayTime of zero or less skips the pause entirely.
                yield return new WaitForSeconds(redyMovePos[i].delayTime);
            }

            //withch Start
            if (i == movePointIdxForWitch) {
                withchController.StartMove();
            }
        }
        #endregion
    }
    // titleLetter 각각 싱크 다르게 시작
    private IEnumerator DropLetters() {
        //Forest
        yield return new WaitForSeconds(forestDelay);
        // Only the last letter is awaited; the other drops overlap, and each delay counts from the
        // previous letter's start, not from its landing.
        StartCoroutine(DropLetter(letterForest));
        //And
        yield return new WaitForSeconds(andDelay);
        StartCoroutine(DropLetter(letterAnd));
        //R 
        yield return new WaitForSeconds(rDelay);
        StartCoroutine(DropLetter(letterR));
        //D
        yield return new WaitForSeconds(dDelay);
        StartCoroutine(DropLetter(letterD));
        //E
        yield return new WaitForSeconds(eDelay);
        StartCoroutine(DropLetter(letterE));
        //Y
        yield return new WaitForSeconds(yDelay);
        // Awaiting Y makes the character run only after the final letter has landed.
        yield return StartCoroutine(DropLetter(letterY));
    }

    private IEnumerator DropLetter(Transform letter) {
        Vector3 targetPos = letter.position;
        // The letter is found by its object name with the "titleletter-" prefix removed, in any
        // case; a name that matches no case keeps its own position as target and never moves.
        string letterStr = letter.name.ToLower().Replace("titleletter-", string.Empty).ToUpper();
        switch (letterStr) {
            case "R":
                targetPos = letterTargetPosR.position;
                break;
            case "E":
                targetPos = letterTargetPosE.position;
                break;
            case "D":
                targetPos = letterTargetPosD.position;
                break;
            case "Y":
                targetPos = letterTargetPosY.position;
                break;
            case "AND":
                targetPos = letterTargetPosAnd.position;
                break;
            case "FOREST":
                targetPos = letterTargetPosForest.position;
                break;
        }

        // The Lerp factor grows over time (by 2 per second), so the letter accelerates as it falls
        // instead of easing out.
        float moveAccTime = 1f;
        bool startRotate = false;

        // 이동 목표 지점까지거리 > 목표지점 위치 이동
        while (letter.position.y - targetPos.y > 0.001f) {
            letter.position = Vector3.Lerp(letter.position, targetPos, letterSpeed * moveAccTime * Time.deltaTime);
            moveAccTime += Time.deltaTime * 2f;

            if (!startRotate) {
                // Rotation straightening begins once the letter is within 0.85 of its target, and
                // only once per letter.
                if (letter.position.y - targetPos.y < 0.85f) {
                    // 비틀어진 상태로 등장
                    startRotate = true;
                    StartCoroutine(RotateLetter(letter));
                }
            }
            yield return null;
        }

        // Touch button
        if (letterStr == "Y") {
            // The touch button appears only after Y lands, so it can't be pressed before the title
            // is complete.
            btnTouch.gameObject.SetActive(true);
        }
    }

    // rotation 조정 >> Quaternion.identity(회전 중립)
    private IEnumerator RotateLetter(Transform letter) {
        // Only the z component of the quaternion is checked; a letter with no z rotation is left
        // alone.
        if (letter.rotation.z > 0f || letter.rotation.z < 0f) {
            while (Mathf.Abs(letter.rotation.z) > 0f) {
                letter.rotation = Quaternion.Lerp(letter.rotation, Quaternion.identity, letterRotateSpeed * Time.deltaTime);
                // Lerp only approaches identity, so below 0.008 the rotation is snapped to
                // identity to let the loop end.
                if (Mathf.Abs(letter.rotation.z) < 0.008f) {
                    letter.rotation = Quaternion.identity;
                }
                yield return null;
            }
        }
    }
}
