using UnityEngine;

/// <summary>
/// Follows the map player with margins and clamps the camera to the bounds of the current floor: -1
/// underground, 0 ground, 1 sky.
/// </summary>
public class CameraFollowInMap : MonoBehaviourExtend {
    Transform followAnchor;

    public float xMargin = 1f;	    // Distance in the x axis the player can move before the camera follows.
    public float yMargin = 1f;	    // Distance in the y axis the player can move before the camera follows.
    public float xSmooth = 2f;	    // How smoothly the camera catches up with it's target movement in the x axis.
    public float ySmooth = 2f;	    // How smoothly the camera catches up with it's target movement in the y axis.
    public float ySmoothBtwFloor = 4f;  // How smoothly the camera catches up other floor.
    public float ySmoothBtwFloorSlow;	// How smoothly the camera catches up other floor.
    bool ySmoothMoveSlow;

    int mapFloor;

	Vector2 minXandY;		    // The minimum x and y coordinates the camera can have.
	Vector2 maxXandY;		    // The maximum x and y coordinates the camera can have.
    Vector2 minXandY_under;	    // The minimum x and y coordinates of underground camera.
    Vector2 maxXandY_under;	    // The maximum x and y coordinates of underground camera.
    Vector2 minXandY_sky;	    // The minimum x and y coordinates of sky camera.
    Vector2 maxXandY_sky;	    // The maximum x and y coordinates of sky camera.

    /// <summary>
    /// Any floor other than 0 or -1 falls through to the sky bounds.
    /// </summary>
    public float MinX {
        get { return mapFloor == 0 ? minXandY.x : mapFloor == -1 ? minXandY_under.x : minXandY_sky.x; }
    }

    public float MaxX {
        get { return mapFloor == 0 ? maxXandY.x : mapFloor == -1 ? maxXandY_under.x : maxXandY_sky.x; }
    }

    public Vector2 MinXandY {
        get { return mapFloor == 0 ? minXandY : mapFloor == -1 ? minXandY_under : minXandY_sky; }
    }

    public Vector2 MaxXandY {
        get { return mapFloor == 0 ? maxXandY : mapFloor == -1 ? maxXandY_under : maxXandY_sky; }
    }

    bool moveToOtherFloor;
    int targetFloor;
    bool goDownFloor;

    bool traceX = true;
    bool traceY = true;
    public bool TraceOn {
        get { return traceX || traceY; }
        set {
            traceX = value;
            traceY = value;
        }
    }

    public bool IsMoveToFloor {
        get { return moveToOtherFloor; }
    }

    float cameraWidthHalf;
    float cameraHeightHalf;

    bool firstUpdate = true;

	void Start() {
        // Half width of an orthographic view is its half height times the aspect; for size 5 on
        // 1920x1080 that is about 8.89.
        cameraWidthHalf = Camera.main.orthographicSize * ((float)Screen.width / (float)Screen.height);
        cameraHeightHalf = Camera.main.orthographicSize;

        // Bounds are moved inward by the half view size so that the screen edges, not the camera
        // centre, stop at the map markers.
        minXandY = new Vector2(WorldMngr.screenMinMax.groundMin.position.x + cameraWidthHalf, WorldMngr.screenMinMax.groundMin.position.y + Camera.main.orthographicSize);
        maxXandY = new Vector2(WorldMngr.screenMinMax.groundMax.position.x - cameraWidthHalf, WorldMngr.screenMinMax.groundMax.position.y - Camera.main.orthographicSize);

        minXandY_under = new Vector2(WorldMngr.screenMinMax.underMin.position.x + cameraWidthHalf, WorldMngr.screenMinMax.underMin.position.y + Camera.main.orthographicSize);
        maxXandY_under = new Vector2(WorldMngr.screenMinMax.underMax.position.x - cameraWidthHalf, WorldMngr.screenMinMax.underMax.position.y - Camera.main.orthographicSize);

        minXandY_sky = new Vector2(WorldMngr.screenMinMax.skyMin.position.x + cameraWidthHalf, WorldMngr.screenMinMax.skyMin.position.y + Camera.main.orthographicSize);
        maxXandY_sky = new Vector2(WorldMngr.screenMinMax.skyMax.position.x - cameraWidthHalf, WorldMngr.screenMinMax.skyMax.position.y - Camera.main.orthographicSize);

        followAnchor = MapPlayer.cameraFollowAnchor;
    }

    bool CheckXMargin() {
        // Returns true if the distance between the camera and the player in the x axis is greater than the x margin.
        return Mathf.Abs(transform.position.x - followAnchor.position.x) > xMargin;
    }

    bool CheckYMargin() {
        // Returns true if the distance between the camera and the player in the y axis is greater than the y margin.
        return Mathf.Abs(transform.position.y - followAnchor.position.y) > yMargin;
    }

