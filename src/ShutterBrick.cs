/*
 * Holds a shutter's closed and opened flags and an animator that pauses while the stage freezes
 * other objects. SetTriggerOpenShtter starts the OpenShutter animation, and OpenShutter disables
 * the edge collider.
 */
using UnityEngine;

public class ShutterBrick : MonoBehaviourExtend
{
    public float shutterSizeY = 1.28f;

    /// <summary>
    /// Both flags are only ever set to true here.
    /// </summary>
    bool shutterColosed;
    bool shutterOpened;
    public bool ShutterClosed { get { return shutterColosed; } }
    public bool ShutterOpened { get { return shutterOpened; } }

    Animator anim;
    EdgeCollider2D eg2d;

    // Use this for initialization
    void Start ()
    {
        eg2d = GetComponent<EdgeCollider2D>();
        anim = GetComponent<Animator>();
        ExtensionMethods.SetAnimFreezing(anim, false);
    }
	
	// Update is called once per frame
	void Update ()
    {
        ExtensionMethods.SetAnimFreezing(anim, StageMngr.FreezingOthers);
    }

    public void CloseShutter()
    {
        shutterColosed = true;
    }

    public void OpenShutter()
    {
        shutterOpened = true;
        eg2d.enabled = false;
    }

    public void SetTriggerOpenShtter()
    {
        anim.SetTrigger("OpenShutter");
    }
}
