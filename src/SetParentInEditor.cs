using UnityEngine;

[ExecuteInEditMode]
public class SetParentInEditor : MonoBehaviour {
    public string parentName;

    // Use this for initialization
    void Start() {
#if UNITY_EDITOR
        SetParent();
#endif
    }

    private void OnDestroy() {
#if UNITY_EDITOR
        SetParent();
#endif
    }

    private void SetParent() {
#if UNITY_EDITOR
        if (GameObject.Find(parentName) == null) {
            GameObject newParentObj = new GameObject(parentName);
            newParentObj.transform.SetParent(GameObject.Find("Level Objects").transform);
            newParentObj.transform.position = new Vector3(0, 0, 0);
            newParentObj.transform.rotation = Quaternion.Euler(0, 0, 0);
            newParentObj.transform.localScale = new Vector3(1, 1, 1);
        }
#endif
    }
}
