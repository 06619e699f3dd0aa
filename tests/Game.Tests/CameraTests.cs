using UnityEngine;
using Xunit;

public class CameraTests : GameTest {
    [Fact]
    public void TheCameraFollowsThePlayerStopsAtTheOutlineAndMovesTheParallax() {
        PlayerController player = Play.Stage(PlayerCharacterState.girl);
        CameraFollow cam = Camera.main.GetComponent<CameraFollow>();
        Transform parallax = GameObject.Find("ParallaxMountains").transform;
        float parallaxX = parallax.position.x;

        Program.Hold(3f, KeyCode.RightArrow, KeyCode.F);
        Engine.RunFor(1f);
        Assert.InRange(cam.transform.position.x, player.cameraFollowAnchor.position.x - cam.xMargin - 0.1f, player.cameraFollowAnchor.position.x + cam.xMargin + 0.1f);
        Assert.True(parallax.position.x > parallaxX + 5f);

        // The left outline's inner face is at x -20: the view's left edge stops there.
        Program.Teleport(-19f, 0.7f, 2f);
        float halfWidth = Camera.main.orthographicSize * Camera.main.aspect;
        Assert.InRange(cam.transform.position.x - halfWidth, -20f, -19.9f);
    }
}
