using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: loads the title as the engine would, plays it frame by frame, feeds the input a
/// player would give and prints what happens.
/// </summary>
public static class Program {
    public static void Main() {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-example");
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);

        Console.WriteLine("== Title animation");
        StartTitle();
        WatchTitle();

        Console.WriteLine("== Touch to start (opening not watched yet)");
        TouchToStart();

        Console.WriteLine("== Touch to start again (opening watched)");
        StartTitle();
        Engine.RunUntil(() => GameObject.Find("btnTouch") != null, 30f);
        TouchToStart();
    }

    static void StartTitle() {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene("title");
        Engine.Step();
    }

    static string Pos(Transform t) {
        return string.Format("({0:F2}, {1:F2})", t.position.x, t.position.y);
    }

    static void WatchTitle() {
        Transform[] letters = Array.ConvertAll(Scenes.Letters, l => GameObject.Find("titleletter-" + l).transform);
        Transform[] targets = Array.ConvertAll(Scenes.Letters, l => GameObject.Find("letterTargetPos" + l).transform);
        bool[] landed = new bool[letters.Length];
        PlayerInMap player = PlayerInMap.instance;
        Transform witch = GameObject.Find("Witch").transform;
        Vector3 witchStart = witch.position;
        Transform[] points = Array.ConvertAll(new[] { 0, 1, 2 }, i => GameObject.Find("movePoint" + i).transform);
        bool jumping = false, witchFlying = false, witchGone = false, buttonShown = false, playerLanded = false;
        int point = 0;

        for (int frame = 1; frame <= 60 * 25 && !(witchGone && playerLanded && !player.IsMoving); frame++) {
            Engine.Step();
            for (int i = 0; i < letters.Length; i++) {
                if (!landed[i] && letters[i].position.y - targets[i].position.y <= 0.001f && letters[i].rotation.z == 0f) {
                    landed[i] = true;
                    Console.WriteLine("frame {0}: letter {1} landed at {2}, unrotated", frame, Scenes.Letters[i], Pos(letters[i]));
                }
            }
            if (!buttonShown && GameObject.Find("btnTouch") != null) {
                buttonShown = true;
                Console.WriteLine("frame {0}: the touch button appears", frame);
            }
            if (player.isOnJumpTrigger != jumping) {
                jumping = player.isOnJumpTrigger;
                playerLanded |= !jumping;
                Console.WriteLine("frame {0}: the player {1} at {2}", frame, jumping ? "jumps" : "lands", Pos(player.transform));
            }
            // The player stops about 0.4 short of each point.
            if (point < points.Length && Mathf.Abs(player.transform.position.x - points[point].position.x) < 0.45f)
                Console.WriteLine("frame {0}: the player reached point {1} at {2}", frame, point++, Pos(player.transform));
            if (!witchFlying && witch.position != witchStart) {
                witchFlying = true;
                Console.WriteLine("frame {0}: the witch starts flying from {1}", frame, Pos(witch));
            }
            if (playerLanded && !player.IsMoving && point == points.Length) {
                point++;
                Console.WriteLine("frame {0}: the player stops at the jump's end {1}", frame, Pos(player.transform));
            }
            if (witchFlying && !witchGone && witch.position.y - 0.5f > Camera.main.transform.position.y + Camera.main.orthographicSize) {
                witchGone = true;
                Console.WriteLine("frame {0}: the witch leaves the top of the screen at {1}", frame, Pos(witch));
            }
        }
    }

    static void TouchToStart() {
        Vector3 button = Camera.main.WorldToScreenPoint(GameObject.Find("btnTouch").transform.position);
        Console.WriteLine("opening watched before: {0}", GameMngr.OpeningWatched);
        Input.SetMouse(button, true);
        Engine.Step();
        Input.SetMouse(button, false);
        Engine.Step();
        Engine.RunUntil(() => SceneManager.GetActiveScene().name != "title", 5f);
        Console.WriteLine("opening watched after: {0}; scene: {1}", GameMngr.OpeningWatched, SceneManager.GetActiveScene().name);
    }
}