    void Update() {
        if(firstUpdate) {
            // Placed on the current stage box in the first Update rather than in Start, which
            // presumably lets the managers' own setup run first.
            SetStartPos(WorldMngr.curStage.stageBox.position);
            firstUpdate = false;
        }
    }

    void LateUpdate() {
        if(!GameMngr.IsPlaying)
            return;

        // Floor is read from the anchor each frame so that the clamp bounds switch as soon as the
        // player reaches another floor.
        if(followAnchor)
            mapFloor = WorldMngr.GetMapFloor(followAnchor.position.y);

        if(followAnchor && TraceOn) {
            // Vertical tracking is held off during a floor move so that it does not fight
            // SmoothMoveToFloor.
            TrackPlayer(traceX, traceY && !moveToOtherFloor);
        }

        if(moveToOtherFloor) {
            SmoothMoveToFloor();
        }
    }

    void TrackPlayer(bool x, bool y) {
        var targetX = transform.position.x;
        var targetY = transform.position.y;

        // If the player has moved beyond the x margin...
        if(x) {
            // While in a portal the camera follows even inside the margin.
            if(CheckXMargin() || MapPlayer.isInPortal) {
                // ... the target x coordinate should be a Lerp between the camera's current x position and the player's current x position.
                targetX = Mathf.Lerp(transform.position.x, followAnchor.position.x, xSmooth * Time.deltaTime);
            }
        }

        // If the player has moved beyond the y margin...
        if(y) {
            if(CheckYMargin() || MapPlayer.isInPortal) {
                // ... the target y coordinate should be a Lerp between the camera's current y position and the player's current y position.
                targetY = Mathf.Lerp(transform.position.y, followAnchor.position.y, ySmooth * Time.deltaTime);
            }
        }

        // The target x and y coordinates should not be larger than the maximum or smaller than the minimum.
        targetX = Mathf.Clamp(targetX, MinXandY.x, MaxXandY.x);
        // Y is clamped only when tracked, so a floor move is not pulled back into the old floor's
        // bounds.
        if(y)
            targetY = Mathf.Clamp(targetY, MinXandY.y, MaxXandY.y);

        // Set the camera's position to the target position with the same z component.
        transform.position = new Vector3(targetX, targetY, transform.position.z);
    }

    public void MoveFloor(int _targetFloor, bool slowly = false) {
        moveToOtherFloor = true;
        targetFloor = _targetFloor;
        ySmoothMoveSlow = slowly;

        int curFloor = WorldMngr.GetMapFloor(transform.position.y);
        // Direction decides which camera edge SmoothMoveToFloor probes.
        goDownFloor = curFloor > targetFloor;
    }

    void SmoothMoveToFloor() {
        // Probes just inside the leading edge of the view, 0.04 in from the bottom when going down
        // or the top when going up, so the move ends once that edge enters the target floor.
        float detectDistance = goDownFloor ? cameraHeightHalf - 0.04f : -cameraHeightHalf + 0.04f;

        int nowFloor = WorldMngr.GetMapFloor(transform.position.y + detectDistance);
        if(nowFloor == targetFloor) {
            moveToOtherFloor = false;
            goDownFloor = false;
            return;
        }

        float targetY = transform.position.y;
        // Eases toward the target floor's lowest camera Y; the move ends by the edge probe, not
        // when this Y is reached.
        targetY = Mathf.Lerp(transform.position.y, GetMinXandY(targetFloor).y, (ySmoothMoveSlow? ySmoothBtwFloorSlow : ySmoothBtwFloor) * Time.deltaTime);
        transform.position = new Vector3(transform.position.x, targetY, transform.position.z);
    }

    public Vector2 GetMinXandY(int floor) {
        return floor == 0 ? minXandY : floor == -1 ? minXandY_under : minXandY_sky;
    }

    public Vector2 GetMaxXandY(int floor) {
        return floor == 0 ? maxXandY : floor == -1 ? maxXandY_under : maxXandY_sky;
    }

    public void MoveTo(Vector3 pos) {
        float targetX = pos.x;
        float targetY = pos.y;

        targetX = Mathf.Clamp(targetX, MinXandY.x, MaxXandY.x);
        targetY = Mathf.Clamp(targetY, MinXandY.y, MaxXandY.y);

        transform.position = new Vector3(targetX, targetY, transform.position.z);
    }

    public void SetStartPos(Vector2 target) {
        // Floor is set from the target before the clamp so that the clamp uses the bounds of that
        // floor, not the previous one.
        mapFloor = WorldMngr.GetMapFloor(target.y);

        float targetX = Mathf.Clamp(target.x, MinXandY.x, MaxXandY.x);
        float targetY = Mathf.Clamp(target.y, MinXandY.y, MaxXandY.y);

        transform.position = new Vector3(targetX, targetY, transform.position.z);
    }
}
