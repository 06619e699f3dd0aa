/*
 * Picks a map background sprite from theme, bgNumber and worldNum. It also listens to WorldMngr
 * ground events. On those events it moves this object to IgnoreRaycastLayer and later restores its
 * starting layer.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class MapBackground : MonoBehaviourExtend {
    public int worldNum;
    public StageTheme theme;

    [Range(1, 2)]
    public int bgNumber = 1;
    int bgFloor;

    SpriteRenderer sprd;

    public Sprite BackgroundSprite {
        set { GetComponent<SpriteRenderer>().sprite = value; }
    }

    [HideInInspector]
    public bool valueChanged;

    int layerOri;

    void Start() {
        sprd = GetComponent<SpriteRenderer>();
        SetMapSprite();

        layerOri = gameObject.layer;
        // Uses the floor numbers of the map: underground is -1, sky is 1, and every other theme is
        // 0.
        bgFloor = theme == StageTheme.underground ? -1 : theme == StageTheme.sky ? 1 : 0;

        WorldMngr.SetGroundIgnored += SetGroundIgnored;
        WorldMngr.SetGroundActive += SetGroundActive;
    }

    void OnDestroy()
    {
        // Events are unsubscribed only while WorldMngr still exists during teardown.
        if (WorldMngr)
        {
            WorldMngr.SetGroundIgnored -= SetGroundIgnored;
            WorldMngr.SetGroundActive -= SetGroundActive;
        }
    }

    void SetGroundIgnored() {
        // Ignored when a falling player started on this floor, or a player who is not falling
        // started elsewhere. The layer check makes the change happen once per restore.
        if(((MapPlayer.falling && bgFloor == MapPlayer.portalStartFloor) || (!MapPlayer.falling && !(bgFloor == MapPlayer.portalStartFloor))) && gameObject.layer == layerOri) {
            gameObject.layer = GameMngr.IgnoreRaycastLayer;
        }
    }

    void SetGroundActive() {
        gameObject.layer = layerOri;
    }

    void SetMapSprite() {
        // Mountain and halloween share the ground sheet; for example, sky with bgNumber 2 reads
        // "map_sky_2".
        string themeStr = theme == StageTheme.mountain || theme == StageTheme.halloween ? "ground": theme.ToString().ToLower();
        Sprite[] sprites = Sprites[string.Format("map_{0}_{1}", themeStr, bgNumber.ToString())] as Sprite[];

        if(sprites.Length > 0) {
            // Worlds start at 1, so world 1 takes sprite 0.
            sprd.sprite = sprites[worldNum - 1];
        }
    }

    void OnValidate() {
        valueChanged = true;
    }
}
