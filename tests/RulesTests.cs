/*
 * These tests call the game's code directly in the test process, on the stub engine: the noise
 * map, the save files and the mouse inventory. They share static state such as
 * Application.persistentDataPath, MouseInventory.content and TransmittedDataManager.Instance, so
 * they run one at a time.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NoiseTests
{
    static readonly WorldOptionsData options = new() { mapSize = 64, noiseScale = 20, octaves = 4, persistence = 0.5f, lacunarity = 2, seed = 7 };

    [Fact]
    public void SameOptionsGiveTheSameMapInZeroToOneWithLowBorders()
    {
        var map = Noise.GenerateNoiseMap(options, "terrain");
        Assert.Equal(map, Noise.GenerateNoiseMap(options, "terrain"));
        Assert.All(map.Cast<float>(), value => Assert.InRange(value, 0f, 1f));
        // The sum of the two corners and an edge midpoint is below that of three points near the
        // centre, so the map is lower towards its borders.
        Assert.True(map[0, 0] + map[63, 63] + map[0, 32] < map[32, 32] + map[30, 34] + map[34, 30]);
        // The same options with another key string give a different map.
        Assert.NotEqual(map, Noise.GenerateNoiseMap(options, "props"));
    }
}

public class SaveTests
{
    [Fact]
    public void GameDataComesBackEqual()
    {
        // A fresh directory for each run, so ListAllSaves finds only this test's save;
        // CheckupDirectory is called before anything is saved.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        SaveManager.CheckupDirectory();
        var modifications = new WorldModificationsData { propModifications = new[] { new PropModification { position = new Vector2(3, 4), hp = 2, propSettingsId = null } } };
        // The null second slot must come back as null, not as an empty slot.
        var player = new PlayerStateData { position = new Vector2(100, 101), inventory = new InventoryData { slots = new[] { new SlotData { itemId = "wood", itemAmount = 5 }, null } } };

        SaveManager.SaveWorldOptionsData("island", new WorldOptionsData { mapSize = 50, seed = 3, offset = new Vector2(1, 2) }, modifications, player);
        var loaded = SaveManager.LoadGameData("island");

        Assert.Equal(new[] { "island" }, SaveManager.ListAllSaves());
        Assert.Equal((50, 3, new Vector2(1, 2)), (loaded.worldOptionsData.mapSize, loaded.worldOptionsData.seed, loaded.worldOptionsData.offset));
        Assert.Equal(new Vector2(100, 101), loaded.playerStateData.position);
        Assert.Equal(("wood", 5), (loaded.playerStateData.inventory.slots[0].itemId, loaded.playerStateData.inventory.slots[0].itemAmount));
        Assert.Null(loaded.playerStateData.inventory.slots[1]);
        var modification = Assert.Single(loaded.worldModificationsData.propModifications);
        Assert.Equal((new Vector2(3, 4), 2f, (string)null), (modification.position, modification.hp, modification.propSettingsId));
    }
}

public class MouseInventoryTests
{
    readonly Item wood = new(), stone = new();

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with an empty mouse and a
    /// fresh TransmittedDataManager.
    /// </summary>
    public MouseInventoryTests()
    {
        TransmittedDataManager.Instance = new GameObject("Data").AddComponent<TransmittedDataManager>();
        MouseInventory.content = null;
    }

    static Slot NewSlot(Item item, int amount)
    {
        var slot = new GameObject("Slot").AddComponent<Slot>();
        // The slot's image and text are set by hand because the interaction updates them, as the
        // asserts on slotText show.
        slot.slotImage = slot.gameObject.AddComponent<Image>();
        slot.slotText = slot.gameObject.AddComponent<TMP_Text>();
        slot.content = item == null ? null : new Content { item = item, amount = amount };
        return slot;
    }

    [Fact]
    public void LeftClickPicksUpPlacesMergesAndSwaps()
    {
        var slot = NewSlot(wood, 3);
        // Left click on a full slot with an empty mouse picks up all 3 wood, clears the slot and
        // its text.
        MouseInventory.HandleSlotLeftInteraction(slot);
        Assert.Equal((wood, 3), (MouseInventory.content.item, MouseInventory.content.amount));
        Assert.Null(slot.content);
        Assert.Equal("", slot.slotText.text);

        // Clicking again puts the 3 wood back and empties the mouse.
        MouseInventory.HandleSlotLeftInteraction(slot);
        Assert.Null(MouseInventory.content);
        Assert.Equal("3", slot.slotText.text);

        MouseInventory.content = new Content { item = wood, amount = 2 };
        // The same item merges: 3 in the slot plus 2 from the mouse make 5.
        MouseInventory.HandleSlotLeftInteraction(slot);
        Assert.Equal(5, slot.content.amount);
        Assert.Null(MouseInventory.content);

        MouseInventory.content = new Content { item = stone, amount = 1 };
        // A different item swaps: the slot takes the stone and the mouse takes the 5 wood.
        MouseInventory.HandleSlotLeftInteraction(slot);
        Assert.Equal((stone, wood, 5), (slot.content.item, MouseInventory.content.item, MouseInventory.content.amount));
    }

    [Fact]
    public void RightClickTakesHalfPlacesOneAndAddsOneOnlyToTheSameItem()
    {
        var slot = NewSlot(wood, 5);
        // A right click with an empty mouse takes the larger half: of 5, the mouse gets 3 and the
        // slot keeps 2.
        MouseInventory.HandleSlotRightInteraction(slot);
        Assert.Equal((3, 2), (MouseInventory.content.amount, slot.content.amount));

        var empty = NewSlot(null, 0);
        // On an empty slot one item is placed, leaving 2 on the mouse.
        MouseInventory.HandleSlotRightInteraction(empty);
        Assert.Equal((1, 2), (empty.content.amount, MouseInventory.content.amount));

        // On a slot of the same item one is added: 2+1 = 3 in the slot, 1 left on the mouse.
        MouseInventory.HandleSlotRightInteraction(slot);
        Assert.Equal((3, 1), (slot.content.amount, MouseInventory.content.amount));

        var other = NewSlot(stone, 4);
        // A slot holding another item is left alone, and the mouse keeps its 1 wood.
        MouseInventory.HandleSlotRightInteraction(other);
        Assert.Equal((4, 1), (other.content.amount, MouseInventory.content.amount));
    }
}
