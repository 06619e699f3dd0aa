/*
 * Shows red, blue and purple images for the player's three candy flags: all are hidden at start,
 * then each frame Player.Cottoncandy[0..2] is copied into each image's enabled state, writing only
 * on a mismatch.
 */
using UnityEngine;
using UnityEngine.UI;


public class CottoncandyStatus : MonoBehaviourExtend
{
    public Image red;
    public Image blue;
    public Image purple;

    void Start()
    {
        this.red.enabled = false;
        this.blue.enabled = false;
        this.purple.enabled = false;
    }

    void Update()
    {
        if (this.gameObject.activeSelf && Player)
        {
            // isActiveAndEnabled also reads false when the image's object is inactive, so enabled
            // is then written again every frame.
            if (this.red.isActiveAndEnabled != Player.Cottoncandy[0]) {
                this.red.enabled = Player.Cottoncandy[0];
            }

            if (this.blue.isActiveAndEnabled != Player.Cottoncandy[1])
            {
                this.blue.enabled = Player.Cottoncandy[1];
            }

            if (this.purple.isActiveAndEnabled != Player.Cottoncandy[2])
            {
                this.purple.enabled = Player.Cottoncandy[2];
            }
        }
    }
}
