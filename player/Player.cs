// The player: does the engine's part for the scripts in src/ on the stand-in in stubs/. It builds the
// scenes and prefabs (plain objects, no art), runs the frames, takes typed commands and prints what the
// screen shows.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds fresh prefab templates and scenes, then turns each typed command into input state plus
/// one or more Engine.Frame calls. Show reads back only the UI that is active and within 100 units
/// of x = 0. All scene objects reach the game scripts through the static prefab fields below.
/// </summary>
public static class Player
{
    // Short enough that an enemy at 3x speed cannot step over Enemy's 0.1 arrival distance.
    public const float FrameLength = 0.02f;
    /// <summary>
    /// The same string is the scene-builder key in Begin and the scene Loading is told to open, so
    /// the two must stay equal.
    /// </summary>
    public const string GameScene = "GameScene";
    /// <summary>
    /// Enemies and both bullet prefabs share this layer. BuildGameScene turns it into the mask 1
    /// &lt;&lt; 8 = 256 for lmignore.
    /// </summary>
    public const int EnemyLayer = 8;
    /// <summary>
    /// The array index is the prefab index, and Board draws a turret as 'a' plus that index. Board
    /// matches only a turret name's first four characters, so any suffix after the name is ignored.
    /// </summary>
    public static readonly string[] TowerNames = { "t1_1", "t1_2", "t1_3", "t2_1", "t2_2", "t2_3", "t3_1", "t3_2", "t4_1", "t4_2", "t4_3" };
    /// <summary>
    /// Store and DiamondCanvas count only under their "(Clone)" names, so the templates named
    /// "Store" and "DiamondCanvas" never show as panels.
    /// </summary>
    private static readonly string[] Panels = { "Running", "GameOver", "LevelEnd", "TowerCanvas", "DiamondUpgrade", "Store(Clone)", "DiamondCanvas(Clone)" };

    /// <summary>
    /// MakePrefabs fills these fields and BuildGameScene hands them to GameManager, so MakePrefabs
    /// must run first.
    /// </summary>
    private static GameObject node, exit, store, diamondcanvas, laserbullet, gunbullet;
    private static GameObject[] towers, enemies, obstacles;
    private static AudioClip audioerror, audioupgrade, audiomenu;

