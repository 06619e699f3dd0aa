using UnityEngine;
using Xunit;

public class CameraTests {
    [Fact]
    public void TheCameraFollowsStopsAtTheOutlineShakesZoomsAndMoves() {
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

        Vector3 before = cam.transform.position;
        cam.StartCoroutine(cam.ShakeCamera(0.5f, 0.3f));
        Engine.Step(3);
        Assert.NotEqual(before, cam.transform.position);
        Engine.RunFor(1f);
        Assert.Equal(before, cam.transform.position);

        cam.ZoomInOut(3f);
        Engine.RunFor(3f);
        Assert.Equal(3f, Camera.main.orthographicSize);
        cam.RevertCameraSize();
        Engine.RunFor(3f);
        Assert.Equal(5f, Camera.main.orthographicSize);
        Assert.InRange(cam.transform.position.x - Camera.main.orthographicSize * Camera.main.aspect, -20f, -19.9f);

        AudioSource bgm = SoundManager.instance.bgmSource;
        bgm.Stop();
        cam.MoveTo(new Vector3(30f, 4f));
        Assert.Equal(new Vector3(30f, 4f, cam.transform.position.z), cam.transform.position);
        Engine.RunFor(2f);
        Assert.True(bgm.isPlaying);
        Assert.Equal("bgm_stage", bgm.clip.name);
        Assert.Empty(Engine.Exceptions);
    }
}
