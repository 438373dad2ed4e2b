/*
 * Boots the game through the host and checks scene loading, Exit walking back through panels, the
 * main menu buttons, options kept across a reboot, save naming, the info text and the grid
 * overlay. The second class starts in the main scene to check that the game restarts through the
 * managers scene.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : HostTest
{
    [Fact]
    public void BootsIntoTheMainSceneWithTheLoadingScreenClosed()
    {
        string screen = Look();
        // Booting loads the managers and persistent UI scenes before the main scene, and the
        // loading screen ends closed.
        Assert.Contains("scenes: 0-Managers, 1-PersistentUI, 2-MainScene", screen);
        Assert.Contains("panels: none", screen);
    }

    [Fact]
    public void ExitWalksBackThroughThePanels()
    {
        Do("click UIManager.ShowOptionsMenu", "SaveLoadUI");
        Assert.Contains("panels: saveLoad", Look());
        // Each Exit closes the top panel and shows the one opened before it.
        Do("Exit");
        Assert.Contains("panels: optionsMenu", Look());
        Do("Exit");
        Assert.Contains("panels: none", Look());
        // With nothing open, Exit opens the in-game menu; Help and ShowGameInfo toggle their panels.
        Do("Exit");
        Assert.Contains("panels: inGameMenu", Look());
        Do("Help");
        Assert.Contains("panels: keyMappings", Look());
        Do("ShowGameInfo");
        Assert.DoesNotContain("info:", Look());
    }

    [Fact]
    public void MainMenuOffersContinueOnlyWithALastSaveAndNewGameLoadsTheMainScene()
    {
        // With no save yet, the main menu shows no Continue button.
        Do("QuitGame");
        string menu = Look();
        Assert.Contains("main menu: New Game, Quit", menu);
        Assert.DoesNotContain("2-MainScene", menu);

        // The wait gives the asynchronous scene load time to finish before looking.
        Do("click UIManager.MainMenuNewGameBtn 2-MainScene", "wait 1.5");
        Assert.Contains("2-MainScene", Look());
        Assert.Contains("panels: none", Look());

        Do("SaveLoadUI", "type first", "click UIManager.SaveLoadMenuSaveBtn");
        // Loading a scene or a save unloads every other scene but the managers and the UI.
        SceneManager.Register("3-Extra", () => { });
        // Both New Game and Continue run after an extra scene is added, to show neither keeps it.
        foreach (var load in new[] { "click UIManager.MainMenuNewGameBtn 2-MainScene", "click UIManager.MainMenuContinueBtn x" })
        {
            SceneManager.LoadSceneAsync("3-Extra", LoadSceneMode.Additive);
            Do("wait 0.1", load, "wait 1.5");
            Assert.DoesNotContain("3-Extra", Look());
        }
        Do("QuitGame");
        // The save made above now makes Continue appear.
        Assert.Contains("main menu: Continue, New Game, Quit", Look());
        Do("click UIManager.MainMenuQuitBtn");
        Assert.True(game.quit);
    }

    [Fact]
    public void OptionsApplyChangesTheSpeedsAndKeepsThemAfterARestart()
    {
        Do("click UIManager.ShowOptionsMenu");
        Assert.Contains("optionsMoveSpeedSlider 0.2", Look());
        // Slider values 0.6 and 0.4 become a move speed of 0.9 and a game speed multiplier of 2
        // once Apply is pressed.
        Do("slider optionsMoveSpeedSlider 0.6", "slider optionsGameSpeedSlider 0.4", "click UIManager.OptionsMenuApplyBtn");
        Assert.Equal(0.9f, GameManager.Instance.playerMoveSpeed, 3);
        Assert.Equal(2f, GameManager.Instance.playerGameSpeedMultiplier, 3);
        Assert.True(File.Exists(Path.Combine(saves, "PlayerPrefs.prefs")));

        // Booting again in the same saves folder reads the prefs file back, so the applied values
        // survive.
        game.Boot();
        Assert.Equal(0.9f, GameManager.Instance.playerMoveSpeed, 3);
        Assert.Equal(2f, GameManager.Instance.playerGameSpeedMultiplier, 3);
    }

    [Fact]
    public void AnEmptyNameSavesUnderADateName()
    {
        Do("SaveLoadUI", "type", "click UIManager.SaveLoadMenuSaveBtn");
        var saved = Directory.GetFiles(saves, "*.fact").Select(Path.GetFileName).ToArray();
        Assert.Single(saved);
        // The name is a four-digit field and five two-digit fields joined by dashes, then the
        // .fact extension.
        Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d\.fact$"), saved[0]);

        // Loading with an empty name does nothing.
        Do("click UIManager.SaveLoadMenuLoadBtn");
        Assert.Contains("panels: saveLoad", Look());
    }

    [Fact]
    public void TheMouseCellShowsInTheInfoText()
    {
        Do("cell 5 6");
        Assert.Contains("info: mouse cell 5, 6", Look());
        Do("cell -3 4");
        Assert.Contains("info: mouse cell -", Look());
    }

    [Fact]
    public void ShowGridDrawsTheNumbersAndDebugListsTheCells()
    {
        var player = Object.FindFirstObjectByType<PlayerMovement>();
        Do("ShowGrid");
        Assert.True(Field<GameObject>(player, "numbersGrid").activeSelf);
        Do("ShowGrid");
        Assert.False(Field<GameObject>(player, "numbersGrid").activeSelf);

        Do("ConstructModeToggle");
        Place(2, 2, 3);
        // With a machine placed at (2, 3), debug level 1 logs that cell in grid form.
        Do("ActivateDebug 1");
        Assert.True(Logged("Cell (2, 0, 3)"));
    }
}

public class SceneStarterTests : HostTest
{
    public SceneStarterTests() : base("2-MainScene")
    {
    }

    [Fact]
    public void OpeningTheMainSceneFirstRestartsThroughSceneZero()
    {
        // Starting in the main scene logs that the game manager was not set up, then reloads
        // through scene 0 so the managers come first.
        Assert.True(Logged("Game Manager Not Initiated"));
        Assert.Contains("scenes: 0-Managers, 1-PersistentUI, 2-MainScene", Look());
        Assert.NotNull(GameManager.Instance.buildSystemBase);
    }
}
