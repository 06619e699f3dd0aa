/*
 * Starts the floating effect on load. On the first mouse release, it goes to the world if the
 * opening was watched, otherwise plays the opening video.
 */
using UnityEngine;

public class TouchButton: MonoBehaviourExtend {
    private FloatingObject floatingObject;
    private bool clicked;

    void Start() {
        floatingObject = GetComponent<FloatingObject>();
        SetActiveFloat(true);
    }

    public void SetActiveFloat(bool active) {
        floatingObject.SetActive(active);
    }

    void OnMouseUp() {

        if (!clicked) {
            clicked = true;
            if (GameMngr.OpeningWatched) {
                GameMngr.GoWorld();
            }
            else {
                GameMngr.ShowVideo(VideoClipType.opening);
            }
        }
    }
}
