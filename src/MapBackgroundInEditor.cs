/*
 * Reproduces MapBackground's sprite choice in edit mode from the SpriteInventory here, each time
 * valueChanged is set. It then clears the flag, and it destroys itself in play mode.
 */
using UnityEngine;

[RequireComponent(typeof(MapBackground))]
[ExecuteInEditMode]
public class MapBackgroundInEditor : MonoBehaviourExtend {
    public SpriteInventory sprites;
    MapBackground myBackground;

    void Start() {
        myBackground = GetComponent<MapBackground>();
        if(Application.isPlaying)
            Destroy(this);
    }

    void Update() {
        if(myBackground.valueChanged) {
            string themeStr = myBackground.theme == StageTheme.mountain || myBackground.theme == StageTheme.halloween ? "ground" : myBackground.theme.ToString().ToLower();
            Sprite[] newSprites = sprites[string.Format("map_{0}_{1}", themeStr, myBackground.bgNumber.ToString())] as Sprite[];

            if(newSprites.Length > 0) {
                // Uses the same 1-based world index as MapBackground.SetMapSprite.
                myBackground.BackgroundSprite = newSprites[myBackground.worldNum - 1];
            }

            myBackground.valueChanged = false;
        }
    }
}
