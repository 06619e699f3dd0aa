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

        // Only the left outline is at the view's edge: the camera follows to the right at once.
        float x = cam.transform.position.x;
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.RunUntil(() => player.cameraFollowAnchor.position.x > x + cam.xMargin + 0.5f, 3f);
        Engine.RunFor(0.15f);
        Input.SetKey(KeyCode.RightArrow, false);
        Assert.True(cam.transform.position.x > x + 0.2f);

        // A layer placed away from the camera moves only by the camera's own moves.
        float layerX = cam.transform.position.x + 10f;
        Transform layer = Object.Instantiate(parallax.gameObject, new Vector3(layerX, 3f, 5f), Quaternion.identity).transform;
        Engine.Step();
        Assert.InRange(layer.position.x, layerX - 0.5f, layerX + 0.5f);

        // Two ceiling outlines cross the view above the player, the upper one at the view's top:
        // the camera comes down until its top edge meets the lower one.
        float top = cam.transform.position.y + Camera.main.orthographicSize;
        foreach (float y in new[] { top - 0.05f, top - 2f }) {
            GameObject ceiling = Scenes.Solid("ceiling", new Vector3(cam.transform.position.x, y), new Vector2(40f, 0.02f), "ScreenOutline");
            ceiling.GetComponent<BoxCollider2D>().isTrigger = true;
            ceiling.tag = "OutlineY";
        }
        Engine.Step(2);
        Assert.InRange(cam.transform.position.y + Camera.main.orthographicSize, top - 2.1f, top - 1.9f);
    }
}
