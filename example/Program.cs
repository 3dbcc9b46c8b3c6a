// The engine's part, not the game's: loads the scene, runs frames, delivers the player's clicks and
// the contacts that physics would report, and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
    // A power of two, so that frame lengths add up exactly.
    public const float FrameSeconds = 1f / 32f;
    public const string Usage = "usage: click NAME | wait SECONDS | move X Y | hit N";

    /// <summary>The buttons of the scene's panels, by their OnClick handlers.</summary>
    private static readonly string[] Buttons =
        { "OnPlayClicked", "OnHowToPlayClicked", "OnHowToPlayBackClicked", "OnMainMenuClicked", "OnRestartClicked", "OnQuitClick" };

    /// <summary>
    /// Set when Application.quitting fires; the read loop then ends before it takes another line.
    /// </summary>
    private static bool _quit;

    public static void Main()
    {
        Application.quitting += () => _quit = true;
        ExampleScene.Load();
        // A zero-length frame runs the first Start calls without advancing Time.time, so the first
        // status shows the scene at time 0.
        EngineHost.RunFrame(0f);
        Console.WriteLine(Status());
        string line;
        // Reading stops at the end of input or after quitting; blank lines are skipped and print
        // nothing.
        while (!_quit && (line = Console.ReadLine()) != null)
            if (line.Trim().Length > 0)
                Console.WriteLine(Execute(line) ? Status() : Usage);
    }

    /// <summary>Runs one command; false when it is not understood.</summary>
    public static bool Execute(string command)
    {
        var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float x = 0f, y = 0f;
        // True only if the second word, and a third when present, parse as floats: 'move 2 -3'
        // gives x 2 and y -3, while 'move a 1' fails.
        bool numbers = words.Length > 1 && Number(words[1], out x) && (words.Length < 3 || Number(words[2], out y));
        switch (words[0])
        {
            case "click" when words.Length == 2 && Array.IndexOf(Buttons, words[1]) >= 0:
                // The name was checked against Buttons, so reflection calls only one of those
                // public handlers, as a button's OnClick would.
                typeof(GameFlowManager).GetMethod(words[1]).Invoke(ExampleScene.Flow, null);
                break;
            case "wait" when words.Length == 2 && numbers && x >= 0f:
                // Frames last 1/32 s: 'wait 1' runs 32 of them, and 'wait 0.01' rounds to none,
                // which leaves time unchanged.
                for (int i = Mathf.RoundToInt(x / FrameSeconds); i > 0; i--)
                {
                    // Contact messages go out only while time runs, so enemies get none while
                    // timeScale is 0.
                    if (Time.timeScale > 0f) Contacts();
                    EngineHost.RunFrame(FrameSeconds);
                }
                // Returns early because the frames just run already show the result, so no extra
                // zero-length frame is needed.
                return true;
            case "move" when words.Length == 3 && numbers:
                ExampleScene.Player.position = new Vector3(x, y, 0f);
                break;
            // N must be a whole number: 'hit 2.5' is refused and the usage line is printed.
            case "hit" when words.Length == 2 && numbers && x == (int)x:
                // Walks a copy, so changes that the damage calls make to the registry cannot
                // disturb the loop.
                foreach (var enemy in new List<EnemyChase>(EnemyRegistry.Instance.Enemies))
                    enemy.GetComponent<Health>()?.TakeDamage((int)x);
                break;
            default:
                return false;
        }
        // The frame that shows the command's effect; it takes no game time.
        EngineHost.RunFrame(0f);
        return true;
    }

    /// <summary>
    /// Invariant culture, so '1.5' reads the same whatever the system locale.
    /// </summary>
    private static bool Number(string word, out float value) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>Physics' part: each enemy touching the player is told so.</summary>
    private static void Contacts()
    {
        var player = ExampleScene.Player;
        var playerCollider = player.GetComponent<CircleCollider2D>();
        var contact = new Collision2D(playerCollider);
        foreach (var enemy in EnemyRegistry.Instance.Enemies)
        {
            var collider = enemy.GetComponent<CircleCollider2D>();
            if (!collider) continue;
            // Touching means the centres are no farther apart than the two radii summed, with the
            // enemy's radius scaled by its x scale: at scale 2, radius r reaches 2r plus the
            // player's radius.
            float reach = collider.radius * enemy.transform.lossyScale.x + playerCollider.radius;
            if (Vector3.Distance(enemy.transform.position, player.position) <= reach)
                enemy.SendMessage("OnCollisionStay2D", contact);
        }
    }

    /// <summary>
    /// Counts come only from objects active in the hierarchy, because FindObjectsOfType skips the
    /// rest.
    /// </summary>
    public static string Status()
    {
        var panels = new List<string>();
        foreach (var panel in new[] { ExampleScene.StartMenu, ExampleScene.HowToPlay, ExampleScene.Hud, ExampleScene.WinPanel })
            if (panel.activeInHierarchy) panels.Add(panel.name);
        int bars = 0, xp = 0, sounds = 0, tiles = 0;
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if (t.gameObject.name == "MiniHealthBar") bars++;
        var orbs = UnityEngine.Object.FindObjectsOfType<XPOrb>();
        foreach (var orb in orbs) xp += orb.XP;
        foreach (var source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            if (source.isPlaying) sounds++;
        // Counts the non-null tiles inside the Ground tilemap's cellBounds.
        foreach (var tile in ExampleScene.Ground.GetTilesBlock(ExampleScene.Ground.cellBounds))
            if (tile) tiles++;
        var hp = ExampleScene.Player.GetComponent<Health>();
        return string.Format(CultureInfo.InvariantCulture,
            "t {0:0.00} | panels {1} | timer {2} | {3} | boss \"{4}\" | enemies {5} | bars {6} | orbs {7} ({8} xp) | sounds {9} | hp {10}/{11} | camera {12} | shadow {13} | tiles {14}",
            Time.time, string.Join(",", panels), ExampleScene.TimerText.text, ExampleScene.WaveText.text, ExampleScene.BossText.text,
            EnemyRegistry.Instance.Enemies.Count, bars, orbs.Length, xp, sounds, hp.CurrentHP, hp.MaxHP,
            ExampleScene.Camera.position, ExampleScene.Shadow.position, tiles);
    }
}
