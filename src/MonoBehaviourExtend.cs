using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base of the game's scripts: shortcuts to the managers, players and asset inventories, and the
/// members the scripts share.
/// </summary>
public class MonoBehaviourExtend : MonoBehaviour {

    public enum ControllButtonType { left, right, up, down, run, jump, shoot }
    public enum ShootOption { shoot, drop }

    // Rays start this far inside a collider.
    protected const float skinWidth = .015f;
    protected const float ladderBrickHeight = 0.64f;
    // Number of path variants of a stage way; its sprite sheet holds one more for the first stage.
    protected const int stageWayTypes = 3;

    protected bool freezed;
    protected Vector2 storedVelocity;
    protected float storedAngularVelocity;

    #region Managers and players
    protected PlayerController Player { get { return PlayerController.instance; } }
    // The map player exists in a world scene and the title player in the title scene only.
    protected PlayerInMap MapPlayer { get { return SceneManager.GetActiveScene().name.Contains("world") ? PlayerInMap.instance : null; } }
    protected PlayerInMap TitlePlayer { get { return SceneManager.GetActiveScene().name.Contains("title") ? PlayerInMap.instance : null; } }
    protected StageManager StageMngr { get { return StageManager.instance; } }
    protected WorldManager WorldMngr { get { return WorldManager.instance; } }
    protected SoundManager SoundMngr { get { return SoundManager.instance; } }
    protected ScreenFader Fader { get { return GameMngr.instance.GetComponent<ScreenFader>(); } }
    protected ControllPadManager Pad { get { return ControllPadManager.instance; } }
    protected AdManager AdMngr { get { return AdManager.instance; } }
    protected IAPManager IAPMngr { get { return IAPManager.instance; } }
    protected VibeManager VibeMngr { get { return VibeManager.instance; } }
    protected ThanksManager ThanksMngr { get { return ThanksManager.instance; } }
    protected UserMenu UserMenu { get { return UserMenu.instance; } }
    #endregion

    #region Inventories
    protected SoundInventory Sounds { get { return SoundInventory.instance; } }
    protected SpriteInventory Sprites { get { return SpriteInventory.instance; } }
    protected PrefabInventory Prefabs { get { return PrefabInventory.instance; } }
    protected AnimInventory Anims { get { return AnimInventory.instance; } }
    protected MaterialInventory Materials { get { return MaterialInventory.instance; } }
    #endregion

    public float LocalScaleXNomal { get { return Mathf.Sign(transform.localScale.x); } }

    protected Vector3 PlayerPosition { get { return Player.transform.position; } }

    protected bool HasComponent<T>(Transform target) where T : Component {
        return target.GetComponent<T>() != null;
    }

    protected GameObject InstantiateWithParent(GameObject prefab, Vector3 position, Transform parent, string name) {
        GameObject obj = Instantiate(prefab, position, Quaternion.identity);
        obj.transform.SetParent(parent);
        obj.name = name;
        return obj;
    }

    /// <summary>
    /// The parent is the root object named prefix, found or created; an empty prefix leaves the
    /// object at the root.
    /// </summary>
    protected GameObject InstantiateWithParent(GameObject prefab, Vector3 position, string prefix, string name) {
        return InstantiateWithParent(prefab, position, prefix.GetParentObjectByName(), name);
    }
}
