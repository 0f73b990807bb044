/*
 * Drives the stub engine from the command loop. Frame turns the wall time since its previous call,
 * kept in clock and lastFrame, into a step for Engine.Step. Each input helper first sets state in
 * Input and then runs Frame, so scripts see a press within that frame before Input.EndFrame clears
 * it. Run splits a typed line into words and dispatches to these helpers, and State reads the
 * scene back through object paths into a text report.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Does the host's part: steps frames (in real time unless RealTime is off) and turns typed
/// commands into input.
/// </summary>
public static class Host
{
    public static bool RealTime = true;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double lastFrame;

    public static void Frame()
    {
        double now = clock.Elapsed.TotalSeconds;
        // Real-time steps are clamped to 1–100 ms: after a 2 s stall dt is only 0.1, so scripts
        // never see a larger jump, and two calls within one millisecond still get 0.001.
        float dt = RealTime ? (float)Math.Clamp(now - lastFrame, 0.001, 0.1) : 1f / 60f;
        lastFrame = now;
        Engine.Step(dt);
        if (RealTime) System.Threading.Thread.Sleep(15);
    }

    public static void Wait(float seconds)
    {
        // Counts game time, not wall time: with RealTime off, Wait(1) runs about 60 frames of 1/60
        // s each.
        float end = Time.time + seconds;
        while (Time.time < end)
            Frame();
    }

    /// <summary>Runs frames until the condition holds or the real seconds have passed.</summary>
    public static bool WaitUntil(Func<bool> condition, float seconds)
    {
        // Measured on the stopwatch, unlike Wait, so the limit is in real seconds even with
        // RealTime off; a condition that already holds returns true before any frame runs.
        var start = clock.Elapsed.TotalSeconds;
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds - start > seconds) return false;
            Frame();
            System.Threading.Thread.Sleep(1);
        }
        return true;
    }

    static Vector2 Screen(float x, float z) => Camera.main.WorldToScreenPoint(new Vector3(x, 0f, z));

    public static void ClickScreen(float x, float y)
    {
        Input.MoveMouse(new Vector2(x, y));
        // The press lasts one frame: Engine.Step passes it to the UI and then Input.EndFrame
        // clears it.
        Input.PressButton(0);
        Frame();
    }

    public static void Click(float x, float z)
    {
        var point = Screen(x, z);
        ClickScreen(point.x, point.y);
    }

    public static void Hold(float x, float z, float seconds)
    {
        Input.MoveMouse(Screen(x, z));
        Input.HoldButton(0);
        Wait(seconds);
        Input.ReleaseButton(0);
        Frame();
    }

    public static void Press(string key)
    {
        // Case-insensitive, so "press space" gives KeyCode.Space; a name KeyCode lacks throws
        // ArgumentException, which Program's loop reports as unreadable.
        Input.PressKey(Enum.Parse<KeyCode>(key, true));
        Frame();
    }

    public static void Drag(float pixels)
    {
        Input.HoldButton(1);
        // Ten frames of pixels/10 each: drag 50 moves 5 px a frame, which CameraControl at its
        // default rotationSpeed of 0.3 turns into 1.5 degrees a frame, 15 in all.
        for (int i = 0; i < 10; i++)
        {
            Input.MoveMouse(Input.mousePosition + new Vector3(pixels / 10f, 0f, 0f));
            Frame();
        }
        Input.ReleaseButton(1);
        Frame();
    }

    public static void Scroll(float amount)
    {
        // The delta lasts one frame; with zoomSpeed 1, scroll 5 at the start takes the camera from
        // about 19.8 to 14.8 units from the dolly.
        Input.Scroll(amount);
        Frame();
    }

    public static T Find<T>(string path) => GameObject.Find(path).GetComponent<T>();

    public static string State()
    {
        var player = Find<PlayerControl>("Player");
        var root = Find<UIDocument>("UI/Game UI").rootVisualElement;
        var quest = (Quest)TutorialScene.Get(Find<GameControl>("Game"), "currentQuest");
        // A count that is not a number, or is below 1, shows as x1: "3" gives x3, while "" and "0"
        // both give x1.
        var slots = root.Q<VisualElement>("inventory-panel").Children().Select(s => s.name + " x" + Math.Max(1, int.TryParse(s.Q<Label>("item-count").text, out int n) ? n : 1));
        var dialog = root.Q<VisualElement>("dialog-panel");
        var camera = Camera.main.transform;
        var sun = Find<LightManager>("Game/Lights").GetComponentInChildren<Light>();
        return string.Join(Environment.NewLine,
            $"player: {player.transform.position} {(player.GetComponent<PlayerMovement>().IsMoving() ? "moving" : "standing")}",
            $"love bar: {player.GetLovebarValue():F1} (bar width {root.Q<VisualElement>("bar-value").style.width.value.value:F1}%)",
            $"glow: {(player.GetComponent<PlayerGlowControl>().isGlowing ? "on" : "off")}",
            $"inventory: {string.Join(", ", slots)}",
            $"quest: {quest?.Id} {quest?.Status}",
            $"dialog: {(dialog.ClassListContains("closed") ? "hidden" : "shown")} \"{dialog.Q<Label>("dialog-text").text}\"",
            $"dev hud: {Find<UIDocument>("UI/DEV UI").rootVisualElement.Q<Label>("infotext").text.Replace("\r\n", " | ")}",
            $"camera: {camera.position} looking {camera.forward}",
            $"sun: intensity {sun.intensity:F2}, pointing {sun.transform.forward}",
            $"npc: {GameObject.Find("Cat NPC").transform.position}");
    }

    /// <summary>Runs one typed command; false for quit.</summary>
    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Invariant culture, so "1.5" parses on any locale; a bad number throws FormatException
        // and a missing word IndexOutOfRangeException, both caught in Program.
        float Arg(int i) => float.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault()?.ToLowerInvariant())
        {
            case null: break;
            case "click": Click(Arg(1), Arg(2)); break;
            case "clickscreen": ClickScreen(Arg(1), Arg(2)); break;
            case "hold": Hold(Arg(1), Arg(2), Arg(3)); break;
            case "press": Press(words[1]); break;
            case "drag": Drag(Arg(1)); break;
            case "scroll": Scroll(Arg(1)); break;
            case "wait": Wait(Arg(1)); break;
            case "state": Console.WriteLine(State()); break;
            case "quit": return false;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
        return true;
    }
}
