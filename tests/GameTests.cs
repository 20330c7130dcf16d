/*
 * These tests play the single-player game end to end, each in its own Host process, through typed
 * commands that click, type, slide, press keys and wait. Results are read back from Show output,
 * from the printed log through Expect and from the files under the game's data directory. Position
 * pulls coordinates out of Show output, and the multiplayer tests use it as well. SavedWorld is
 * built once for SavedWorldTests: a first game breaks the rock below the spawn and saves, and each
 * test then plays its own copy of that data.
 */
using static GameTests;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The single-player game, through the example's scenes and the game's code, as a user plays it.</summary>
public class GameTests
{
    internal static (float x, float y) Position(string shown, string name)
    {
        // Matches the object's name, one word, then the opening of its position, e.g.
        // "Player(Clone) active at (100, 100" gives (100, 100); the invariant culture keeps the
        // dot as the decimal separator.
        var match = Regex.Match(shown, Regex.Escape(name) + @" \w+ at \(([-\d.]+), ([-\d.]+)");
        Assert.True(match.Success, $"{name} was not shown in:\n{shown}");
        return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void QuitButtonEndsTheGame()
    {
        using var host = new Host();
        host.Send("wait 0.1", "click QuitButton");
        // Exited waits up to 20 seconds for the process to end.
        Assert.True(host.Exited(20));
    }

    [Fact]
    public void LoginWithNoServerOpensTheMenuOffline()
    {
        // The host's default redirect leaves no account server to reach, so the login still opens
        // the menu, but with an empty username.
        using var host = new Host().MenuOffline();
        Assert.Contains("text=\"\"", host.Show("Username"));
        host.Send("click Multiplayer");
        host.Expect("Multiplayer is not clickable");
    }

    [Fact]
    public void WorldOptionsChangeTheMapPreview()
    {
        using var host = new Host().MenuOffline();
        var picture = Path.Combine(host.Data, "preview.ppm");
        // The "shot" command writes the MapPreview image as a plain-text PPM into the data
        // directory, and the test waits for "wrote" before reading it.
        host.Send("click NewWorld", "wait 0.1", "slide mapSize 60", "type seed 5", $"shot MapPreview {picture}");
        host.Expect("wrote");
        Assert.Contains("text=\"60\"", host.Show("mapSizeValue"));
        Assert.Contains("mapSize=60,", host.Show("TransmittedDataManager"));
        Assert.Contains("seed=5,", host.Show("TransmittedDataManager"));
        var pixels = File.ReadAllText(picture).Split(new[] { ' ', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        // Header tokens P3, width 60, height 60 and maximum 255, then the first pixel: 51, 102,
        // 229 is about 0.2, 0.4, 0.9 of 255, the colour that tile "0,0" shows in the generation
        // test.
        Assert.Equal(new[] { "P3", "60", "60", "255", "51", "102", "229" }, pixels.Take(7));
        // Four header tokens and three tokens per pixel: pixel (30, 30) of a 60-wide image is
        // number 30*60+30 = 1830, so its red value is token 4+3*1830 = 5494, and +2 is its blue
        // value.
        int centre = 4 + 3 * (30 * 60 + 30);
        Assert.NotEqual("229", pixels[centre + 2]);
    }

    [Fact]
    public void CreatingAWorldNeedsANameThenSavesItAndOpensTheGame()
    {
        using var host = new Host().MenuOffline();
        host.Send("click NewWorld", "wait 0.1", "click CreateWorld", "wait 0.2");
        Assert.Contains("CreateMenu active", host.Show("CreateMenu"));
        // With an empty world name the game stays on CreateMenu; the saves directory must already
        // exist, since GetFiles throws on a missing one.
        Assert.Empty(Directory.GetFiles(Path.Combine(host.Data, "saves")));

        host.Send("type worldName Isle", "click CreateWorld", "wait 0.2");
        Assert.Contains("WorldGeneration active", host.Show("WorldGeneration"));
        Assert.True(File.Exists(host.SaveFile("Isle")));
    }

    [Fact]
    public void MenusSwitchByMenuAndByName()
    {
        using var host = new Host().MenuOffline();
        host.Send("click LoadWorld");
        Assert.Contains("SavesMenu active", host.Show("SavesMenu"));
        Assert.Contains("MainMenu inactive", host.Show("MainMenu"));
        host.Send("click SavesBack", "click NewWorld");
        Assert.Contains("CreateMenu active", host.Show("CreateMenu"));
        Assert.Contains("MainMenu inactive", host.Show("MainMenu"));
    }

    [Fact]
    public void GenerationLaysTilesAndPropsThenPlacesThePlayer()
    {
        using var host = new Host().NewWorld("Isle");
        // A new world places the player at (100, 100).
        Assert.Equal((100, 100), Position(host.Show("Player(Clone)"), "Player(Clone)"));
        Assert.Contains("GenerationOverlay inactive", host.Show("GenerationOverlay"));
        Assert.Contains("color=RGBA(0.000, 0.800, 0.000", host.Show("TileGenerationText"));
        Assert.Contains("color=RGBA(0.200, 0.400, 0.900", host.Show("0,0"));
        // The cell named "100,99" is the one just below the spawn; it holds a Rock with 5 hp.
        Assert.Contains("currentProp=Rock, currentHp=5", host.Show("100,99"));
    }

    [Fact]
    public void WalkingJumpsToTheNextCellAndTheCameraFollows()
    {
        using var host = new Host().NewWorld("Isle");
        host.Send("key d", "wait 0.6");
        Assert.Equal((101, 100), Position(host.Show("Player(Clone)"), "Player(Clone)"));
        // The graphics object is drawn 0.08 below the player's cell.
        Assert.Equal((101, 99.92f), Position(host.Show("PlayerGfx"), "PlayerGfx"));
        var camera = host.Show("Camera");
        // After 0.6 seconds the camera is still catching up, so only a range between the old cell
        // and the new one is checked.
        Assert.InRange(Position(camera, "Camera").x, 100.6f, 101f);
        Assert.Contains("offset=(0.00, 0.00, -10.00)", camera);
    }

    [Fact]
    public void HittingAPropUntilItBreaksRewardsTheInventoryAndRecordsTheChange()
    {
        using var host = new Host().NewWorld("Isle");
        // Pressing s toward the rock below hits it instead of moving: its hp goes from 5 to 4 and
        // a "-1" damage text appears.
        host.Send("key s", "wait 0.5");
        Assert.Contains("currentHp=4", host.Show("100,99"));
        Assert.Contains("text=\"-1\"", host.Show("DamageText"));
        // Four more hits make five in all, bringing the rock to 0 hp; the cell then holds a plain
        // tile and the stone is in the first slot.
        for (int hit = 0; hit < 4; hit++) host.Send("key s", "wait 0.5");
        Assert.Contains("Tile(Clone) active", host.Show("100,99"));
        Assert.Contains("content={item=Stone, amount=1}", host.Show("Slot"));

        host.Send("wait 5");
        host.Expect("Auto save!");
        var save = File.ReadAllText(host.SaveFile("Isle"));
        // Waiting 5 seconds reaches the auto save, which records the broken prop at (100, 99) with
        // 0 hp and a null propSettingsId.
        Assert.Matches(@"""x"": 100\.0,\s+""y"": 99\.0\s+},\s+""hp"": 0\.0,\s+""propSettingsId"": null", save);
    }

    [Fact]
    public void TheWorldIsSavedEveryFiveSeconds()
    {
        using var host = new Host().NewWorld("Isle");
        host.Send("key d", "wait 0.6");
        host.Show("Player(Clone)");
        // Until the first auto save the file holds no player state, even though the player has
        // moved.
        Assert.Contains("\"playerStateData\": null", File.ReadAllText(host.SaveFile("Isle")));
        host.Send("wait 5");
        host.Expect("Auto save!");
        Assert.Matches(@"""playerStateData"": {\s+""position"": {\s+""x"": 101\.0", File.ReadAllText(host.SaveFile("Isle")));
    }

    [Theory]
    [InlineData("Astar")]
    [InlineData("Ahstar")]
    public void TheEnemyStepsTowardThePlayer(string algorithm)
    {
        using var host = new Host().MenuOffline();
        // The "set" command changes the AstarDisplay field in place, so both algorithms are run
        // against the same new world.
        host.Send("click NewWorld", "wait 0.1", "type worldName Isle", "click CreateWorld", "wait 0.1", $"set AstarDisplay pathfindingAlgorithm {algorithm}");
        host.Send("wait 2");
        var (x, y) = Position(host.Show("Enemy"), "Enemy");
        // Within two seconds the enemy must come within a Manhattan distance of 2 of the spawn at
        // (100, 100).
        Assert.True(System.Math.Abs(100 - x) + System.Math.Abs(100 - y) <= 2, $"the enemy is still at {x}, {y}");
    }

    [Fact]
    public void InspectorToolsFetchMenusAndSlotsAndApplyTheOffset()
    {
        using var host = new Host().MenuOffline();
        host.Send("set MenuManager fetchMenus true");
        // The fetchMenus switch fills the list with the five menus and turns itself back off.
        Assert.Contains("menus=[MainMenu, CreateMenu, SavesMenu, ServerMenu, ServerData], fetchMenus=False", host.Show("MenuManager"));
        host.Send("click NewWorld", "wait 0.1", "type worldName Isle", "click CreateWorld", "wait 1", "set Inventory fetchSlots true", "set PlayerGfx manualOffset true");
        // The slot list holds 8 slots after fetchSlots, which also turns itself back off.
        Assert.Contains("slots=[Slot, Slot, Slot, Slot, Slot, Slot, Slot, Slot], fetchSlots=False", host.Show("Inventory"));
        var gfx = host.Show("PlayerGfx");
        Assert.Contains("manualOffset=False", gfx);
        // manualOffset turns itself back off as well, and the graphics keep their 0.08 offset
        // below the cell.
        Assert.Equal((100, 99.92f), Position(gfx, "PlayerGfx"));
    }
}

/// <summary>A world saved by a first game: the rock below the spawn broken, its stone in the inventory.</summary>
public class SavedWorld
{
    public readonly string Data;

    /// <summary>
    /// The class fixture builds this once for all of SavedWorldTests: five hits break the rock, the
    /// auto save runs, and the game quits so its files are complete.
    /// </summary>
    public SavedWorld()
    {
        using var host = new Host().NewWorld("Isle");
        for (int hit = 0; hit < 5; hit++) host.Send("key s", "wait 0.5");
        host.Send("wait 5");
        host.Expect("Auto save!");
        Assert.True(host.Quit());
        Data = host.Data;
    }

    public Host Play()
    {
        // Each test gets a fresh copy of the saved data directory, so deleting or changing a save
        // in one test leaves the others untouched.
        var copy = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(Data, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(copy, Path.GetRelativePath(Data, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // The copy is opened at the saves menu, so each test starts from the list of saves.
        return new Host(copy).MenuOffline().Send("click LoadWorld");
    }
}

public class SavedWorldTests : IClassFixture<SavedWorld>
{
    readonly SavedWorld world;

    public SavedWorldTests(SavedWorld world) => this.world = world;

    [Fact]
    public void SavesAreListed()
    {
        using var host = world.Play();
        // Exactly one save link is listed, the line break ending the children list.
        Assert.Contains("children: SaveLink(Clone)\n", host.Show("SaveContainer"));
        Assert.Contains("text=\"Isle\"", host.Show("SaveName"));
    }

    [Fact]
    public void PlayingASaveBringsBackThePlayerTheInventoryAndTheBrokenProp()
    {
        using var host = world.Play();
        host.Send("click PlaySave", "wait 1");
        Assert.Equal((100, 100), Position(host.Show("Player(Clone)"), "Player(Clone)"));
        Assert.Contains("content={item=Stone, amount=1}", host.Show("Slot"));
        Assert.Contains("Tile(Clone) active", host.Show("100,99"));
        // Another rock, at (96, 99), keeps its full 5 hp; only the broken prop was changed by
        // loading the save.
        Assert.Contains("currentProp=Rock, currentHp=5", host.Show("96,99"));
    }

    [Fact]
    public void DeletingASaveRemovesItsFileAndLink()
    {
        using var host = world.Play();
        host.Send("click DeleteSave", "wait 0.1");
        // The save container is left with no children.
        Assert.Contains("children: \n", host.Show("SaveContainer"));
        Assert.False(File.Exists(host.SaveFile("Isle")));
    }

    [Fact]
    public void TheMouseCarriesItemsBetweenSlots()
    {
        using var host = world.Play();
        host.Send("click PlaySave", "wait 1", "click Slot", "wait 0.1");
        var mouse = host.Show("MouseSlot");
        // After the first slot is clicked, the mouse slot sits at (40, 40) carrying the one stone,
        // and that slot is left empty.
        Assert.Equal((40, 40), Position(mouse, "MouseSlot"));
        Assert.Contains("text=\"1\"", host.Show("MouseSlotText"));
        Assert.Contains("content=null", host.Show("Slot"));

        host.Send("click Slot#3", "wait 0.1");
        // After Slot#3 is clicked, the mouse slot sits at (140, 40); the stone is in Slot#3 and
        // the mouse shows no amount.
        Assert.Equal((140, 40), Position(host.Show("MouseSlot"), "MouseSlot"));
        Assert.Contains("content={item=Stone, amount=1}", host.Show("Slot#3"));
        Assert.Contains("text=\"\"", host.Show("MouseSlotText"));
    }
}
