using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RemoveSpriteOnLoad : MonoBehaviour
{
    private SpriteRenderer sprd;
    // Start is called before the first frame update
    void Start()
    {
        sprd = GetComponent<SpriteRenderer>();
        // Clears the placeholder sprite at start. The renderer itself stays enabled.
        sprd.sprite = null;
    }
}
