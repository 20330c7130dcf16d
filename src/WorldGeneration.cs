/*
 * Builds the world scene from options passed through TransmittedDataManager. It copies the noise
 * settings, generates the terrain map off the main thread and instantiates a coloured tile per
 * cell. It then generates the prop maps and a prop object per cell and applies saved prop changes.
 * Finally it builds both pathfinding grids and either spawns the player or asks the server for
 * player state. Without a TransmittedDataManager it loads the Menu scene instead.
 */
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldGeneration : MonoBehaviour {

    int mapSize;
    float noiseScale;
    int octaves;
    float persistence;
    float lacunarity;
    int seed;
    Vector2 offset;


    [Header("References")]
    public GameObject tilePrefab;      // Prefab for the tile (e.g., a square)
    public GameObject propPrefab;      // Prefab for the prop
    public GameObject generationOverlay;
    public TMP_Text tileGenerationText;
    public TMP_Text propGenerationText;

    TransmittedWorldOptions transmittedWorldOptions;

    void Awake() {
        if (!TransmittedDataManager.Instance) {
            Utilities.LoadScene("Menu");
        }
    }

    void Start() {
        // Guards again against a missing manager, since the fields below are read from it.
        if (!TransmittedDataManager.Instance) return;

        transmittedWorldOptions = TransmittedDataManager.Instance.transmittedWorldOptions;

        mapSize = transmittedWorldOptions.worldOptionsData.mapSize;
        noiseScale = transmittedWorldOptions.worldOptionsData.noiseScale;
        octaves = transmittedWorldOptions.worldOptionsData.octaves;
        persistence = transmittedWorldOptions.worldOptionsData.persistence;
        lacunarity = transmittedWorldOptions.worldOptionsData.lacunarity;
        seed = transmittedWorldOptions.worldOptionsData.seed;
        offset = transmittedWorldOptions.worldOptionsData.offset;

        GenerateWorld();
    }

    async void GenerateWorld() {
        generationOverlay.SetActive(true);

        // Order matters: props look up the terrain map for their tiles, and saved changes need
        // every cell of propsObjectsMap filled before they are applied.
        await GenerateTilesAsync();
        await GeneratePropsAsync();

        WorldManager.LoadWorldModificationData();
        WorldManager.ApplyPropModifications();

        Pathfinding.Astar.GenerateGrid(mapSize);
        Pathfinding.Ahstar.GenerateGrid(mapSize);

        generationOverlay.SetActive(false);

        if (UDPClient.IsActive) {
            UDPClient.Instance.SendData("get_players_state", "");
        }
        else {
            PlayerManager.Instance.SummonPlayer();
        }

    }

    async Task GenerateTilesAsync() {
        // The tile label is orange and the prop label red while terrain is generated; during props
        // they become green and orange.
        tileGenerationText.color = new(1f, 0.7f, 0f);
        propGenerationText.color = new(1f, 0f, 0f);

        // Wait for noise map generation to finish before continuing
        WorldManager.terrainNoiseMap = await Task.Run(() => Noise.GenerateNoiseMap(mapSize, seed, noiseScale, octaves, persistence, lacunarity, offset, "terrain"));

        for (int y = 0; y < mapSize; y++) {
            for (int x = 0; x < mapSize; x++) {
                // Instantiate the tile
                var tileIns = Instantiate(tilePrefab, new Vector2(x, y), Quaternion.identity, transform);
                tileIns.GetComponentInChildren<SpriteRenderer>().color = WorldAtlas.Instance.GetTileSettings(WorldManager.terrainNoiseMap[x, y]).color;
            }
        }
    }

    async Task GeneratePropsAsync() {
        tileGenerationText.color = new(0f, 0.8f, 0f);
        propGenerationText.color = new(1f, 0.7f, 0f);

        // Wait for noise map generation to finish before continuing
        float[,] propsRandomMap = await Task.Run(() => Noise.GenerateRandomMap(mapSize, seed, offset, "props"));

        // Wait for noise map generation to finish before continuing
        WorldManager.propsVariationRandomMap = await Task.Run(() => Noise.GenerateRandomMap(mapSize, seed, offset, "props_variation"));

        WorldManager.propsObjectsMap = new PropObject[mapSize, mapSize];

        for (int y = 0; y < mapSize; y++) {
            for (int x = 0; x < mapSize; x++) {

                var propSettings = WorldAtlas.Instance.GetPropSettings(propsRandomMap[x, y]);

                // Every cell gets a prop object, even an empty one, so later changes can show a
                // prop anywhere by reactivating it.
                var propIns = Instantiate(propPrefab, new Vector2(x, y), Quaternion.identity, transform);

                PropObject propObject = propIns.GetComponent<PropObject>();

                WorldManager.propsObjectsMap[x, y] = propObject;

                // A cell stays empty when the random value picks no prop or the tile under it is
                // not in the prop's spawnTiles.
                if (!propSettings || !propSettings.spawnTiles.Contains(WorldManager.GetTileSettings(x, y))) {
                    propObject.gameObject.SetActive(false);
                    continue;
                }

                propObject.SetProp(propSettings);
            }
        }
    }
}
