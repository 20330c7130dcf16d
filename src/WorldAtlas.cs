/*
 * Scene singleton that loads tile, prop and item assets from Resources and answers lookups: tiles
 * by noise height, props by a random value or id, items by id.
 */
using System.Linq;
using UnityEngine;

public class WorldAtlas : MonoBehaviour {
    public static WorldAtlas Instance;

    [Space(10)]
    public TileSettings[] tileAtlas;
    [Space(10)]
    public PropSettings[] propAtlas;
    [Space(10)]
    public Item[] itemAtlas;

    /// <summary>
    /// Both Awake and OnValidate assign Instance; other classes reach the atlas only through it.
    /// </summary>
    void Awake() {
        Instance = this;
    }

    private void Start() {
        LoadResources();
    }

    void LoadResources() {
        // Sorted by ascending spawnHeight because GetTileSettings returns the first tile whose
        // height reaches the value.
        tileAtlas = Resources.LoadAll<TileSettings>("Tiles").OrderBy(tile => tile.spawnHeight).ToArray();
        propAtlas = Resources.LoadAll<PropSettings>("Props");
        itemAtlas = Resources.LoadAll<Item>("Items");

        foreach (var prop in propAtlas) {
            if (prop.id == null) {
                Debug.LogError($"Id for '{prop}' is null");
            }
        }
    }

    void OnValidate() {
        Instance = this; // Ensure this instance is assigned when changes are made in the editor
    }

    // Get the tile based on the noise height
    public TileSettings GetTileSettings(float noiseHeight) {
        foreach (var tile in tileAtlas) {

            if (noiseHeight <= tile.spawnHeight) {
                return tile;
            }
        }

        print($"Tile not founded for height '{noiseHeight}'");

        // Heights above every spawnHeight fall back to the lowest tile.
        return tileAtlas[0];  // Return the first tile if no tile matches
    }

    // Get the prop based on the random value
    public PropSettings GetPropSettings(float randomValue) {
        // Spawn probabilities stack in atlas order. With 0.1 and 0.2, a value of 0.25 picks the
        // second prop, while 0.5 returns null and leaves the cell empty.
        float accumulatedProbability = 0;
        foreach (var prop in propAtlas) {
            accumulatedProbability += prop.spawnProbability;
            if (randomValue <= accumulatedProbability) {
                return prop;
            }
        }
        return null;
    }

    public PropSettings GetPropSettingsById(string id) {
        foreach (var prop in propAtlas) {
            if (prop.id == id) return prop;
        }

        return null;
    }

    public Item GetItem(string id) {
        foreach (var item in itemAtlas) {
            if (item.id == id)
                return item;
        }

        return null;
    }

}