    /// <summary>
    /// An optional first argument picks the level, and int.Parse throws if it is not a number.
    /// Commands are then read until end of input.
    /// </summary>
    public static void Main(string[] args)
    {
        Begin(args.Length > 0 ? int.Parse(args[0]) : 0);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(Run(line));
        }
    }

    // As the main menu would: the level and the game scene are chosen, then the loading screen opens.
    public static void Begin(int level)
    {
        // The templates are built before Engine.objects is cleared, so whatever the list held is
        // not treated as scene content. The templates stay reachable only through the static
        // fields.
        MakePrefabs();
        Engine.objects.Clear();
        Engine.scenes["LoadingScene"] = LoadingScene;
        Engine.scenes[GameScene] = BuildGameScene;
        // Going to the main menu loads a scene that builds nothing.
        Engine.scenes["MainMenuScene"] = () => { };
        ValberixGames.currentlevel = level;
        ValberixGames.scenetoload = GameScene;
        SceneManager.LoadScene("LoadingScene");
        // One frame lets the loading scene build and its components start before the first
        // command.
        Engine.Frame(FrameLength);
    }

    public static string Run(string line)
    {
        // Repeated spaces are ignored, and a blank line produces no output. A command with the
        // wrong argument count fails its when guard and falls to "unknown command".
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        switch (w[0])
        {
            // The number is parsed with the invariant culture, so "0.5" works whatever the locale.
            // Frames are rounded with Math.Round: 1 second gives 50 frames, while 0.01 gives 0.5,
            // which rounds to even, so zero frames.
            case "wait" when w.Length == 2 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                for (int i = 0; i < Math.Round(seconds / FrameLength); i++)
                {
                    Engine.Frame(FrameLength);
                }
                return "";
            case "click" when w.Length == 3 && int.TryParse(w[1], out int x) && int.TryParse(w[2], out int y):
                Camera cam = Camera.main;
                if (cam == null) return "no board to click\n";
                // The camera looks straight down with a half height of 6.5 units, so one board
                // unit is Screen.height / 13 pixels. On a 650-pixel-high screen, cell x = 0 lands
                // 9.5 × 50 = 475 pixels left of centre.
                float pixels = Screen.height / (2 * cam.orthographicSize);
                Input.mousePosition = new Vector3(Screen.width / 2f + (x - cam.transform.position.x) * pixels, Screen.height / 2f + (y - cam.transform.position.z) * pixels, 0);
                // The mouse is held down for exactly one frame and then released, so scripts see a
                // single press.
                Input.mousedown = true;
                Engine.Frame(FrameLength);
                Input.mousedown = false;
                return "";
            case "press" when w.Length == 2:
                // GameOver and LevelEnd both hold buttons named RestartButton and MenuButton. Only
                // the panel that is active is found, so the name still picks one button.
                Button button = Visible<Button>().FirstOrDefault(b => b.name == w[1] && b.interactable);
                if (button == null) return "no button " + w[1] + " to press\n";
                // The listeners are called directly, without any mouse position, and one frame
                // then lets the scene react.
                button.onClick.Invoke();
                Engine.Frame(FrameLength);
                return "";
            case "key" when w.Length == 2 && w[1] == "Escape":
                Input.keydown = KeyCode.Escape;
                Engine.Frame(FrameLength);
                Input.keydown = KeyCode.None;
                return "";
            case "show":
                return Show();
        }
        return "unknown command: " + line + "\n";
    }

    // Active components whose object and its parents are on screen (TowerCanvas is parked far away).
    private static T[] Visible<T>() where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>(false).Where(c => OnScreen(c.transform)).ToArray();

    /// <summary>
    /// The recursion ends at a null parent. Every ancestor must stay within 100 units of x = 0, so
    /// moving TowerCanvas near the board reveals all of its children at once.
    /// </summary>
    private static bool OnScreen(Transform t) => t == null || Math.Abs(t.position.x) < 100 && OnScreen(t.parent);

    public static string Show()
    {
        StringBuilder s = new StringBuilder(Board());
        foreach (Text t in Visible<Text>())
        {
            // Newlines are flattened so each element stays on one line. Alpha is added only while
            // a text is partly transparent.
            s.AppendLine(t.name + ": " + t.text.Replace("\n", " ") + (t.color.a < 1 ? " (alpha " + t.color.a.ToString("0.00", CultureInfo.InvariantCulture) + ")" : ""));
        }
        foreach (Slider t in Visible<Slider>())
        {
            s.AppendLine(t.name + ": " + t.value.ToString("0.00", CultureInfo.InvariantCulture));
        }
        foreach (Image t in Visible<Image>())
        {
            s.AppendLine(t.name + " alpha: " + t.color.a.ToString("0.0", CultureInfo.InvariantCulture));
        }
        // Only names from Panels are reported, in the order FindObjectsOfType returns them.
        s.AppendLine("panels: " + string.Join(", ", Visible<Transform>().Select(t => t.name).Where(Panels.Contains)));
        s.AppendLine("buttons: " + string.Join(", ", Visible<Button>().Where(b => b.interactable).Select(b => b.name)));
        s.AppendLine("fps: " + string.Join(", ", Engine.labels));
        s.AppendLine("sounds: " + string.Join(", ", Engine.sounds));
        s.AppendLine("ads: " + Advertisement.shown);
        // Both counters are reset after being printed, so each show reports only what happened
        // since the previous one.
        Engine.sounds.Clear();
        Advertisement.shown = 0;
        return s.ToString();
    }

    // 12 rows of 20 cells, row y = 0 first as in Level: # wall, > entrance, E exit, O obstacle,
    // a to k the towers t1_1 to t4_3, @ an enemy, + a highlighted free cell.
    private static string Board()
    {
        // Level is built before any check, on every call. Board returns nothing outside the game
        // scene and "no board" while the nodes are missing or the level has no layout.
        string layout = new Level(ValberixGames.currentlevel).layout;
        if (GameObject.Find("GameManager") == null) return "";
        if (GameObject.Find("Node 0-0") == null || layout == null) return "no board\n";
        char[,] cells = new char[20, 12];
        // Layout index c maps to x = c % 20 and y = c / 20, so c = 45 is cell (5, 2). Only the
        // characters #, > and E are kept, and everything else starts as '.'.
        for (int c = 0; c < 240; c++)
        {
            cells[c % 20, c / 20] = "#>E".Contains(layout[c]) ? layout[c] : '.';
        }
        // Positions come from x and z, rounded to whole cells, and height is ignored. Later
        // objects overwrite earlier ones in the same cell. Anything outside the 20 × 12 grid is
        // skipped, including the parked TowerCanvas.
        foreach (GameObject g in Engine.objects.Where(g => g.activeInHierarchy))
        {
            int x = (int)Math.Round(g.transform.position.x), y = (int)Math.Round(g.transform.position.z);
            if (x < 0 || x >= 20 || y < 0 || y >= 12) continue;
            if (g.CompareTag("Enemy")) cells[x, y] = '@';
            else if (g.CompareTag("Turret")) cells[x, y] = (char)('a' + Array.IndexOf(TowerNames, g.name.Substring(0, 4)));
            else if (g.name.StartsWith("Obstacle")) cells[x, y] = 'O';
            else if (g.CompareTag("Node") && g.GetComponentInChildren<MeshRenderer>().enabled) cells[x, y] = '+';
        }
        StringBuilder s = new StringBuilder();
        // Row y = 0 is printed as the first line.
        for (int y = 0; y < 12; y++)
        {
            for (int x = 0; x < 20; x++) s.Append(cells[x, y]);
            s.AppendLine();
        }
        return s.ToString();
    }

    private static GameObject Make(string name, Transform parent = null, string tag = "Untagged")
    {
        GameObject g = new GameObject(name) { tag = tag };
        if (parent != null) g.transform.SetParent(parent);
        return g;
    }

    private static void Collide(GameObject g, float size) => g.AddComponent<Collider>().size = new Vector3(size, size, size);

    private static GameObject MakeButton(string name, Transform parent, Action onclick)
    {
        GameObject g = Make(name, parent);
        g.AddComponent<Button>().onClick.AddListener(onclick);
        return g;
    }

    private static void MakePrefabs()
    {
        node = Make("node", null, "Node");
        Collide(node, 1);
        // A node shows as '+' on the board only while this child renderer is enabled.
        Make("Highlight", node.transform).AddComponent<MeshRenderer>().enabled = false;
        exit = Make("exit");
        exit.AddComponent<Exit>();
        Collide(exit, 1);

        // Each line's tiers chain through upgradePrefab; the second tier of a three-tier line needs a diamond.
        towers = new GameObject[11];
        // The firsts array marks where each line begins: indices 0–2, 3–5, 6–7 and 8–10, with 11
        // as the end bound.
        int[] firsts = { 0, 3, 6, 8, 11 }, costs = { 5, 20, 50, 100 };
        for (int line = 0; line < 4; line++)
        {
            // The loop walks from the top tier down, so towers[i + 1] already exists when
            // upgradePrefab is linked.
            for (int i = firsts[line + 1] - 1; i >= firsts[line]; i--)
            {
                int tier = i - firsts[line];
                towers[i] = Make(TowerNames[i], null, "Turret");
                Turret t = towers[i].AddComponent<Turret>();
                t.upgradePrefab = i + 1 < firsts[line + 1] ? towers[i + 1] : null;
                // For t2_2 (i = 4, tier 1), upgrade leads to t2_3 and needs a diamond. It costs 20
                // × 2 = 40 to upgrade, sells for 20 and fires at rate 2. The two-tier t3 line has
                // no third tier, so t3_2 needs no diamond. For t1_1, the sell price 5 / 2 is 2 by
                // integer division.
                t.requiresdiamondtoupgrade = tier == 1 && t.upgradePrefab != null;
                t.costtoupgrade = costs[line] * (tier + 1);
                t.costtosell = costs[line] * (tier + 1) / 2;
                t.firerate = 1 + tier;
                t.laser = line >= 2;
            }
        }

        enemies = new GameObject[15];
        for (int i = 0; i < enemies.Length; i++)
        {
            enemies[i] = Make("Enemy" + i, null, "Enemy");
            enemies[i].layer = EnemyLayer;
            Collide(enemies[i], 0.5f);
            Enemy e = enemies[i].AddComponent<Enemy>();
            // The stats rise in steps: Enemy14 has 80 health, speed 2.4 and pays 15 money.
            e.health = 10 + 5 * i;
            e.speed = 1 + 0.1f * i;
            e.money = 1 + i;
        }
        obstacles = new[] { Make("ObstacleRock"), Make("ObstacleTree"), Make("ObstacleCrate") };
        store = Make("Store");
        diamondcanvas = Make("DiamondCanvas");
        Make("DiamondsAmountText", diamondcanvas.transform).AddComponent<Text>();
        laserbullet = MakeBullet("LaserBullet", 10);
        gunbullet = MakeBullet("GunBullet", 5);
        audioerror = new AudioClip { name = "error" };
        audioupgrade = new AudioClip { name = "upgrade" };
        audiomenu = new AudioClip { name = "menu" };
    }

    private static GameObject MakeBullet(string name, float damage)
    {
        GameObject g = Make(name, null, "Bullet");
        g.layer = EnemyLayer;
        Collide(g, 0.2f);
        g.AddComponent<Bullet>().damage = damage;
        return g;
    }

    private static void LoadingScene()
    {
        GameObject slider = Make("LoadingSlider");
        slider.AddComponent<Slider>();
        Loading loading = slider.AddComponent<Loading>();
        Make("LoadingText").AddComponent<Text>().text = "Loading";
        // Nothing in this scene starts the game on its own: the player must press Tap to call
        // StartScene.
        MakeButton("Tap", null, loading.StartScene);
    }

    private static void BuildGameScene()
    {
        GameManager gm = Make("GameManager").AddComponent<GameManager>();
        // The mask makes the game manager's raycasts skip layer 8, where the enemies and bullets
        // sit.
        gm.lmignore = 1 << EnemyLayer;
        gm.node = node;
        gm.exit = exit;
        gm.t1_1 = towers[0];
        gm.t1_2 = towers[1];
        gm.t1_3 = towers[2];
        gm.t2_1 = towers[3];
        gm.t2_2 = towers[4];
        gm.t2_3 = towers[5];
        gm.t3_1 = towers[6];
        gm.t3_2 = towers[7];
        gm.t4_1 = towers[8];
        gm.t4_2 = towers[9];
        gm.t4_3 = towers[10];
        gm.enemiesPrefabs = enemies;
        gm.obsPrefabs = obstacles;
        gm.storePrefab = store;
        gm.diamondcanvasPrefab = diamondcanvas;
        gm.laserbulletPrefab = laserbullet;
        gm.gunbulletPrefab = gunbullet;
        gm.audioerror = audioerror;
        gm.audioupgrade = audioupgrade;
        gm.audiomenu = audiomenu;

        GameObject cam = Make("Camera", null, "MainCamera");
        // Half height 6.5 covers 13 units, enough for the 12 rows. Centring at (9.5, 5.5) puts the
        // middle of the 20 × 12 board on screen, and the 90° tilt makes screen up equal +z, which
        // the click mapping assumes.
        cam.AddComponent<Camera>().orthographicSize = 6.5f;
        cam.transform.position = new Vector3(9.5f, 10, 5.5f);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        Make("FPSDisplay").AddComponent<FPSDisplay>();

        GameObject canvas = Make("GameCanvas");
        GameCanvas gc = canvas.AddComponent<GameCanvas>();
        gc.audiomenu = audiomenu;
        Transform running = Make("Running", canvas.transform).transform;
        foreach (string t in new[] { "DiamondsText", "MoneyText", "LevelWaveText", "LivesText" })
        {
            Make(t, running).AddComponent<Text>();
        }
        MakeButton("SpeedButton", running, gc.SpeedHandler).AddComponent<Image>().color = new Color(1, 1, 1, 0.5f);
        MakeButton("PauseButton", running, gc.Pause);
        // Only Pause can be pressed at the start.
        MakeButton("UnpauseButton", running, gc.Unpause).SetActive(false);
        Transform towerbuttons = Make("TowerButtons", running).transform;
        int[] ids = { 0, 3, 6, 8 };
        for (int i = 0; i < ids.Length; i++)
        {
            // Copying the index into a loop local gives each lambda its own value. Capturing i
            // would leave every button reading 4, which is past the end of ids.
            int id = ids[i];
            MakeButton("Tower" + (i + 1), towerbuttons, () => gm.ToPlaceTurret(id));
        }

        GameObject gameover = Make("GameOver", canvas.transform);
        MakeButton("SaveMeButton", gameover.transform, gm.SaveMe);
        GameObject levelend = Make("LevelEnd", canvas.transform);
        foreach (GameObject panel in new[] { gameover, levelend })
        {
            MakeButton("RestartButton", panel.transform, gm.RestartLevel);
            MakeButton("MenuButton", panel.transform, gm.ToMainMenu);
            panel.SetActive(false);
        }

        Transform towercanvas = Make("TowerCanvas").transform;
        // Parked at x = 1000, TowerCanvas and its buttons are hidden from Show and press until
        // something moves it.
        towercanvas.position = new Vector3(1000, 0.7f, 1000);
        MakeButton("UpgradeButton", towercanvas, gm.UpgradeTower);
        Make("UpgradeText", towercanvas).AddComponent<Text>();
        MakeButton("SellButton", towercanvas, gm.SellTower);
        Make("SellText", towercanvas).AddComponent<Text>();
        Make("DiamondUpgrade", towercanvas);
        MakeButton("CancelButton", towercanvas, gm.CancelSelectTower);
    }
}
