/*
 * Finds the parent StageBox at start and sets its cottoncandy shade flag when ShadeOn runs.
 */
using UnityEngine;

public class CottoncandyShade : MonoBehaviour {
    StageBox stageBox;

    void Start() {
        stageBox = GetComponentInParent<StageBox>();
    }

    void ShadeOn() {
        stageBox.cottoncandyShadeOn = true;
    }
}
