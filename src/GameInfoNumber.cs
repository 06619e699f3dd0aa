using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GameInfoNumber
/// 
/// Stage 상의 InfoPanel The life, coin, timer Number
/// </summary>
// 3개 모음 오브젝트에 하나 씩 Attach해 두어야 함
[RequireComponent(typeof(Image))]
public class GameInfoNumber : MonoBehaviourExtend {
    #region PUBLIC
    // 3 Type
    public enum InfoType {
        life,
        coin,
        time
    }
    public InfoType infoType;
    
    public enum DigitGroup {
        /// <summary>
        /// Each value is the divisor for its digit place; one object is needed per place.
        /// </summary>
        _1 = 1,
        _10 = 10,
        _100 = 100
    }
    public DigitGroup digitGroup;
    #endregion
    #region PRIVATE
    // 숫자 그림 이미지
    private Image imgNumber;
    private int myDigit;
    #endregion
    void Start () {
        imgNumber = GetComponent<Image>();
    }

    /// <summary>
    /// 구간별 확인
    /// </summary>
    void Update () {
        if (gameObject.activeSelf) {
            int total = 0;
            switch (infoType) {
                case InfoType.life:
                    total = GameMngr.PlayerLife;
                    break;
                case InfoType.coin:
                    total = GameMngr.CoinCount;
                    break;
                case InfoType.time:
                    // Outside a stage the timer reads 0.
                    total = StageMngr != null ? StageMngr.RemainingTime : 0;
                    break;
                default:
                    total = 0;
                    break;
            }
            // 0이면 sprite 0에서 하기
            if (total == 0) {
                imgNumber.sprite = Sprites.gameInfoNumbers[0];
            }
            else {
                // 각 자리 별 정리 
                if (total > 0) {
                    //0123456 > 10, 100 등 나눈 소수점 제거해서
                    //123456789 나누기 1000 > 123456.789 > 123456 앞단숫자
                    string frontNumber = Mathf.FloorToInt(total / (int)digitGroup).ToString();
                    int.TryParse(frontNumber.Substring(frontNumber.Length - 1, 1), out myDigit);
                }
                else {
                    // Negative totals show 0.
                    myDigit = 0;
                }

                imgNumber.sprite = Sprites.gameInfoNumbers[myDigit];
            }
        }
    }
}
