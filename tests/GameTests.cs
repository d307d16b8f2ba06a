using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

// The game's state is static (ValberixGames, the scene, PlayerPrefs), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the player does: its scenes on the stand-in, frames and typed commands. With seed 1
/// the board of levels 0 to 2 has obstacles at (12,1) (2,2) (9,3) (8,4) (2,5) (7,5) (2,6) (16,6) (18,7)
/// (4,8) (12,8) (1,10), and wave 1's enemy walks down to row 7 and along it.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a file that does not exist yet;
    /// Load then falls back to firsttime = 1 and the first-run bonus of 100 diamonds is paid.
    /// </summary>
    private string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");

    // Starts a level with its own PlayerPrefs file and taps through the loading screen.
    private void Play(int level)
    {
        // This is set before Begin so that Load reads this test's file; setting path also drops
        // the keys cached from the previous test.
        PlayerPrefs.path = prefs;
        // Seed 1 fixes the obstacle layout listed in the class summary, which the cell coordinates
        // in the tests rely on.
        UnityEngine.Random.InitState(1);
        // extradamage is static and one test raises it to 1, so it is reset here for the tests
        // that follow.
        ValberixGames.extradamage = 0;
        Player.Begin(level);
        // Two seconds is more than the loading screen needs to show Tap (the first test sees it
        // after 1.9 s); the tap opens the level, and the 0.1 s wait runs the frame that builds it.
        Run("wait 2", "press Tap", "wait 0.1");
        // The sounds and ad count from loading and the bonus are dropped, so assertions see only
        // what the test itself causes.
        Engine.sounds.Clear();
        Advertisement.shown = 0;
    }

    private static void Run(params string[] commands)
    {
        // Player.Run returns an empty string on success and a message otherwise (see the refused
        // UpgradeButton press), so any refused command fails the test here.
        foreach (string c in commands) Assert.Equal("", Player.Run(c));
    }

    private static bool Until(Func<bool> done, float seconds)
    {
        // Time advances in 0.1 s steps; done is checked once more after the loop, so a condition
        // met on the last step still counts, and false means it timed out.
        for (float t = 0; t < seconds && !done(); t += 0.1f) Run("wait 0.1");
        return done();
    }

    /// <summary>
    /// The first 12 lines of Show are the board rows, indexed as Board()[y][x]: obstacle (12,1) is
    /// the 'O' at index 12 of Board()[1].
    /// </summary>
    private static string[] Board() => Player.Show().Split('\n').Take(12).ToArray();
    private static GameObject[] Enemies() => GameObject.FindGameObjectsWithTag("Enemy");
    private static GameObject[] Turrets() => GameObject.FindGameObjectsWithTag("Turret");
    private static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    private static void Clear()
    {
        // Destroy only takes effect at the end of a frame, so the short wait is what actually
        // removes the enemies.
        foreach (GameObject g in Enemies()) UnityEngine.Object.Destroy(g);
        Run("wait 0.02");
    }

    private static GameManager Manager() => GameObject.Find("GameManager").GetComponent<GameManager>();
    /// <summary>
    /// GameObject.Find sees only active objects, so this is false both for a hidden object and for
    /// a missing one.
    /// </summary>
    private static bool Active(string name) => GameObject.Find(name) != null;

    [Fact]
    public void LoadingScreen_LoadsProgress_FillsTheSlider_PulsesTap_AndOpensTheSceneOnATap()
    {
        // With firsttime=0 already saved, no bonus is paid, so the diamonds must come from the
        // file: 7.
        File.WriteAllText(prefs, "diamonds=7\nfirsttime=0\n");
        PlayerPrefs.path = prefs;
        // Starting at time scale 0 shows that the loading screen resets it to 1.
        Time.timeScale = 0;
        Player.Begin(0);
        Run("wait 0.4");
        Assert.Equal(7, ValberixGames.diamonds);
        Assert.Equal(1, Time.timeScale);
        float value = GameObject.Find("LoadingSlider").GetComponent<Slider>().value;
        Assert.InRange(value, 0.1f, 0.8f);

        Run("wait 1.5");
        Assert.Equal("Tap", Text("LoadingText"));
        Assert.Equal(1, GameObject.Find("LoadingSlider").GetComponent<Slider>().value);
        Assert.InRange(GameObject.Find("LoadingText").GetComponent<Text>().color.a, 0.01f, 0.99f);
        // Even with the slider full, the level is not opened until Tap is pressed.
        Assert.False(Active("GameManager"));

        Run("press Tap", "wait 0.1");
        Assert.True(Active("GameManager"));
    }

    [Fact]
    public void Board_FollowsTheLayout_WithObstaclesThatLeaveTheRoute()
    {
        Play(0);
        string[] board = Board();
        Assert.Equal("####################", board[0]);
        // Row 5 holds the entrance '>' at x 0 and the exit 'E' at x 19, with the seeded obstacles
        // (2,5) and (7,5) between them.
        Assert.Equal(">.O....O...........E", board[5]);
        Assert.Equal("####################", board[11]);
        // Seed 1 places 12 obstacles; the range only checks that their count is plausible.
        Assert.InRange(string.Concat(board).Count(c => c == 'O'), 10, 19);
        Run("wait 5");
        Node last = Enemies()[0].GetComponent<Enemy>().path.Last();
        Assert.Equal((19, 5), (last.x, last.y));
    }

    [Fact]
    public void Level2_BuildsTheOpenBoardOfLevel1()
    {
        Play(2);
        string[] board = Board();
        Assert.Equal('>', board[5][0]);
        Assert.Equal('E', board[5][19]);
        // Columns 1 to 18 of rows 1 to 10 are the inside of the board, so no wall may appear
        // there.
        Assert.DoesNotContain('#', string.Concat(board.Skip(1).Take(10).Select(r => r.Substring(1, 18))));
    }

    [Fact]
    public void FirstRunBonus_IsShownOnTheDiamondCanvas_AndSavedAtOnce()
    {
        Play(0);
        // The prefs file is new, so the bonus is paid, shown on the diamond canvas and written to
        // the file at once.
        Assert.Equal(100, ValberixGames.diamonds);
        Assert.Equal("+100", Text("DiamondsAmountText"));
        string saved = File.ReadAllText(prefs);
        Assert.Contains("diamonds=100", saved);
        Assert.Contains("firsttime=0", saved);
    }

    [Fact]
    public void Waves_SpawnAfterFiveQuietSeconds_OneEnemyOfPrefab0AtWave1()
    {
        Play(1);
        // At 4.8 s the first wave has not spawned; by 5.1 s wave 1 has started with one enemy.
        Run("wait 4.8");
        Assert.Empty(Enemies());
        Run("wait 0.3");
        Assert.Equal(1, ValberixGames.currentwave);
        Assert.StartsWith("Enemy0", Assert.Single(Enemies()).name);
    }

    [Fact]
    public void Waves_Wave8HasSevenStaggeredEnemies_AnAdEvery20th_AndNothingAfter100()
    {
        Play(1);
        // Setting the wave to 7 makes the next spawn wave 8.
        ValberixGames.currentwave = 7;
        Run("wait 5.1");
        GameObject[] e = Enemies();
        Assert.Equal(7, e.Length);
        Assert.StartsWith("Enemy0", e[0].name);
        // Adding 0.1 to each waittime and rounding gives 0, 1, …, 6, so the seven enemies leave
        // one second apart.
        Assert.Equal(Enumerable.Range(0, 7).Select(i => (float)i), e.Select(g => (float)Math.Round(g.GetComponent<Enemy>().waittime + 0.1f)));

        Clear();
        // The next wave is 20, the first multiple of 20, which shows one ad.
        ValberixGames.currentwave = 19;
        Run("wait 5.1");
        Assert.Equal(20, ValberixGames.currentwave);
        Assert.Equal(1, Advertisement.shown);

        Clear();
        // Wave 100 is the last one, so no wave 101 spawns.
        ValberixGames.currentwave = 100;
        Run("wait 5.1");
        Assert.Equal(100, ValberixGames.currentwave);
        Assert.Empty(Enemies());
    }

    [Fact]
    public void Enemies_WalkTheirRouteIntoTheExit_AndGoAroundATowerPlacedOnIt()
    {
        Play(1);
        Run("wait 5.5");
        Enemy enemy = Enemies()[0].GetComponent<Enemy>();
        // Raising the health keeps the tower about to be placed from killing the enemy before it
        // reaches the exit.
        enemy.health = 1000;
        Assert.Contains(enemy.path, n => n.x == 10 && n.y == 7);
        // Placing a tower on cell (10,7) of the route must make the enemy find a new route that
        // still ends at the exit (19,5).
        Run("press Tower1", "click 10 7");
        Assert.DoesNotContain(enemy.path, n => n.x == 10 && n.y == 7);
        Assert.Equal((19, 5), (enemy.path.Last().x, enemy.path.Last().y));

        bool crossed = false;
        Assert.True(Until(() =>
        {
            // This records whether the enemy ever stood on the blocked cell; the wait ends when it
            // reaches the exit and lives drop from 10 to 9.
            crossed |= enemy != null && Math.Round(enemy.transform.position.x) == 10 && Math.Round(enemy.transform.position.z) == 7;
            return ValberixGames.lives == 9;
        }, 40));
        Assert.False(crossed);
    }

    [Fact]
    public void PlacingATower_HighlightsFreeCells_TakesItsCost_AndBlocksItsCell()
    {
        Play(1);
        Run("press Tower2");
        // While Tower2 is being placed, every free cell shows '+': row 1 has walls at both ends
        // and the seeded obstacle at x 12.
        Assert.Equal("#+++++++++++O++++++#", Board()[1]);
        Assert.False(Active("TowerButtons"));

        Run("click 10 7");
        // Money goes from 30 to 10, so Tower2 costs 20.
        Assert.Equal(10, ValberixGames.money);
        Assert.StartsWith("t2_1", Assert.Single(Turrets()).name);
        Assert.DoesNotContain('+', string.Concat(Board()));
        Assert.True(Active("TowerButtons"));
        Run("wait 5.1");
        Assert.DoesNotContain(Enemies()[0].GetComponent<Enemy>().path, n => n.x == 10 && n.y == 7);
    }

    [Fact]
    public void Placement_IsRefusedOnAWall_AnOccupiedCell_AnEnemy_TooLittleMoney_OrACutRoute()
    {
        Play(1);
        // Column 10 is free from row 1 to 10: the tenth tower would cut the route, and the money stays.
        ValberixGames.money = 1000;
        for (int row = 1; row <= 10; row++)
        {
            Run("press Tower1", "click 10 " + row);
        }
        Assert.Equal(9, Turrets().Length);
        // The nine towers cost 1000 − 955 = 45, so Tower1 costs 5, and the refused tenth cost
        // nothing.
        Assert.Equal(955, ValberixGames.money);
        Assert.Equal("error", Engine.sounds.Last());

        Engine.sounds.Clear();
        // Each press of Tower1 plays "menu"; (0,1) is a wall and gives "error", the free cell
        // (3,3) takes a tower with "upgrade", and (3,3) again is occupied and gives "error".
        Run("press Tower1", "click 0 1", "press Tower1", "click 3 3", "press Tower1", "click 3 3");
        Assert.Equal(10, Turrets().Length);
        Assert.Equal(new[] { "menu", "error", "menu", "upgrade", "menu", "error" }, Engine.sounds);

        // Four is less than Tower1's cost of 5, so this placement must be refused without a
        // charge.
        ValberixGames.money = 4;
        Run("press Tower1", "click 5 5");
        Assert.Equal(4, ValberixGames.money);
        Assert.Equal(10, Turrets().Length);

        // The highlight under an enemy is hidden while it stands there, and a tower is refused there.
        ValberixGames.money = 1000;
        // Seven seconds lets wave 1's enemy enter the board.
        Run("wait 7");
        Transform enemy = Enemies()[0].transform;
        // The enemy's x and z, rounded, are the board cell it stands on.
        int x = (int)Math.Round(enemy.position.x), y = (int)Math.Round(enemy.position.z);
        Run("press Tower1", "wait 0.02");
        Assert.False(GameObject.Find("Node " + x + "-" + y).GetComponentInChildren<MeshRenderer>().enabled);
        // After 1.5 s the enemy has moved on, so its old cell is highlighted again; the click then
        // uses the enemy's new cell.
        Run("wait 1.5");
        Assert.True(GameObject.Find("Node " + x + "-" + y).GetComponentInChildren<MeshRenderer>().enabled);
        Run("click " + (int)Math.Round(enemy.position.x) + " " + (int)Math.Round(enemy.position.z));
        Assert.Equal(10, Turrets().Length);
    }

    [Fact]
    public void SelectingATower_ShowsItsCosts_UpgradeSwapsTheTier_AndSaleRefundsAndFreesTheCell()
    {
        Play(0);
        // The second click on (3,3) selects the tower just built, and the tower canvas moves to
        // its x of 3.
        Run("press Tower1", "click 3 3", "click 3 3");
        Assert.Equal(3, GameObject.Find("TowerCanvas").transform.position.x);
        Assert.Equal("-$5", Text("UpgradeText"));
        Assert.Equal("+$2", Text("SellText"));
        Assert.False(Active("DiamondUpgrade"));

        Run("press UpgradeButton", "click 3 3");
        Assert.StartsWith("t1_2", Assert.Single(Turrets()).name);
        // Money: 30 − 5 for the build − 5 for the upgrade = 20. The next tier asks for a diamond,
        // so the following upgrade costs 10 money and 1 diamond: 100 → 99.
        Assert.Equal(20, ValberixGames.money);
        Assert.True(Active("DiamondUpgrade"));
        Run("press UpgradeButton", "click 3 3");
        Assert.StartsWith("t1_3", Assert.Single(Turrets()).name);
        Assert.Equal(10, ValberixGames.money);
        Assert.Equal(99, ValberixGames.diamonds);

        Run("press SellButton");
        // Selling the top tier refunds 7 (10 → 17), and the canvas is moved off the board to x
        // 1000.
        Assert.Equal(17, ValberixGames.money);
        Assert.Empty(Turrets());
        Assert.Equal(1000, GameObject.Find("TowerCanvas").transform.position.x);
        // Cancel only hides the canvas; the tower stays.
        Run("press Tower1", "click 3 3", "click 3 3", "press CancelButton");
        Assert.Single(Turrets());
        Assert.Equal(1000, GameObject.Find("TowerCanvas").transform.position.x);
    }

    [Fact]
    public void Upgrade_NeedsADiamondWhereTheTowerAsks_AndTheTopTierHasNone()
    {
        Play(0);
        ValberixGames.diamonds = 0;
        // With no diamonds, the second upgrade opens the store instead, leaving the tower at tier
        // 2 and money at 20.
        Run("press Tower1", "click 3 3", "click 3 3", "press UpgradeButton", "click 3 3", "press UpgradeButton");
        Assert.StartsWith("t1_2", Assert.Single(Turrets()).name);
        Assert.Equal(20, ValberixGames.money);
        Assert.True(Active("Store(Clone)"));

        ValberixGames.diamonds = 1;
        // With one diamond the tower reaches tier 3, the top one, where the upgrade button is no
        // longer interactable and the press is refused.
        Run("click 3 3", "press UpgradeButton", "click 3 3");
        Assert.False(GameObject.Find("UpgradeButton").GetComponent<Button>().interactable);
        Assert.Equal("no button UpgradeButton to press\n", Player.Run("press UpgradeButton"));
    }

    [Fact]
    public void Towers_ShootEnemies_HitsAddExtraDamage_AndAKillPaysItsMoney()
    {
        Play(1);
        // Wave 1's enemy starts at 12 health, and with extradamage 1 each hit takes 6, so two hits
        // kill it.
        ValberixGames.extradamage = 1;
        Run("press Tower1", "click 3 6", "wait 5.1");
        Enemy enemy = Enemies()[0].GetComponent<Enemy>();
        Assert.Equal(12, enemy.health);
        Assert.True(Until(() => enemy.health < 12, 5));
        Assert.Equal(6, enemy.health);
        Assert.True(Until(() => Enemies().Length == 0, 5));
        // 30 − 5 for the tower + 1 for the kill = 26, and no life was lost.
        Assert.Equal(26, ValberixGames.money);
        Assert.Equal(10, ValberixGames.lives);
    }

    [Fact]
    public void AnEnemyAtTheExitCostsALife_AndAtZeroTheGameIsOver()
    {
        Play(1);
        ValberixGames.lives = 2;
        // The next spawn is wave 2, and the speed button runs the game at 3x to reach the exit
        // sooner.
        ValberixGames.currentwave = 1;
        Run("press SpeedButton");
        Assert.True(Until(() => ValberixGames.lives < 2, 20));
        Assert.Equal(1, ValberixGames.lives);
        Assert.True(Active("Running"));

        // Lives 1 → 0 triggers game over, which shows one ad.
        Assert.True(Until(() => ValberixGames.lives == 0, 5));
        Assert.True(Active("GameOver"));
        Assert.False(Active("Running"));
        Assert.Equal(1, Advertisement.shown);
        Run("wait 0.02");
        // Game over clears the enemies and stops the waves, so the wave stays at 2 even after 10
        // more seconds.
        Assert.Empty(Enemies());
        Run("wait 10");
        Assert.Empty(Enemies());
        Assert.Equal(2, ValberixGames.currentwave);
    }

    [Fact]
    public void SaveMe_Spends100DiamondsFor5Lives_OrOpensTheStore()
    {
        Play(1);
        // The first-run bonus gives exactly the 100 diamonds that the first Save Me takes, for 5
        // lives, after which the waves resume.
        Manager().GameOver();
        Run("press SaveMeButton");
        Assert.Equal(0, ValberixGames.diamonds);
        Assert.Equal(5, ValberixGames.lives);
        Assert.True(Active("Running"));
        Assert.False(Active("GameOver"));
        Run("wait 5.1");
        Assert.Equal(1, ValberixGames.currentwave);

        Manager().GameOver();
        // With no diamonds left, Save Me opens the store, and the game-over screen stays.
        Run("press SaveMeButton");
        Assert.True(Active("Store(Clone)"));
        Assert.True(Active("GameOver"));
    }

    [Fact]
    public void KillingTheLastEnemyOfWave100_EndsTheLevel_PaysTenDiamonds_AndSaves()
    {
        Play(3);
        // Wave 8 spawns its seven enemies; setting the wave to 100 afterwards makes killing them
        // the end of the last wave.
        ValberixGames.currentwave = 7;
        Run("wait 5.1");
        ValberixGames.currentwave = 100;
        GameObject[] e = Enemies();
        for (int i = 0; i < e.Length; i++)
        {
            Assert.False(Active("LevelEnd"));
            e[i].GetComponent<Enemy>().DealDamage(1000);
            // The last two die in the same frame.
            if (i != e.Length - 2) Run("wait 0.02");
        }
        Assert.True(Active("LevelEnd"));
        Assert.False(Active("Running"));
        Assert.Equal(3, ValberixGames.highestlevelcompleted);
        // 100 from the bonus + 10 for the level = 110.
        Assert.Equal(110, ValberixGames.diamonds);
        Assert.Contains("highestlevelcompleted=3", File.ReadAllText(prefs));
        Run("wait 6");
        Assert.Empty(Enemies());
    }

    [Fact]
    public void Hud_ShowsDiamondsMoneyLivesLevelAndWave_ZeroPadded()
    {
        Play(4);
        ValberixGames.money = 42;
        Run("wait 0.02");
        // Diamonds and money are padded to five digits (100 → "00100"), the level to two and the
        // wave to three.
        Assert.Equal("00100", Text("DiamondsText"));
        Assert.Equal("00042", Text("MoneyText"));
        Assert.Equal("10", Text("LivesText"));
        Assert.Equal("Level 04\nWave 000/100", Text("LevelWaveText"));
    }

    [Fact]
    public void Speed_TogglesBetween1xAnd3x_AndUnpauseReturnsToTheChosenSpeed()
    {
        Play(0);
        Run("press SpeedButton");
        Assert.Equal(3, Time.timeScale);
        // The speed button is fully opaque at 3x and half transparent at 1x.
        Assert.Equal(1, GameObject.Find("SpeedButton").GetComponent<Image>().color.a);
        Run("press PauseButton");
        Assert.Equal(0, Time.timeScale);
        Run("press UnpauseButton");
        Assert.Equal(3, Time.timeScale);
        Assert.False(Active("UnpauseButton"));
        Run("press SpeedButton");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0.5f, GameObject.Find("SpeedButton").GetComponent<Image>().color.a);
    }

    [Fact]
    public void Restart_ReturnsToTheSameLevel_AndEscapeGoesToTheMainMenu_ThroughTheLoadingScreen()
    {
        Play(2);
        Manager().GameOver();
        Run("press RestartButton");
        Assert.True(Active("LoadingSlider"));
        Run("wait 2", "press Tap", "wait 0.1");
        Assert.Equal(2, ValberixGames.currentlevel);
        Assert.True(Active("Running"));

        Run("key Escape");
        Assert.True(Active("LoadingSlider"));
        Run("wait 2", "press Tap", "wait 0.1");
        // Escape names the main menu as the scene to load; no objects remain after it opens.
        Assert.Equal("MainMenuScene", ValberixGames.scenetoload);
        Assert.Empty(Engine.objects);
    }

    [Fact]
    public void FpsLabel_ShowsFrameTimeAndFps()
    {
        Play(0);
        Run("wait 3");
        // The 0.02 s frames of wait give 20.0 ms, and 1000 / 20 = 50 fps.
        Assert.Equal("20.0 ms (50 fps)", Assert.Single(Engine.labels));
    }

    [Fact]
    public void SavedProgress_SurvivesARestartOfTheProgram_AndTheBonusComesOnce()
    {
        // FinishLevel saves highestlevelcompleted 5 and 110 diamonds to this test's prefs file;
        // the statics are then wiped so that the second Play can only get them back by loading
        // that file.
        Play(5);
        Manager().FinishLevel();
        ValberixGames.diamonds = 0;
        ValberixGames.highestlevelcompleted = -1;
        ValberixGames.firsttime = true;

        Play(0);
        Assert.Equal(110, ValberixGames.diamonds);
        Assert.Equal(5, ValberixGames.highestlevelcompleted);
        Assert.False(ValberixGames.firsttime);
        // firsttime was saved as 0, so no second bonus canvas appears.
        Assert.False(Active("DiamondCanvas(Clone)"));
    }
}
