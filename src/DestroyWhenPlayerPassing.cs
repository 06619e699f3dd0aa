/*
 * Removes this sprite once the player's x passes its own, either at once or by fading its alpha at
 * transperentSpeed per second.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DestroyWhenPlayerPassing : MonoBehaviourExtend {
    public bool destroyTransparently;
    public float transperentSpeed;

    bool destroyed;

    SpriteRenderer sprd;

    void Start() {
        sprd = GetComponent<SpriteRenderer>();
    }

    void Update() {
        if(gameObject.activeSelf) {

            // Runs every frame while active, so this can repeat during the fade; destroyed only
            // enables the fade.
            if(transform.position.x - Player.transform.position.x < 0) {
                DestroyObject();
            }

            if(destroyed && destroyTransparently) {
                // The object is destroyed in the frame its alpha first drops below 0.1.
                if(sprd.color.a > 0.1f) {
                    float alpha = sprd.color.a - Time.deltaTime * transperentSpeed;
                    sprd.color = new Color(sprd.color.r, sprd.color.g, sprd.color.b, alpha);
                    if(sprd.color.a < 0.1f) {
                        Destroy(gameObject);
                    }
                }
            }
        }
    }

    void DestroyObject() {
        destroyed = true;
        if(!destroyTransparently) {
            Destroy(gameObject);
        }
    }
}
