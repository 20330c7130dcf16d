/*
 * Holds the world-generation options and world name edited in the menu, and redraws a map preview
 * after each numeric change. UI callbacks pass an option name and a value, which lands in
 * worldOptionsData. UpdateMapPreview then rebuilds a mapSize by mapSize texture from the terrain
 * noise map, coloured by WorldAtlas tile settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransmittedWorldOptions : MonoBehaviour
{
    public WorldOptionsData worldOptionsData;
    public string worldName;

    Image mapPreviewImage;
    Sprite mapPreviewSprite;

    void Awake()
    {
        SaveManager.CheckupDirectory();
    }

    /// <summary>
    /// Integer options go through Mathf.RoundToInt, which rounds halves to even, so 12.6 becomes 13
    /// and 2.5 becomes 2. An unknown name changes nothing but still redraws the preview.
    /// </summary>
    public void SetFloatOrIntValue(string optionName, float value)
    {
        switch (optionName)
        {
            case "mapSize":
                worldOptionsData.mapSize = Mathf.RoundToInt(value);
                break;

            case "octaves":
                worldOptionsData.octaves = Mathf.RoundToInt(value);
                break;

            case "noiseScale":
                worldOptionsData.noiseScale = value;
                break;

            case "persistence":
                worldOptionsData.persistence = value;
                break;

            case "lacunarity":
                worldOptionsData.lacunarity = value;
                break;

            case "seed":
                worldOptionsData.seed = Mathf.RoundToInt(value);
                break;

            case "offsetX":
                worldOptionsData.offset.x = value;
                break;

            case "offsetY":
                worldOptionsData.offset.y = value;
                break;

            default:
                break;
        }

        UpdateMapPreview();
    }
    public void SetStringValue(string optionName, string value)
    {
        if (optionName == "worldName")
            worldName = value;
    }

    /// <summary>
    /// Does nothing until WorldAtlas exists; the preview image is found by the object name
    /// MapPreview on first use and then cached.
    /// </summary>
    void UpdateMapPreview()
    {
        if (!WorldAtlas.Instance)
            return;
        if (!mapPreviewImage)
            mapPreviewImage = GameObject.Find("MapPreview").GetComponent<Image>();

        // The previous preview's texture and sprite are no longer shown
        if (mapPreviewSprite)
        {
            // Textures and sprites created at runtime are not freed automatically, so each one is
            // destroyed before it is replaced.
            Destroy(mapPreviewSprite.texture);
            Destroy(mapPreviewSprite);
        }

        int size = worldOptionsData.mapSize;

        Texture2D texture = new(size, size)
        {
            filterMode = FilterMode.Point
        };
        Color[] colorMap = new Color[size * size];

        float[,] noiseMap = Noise.GenerateNoiseMap(worldOptionsData, "terrain");

        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                // SetPixels reads rows from the bottom up, so index x*size+y puts x on the row and
                // y on the column, and the sample comes from noiseMap[y, x]. With size 4, x=1 and
                // y=2 give index 6, which is row 1, column 2, taken from noiseMap[2, 1].
                colorMap[x * size + y] = WorldAtlas.Instance.GetTileSettings(noiseMap[y, x]).color;
            }
        }

        texture.SetPixels(colorMap);
        texture.Apply();

        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

        mapPreviewImage.sprite = sprite;
        // Kept so the next redraw can destroy this sprite and its texture.
        mapPreviewSprite = sprite;
    }
}
