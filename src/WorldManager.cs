/*
 * Static world state shared across the scene: the terrain and prop-variation maps, the grid of
 * PropObjects and a list of per-cell prop changes. Queries round world positions to grid cells and
 * answer tile, prop and walkability questions. The prop setters and PropObject.Hit record changes
 * through UpdatePropModification, one entry per cell. The list is loaded from transmitted data
 * before ApplyPropModifications replays it, and GetWorldModificationsData reads it back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class WorldManager
{
    /// <summary>
    /// Save terrain height
    /// </summary>
    public static float[,] terrainNoiseMap;

    /// <summary>
    /// Save prop prefab variation
    /// </summary>
    public static float[,] propsVariationRandomMap;

    /// <summary>
    /// Save props reference
    /// </summary>
    public static PropObject[,] propsObjectsMap;

    /// <summary>
    /// One entry per changed cell; an entry with a null id marks a cell whose prop was removed.
    /// </summary>
    static List<PropModification> propModifications = new();

    // Get Tile by coordenates
    public static TileSettings GetTileSettings(int x, int y) {
        return WorldAtlas.Instance.GetTileSettings(terrainNoiseMap[x, y]);
    }

    // Get Tile by position
    public static TileSettings GetTileSettings(Vector2 position) {
        return GetTileSettings(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
    }

    // Get Prop by coordenates
    static PropSettings GetPropSettings(int x, int y) {
        // currentProp is null for empty cells, which IsWalkable treats as walkable.
        return propsObjectsMap[x, y].currentProp;
    }

    // Get Prop by coordenates
    public static PropObject GetPropObject(int x, int y) {
        return propsObjectsMap[x, y];
    }

    // Get Prop by position
    public static PropObject GetPropObject(Vector2 position) {
        return GetPropObject(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
    }

    static bool IsWalkable(int x, int y) {
        var tile = GetTileSettings(x, y);
        var prop = GetPropSettings(x, y);

        // A cell is walkable when its tile speed is positive and it has no prop or a walkable one.
        return tile.speedMultiplier > 0 && (prop?.walkable ?? true);
    }

    public static bool IsWalkable(Vector2 position) {
        return IsWalkable(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
    }

    static void SetPropSettings(int x, int y, PropSettings propSettings) {
        var prop = propsObjectsMap[x, y];
        prop.gameObject.SetActive(true);
        prop.SetProp(propSettings);

        // SetProp(null) only clears currentProp and returns, so the object is hidden here instead.
        if(!propSettings)
            prop.gameObject.SetActive(false);

        UpdatePropModification(x, y, propSettings);
    }

    static void SetPropSettings(int x, int y, string id, float? hp) {
        var prop = propsObjectsMap[x, y];
        // An id that matches no prop yields null and leaves the cell empty.
        var propSettings = WorldAtlas.Instance.GetPropSettingsById(id);

        prop.gameObject.SetActive(true);
        prop.SetProp(propSettings, hp);

        if (!propSettings)
            prop.gameObject.SetActive(false);

        UpdatePropModification(x, y, propSettings);
    }

    public static void UpdatePropModification(int x, int y, PropSettings propSettings) {
        var position = new Vector2Int(x, y);
        // Hit points are read from the prop object rather than passed in, so the object must
        // already hold the new value.
        var prop = GetPropObject(x, y);

        // Check if there's already an existing modification at the same grid position
        var existingMod = propModifications.Find(mod => mod.position == position);

        if (existingMod != null) {
            existingMod.hp = prop.currentHp;
            existingMod.propSettingsId = propSettings?.id;
        }
        else {
            // Add the new modification if no existing one is found
            propModifications.Add(new PropModification {
                position = position,
                hp = prop.currentHp,
                propSettingsId = propSettings?.id
            });
        }
    }


    public static void SetPropSettings(Vector2 position, PropSettings propSettings) {
        SetPropSettings(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), propSettings);
    }

    public static void ApplyPropModifications() {
        foreach (var mod in propModifications) {
            (int x, int y) = Utilities.WorldPosToGrid(mod.position);

            SetPropSettings(x, y, mod.propSettingsId, mod.hp);
            // Needed for removed props: SetProp returns before setting hit points when the id
            // finds no prop.
            GetPropObject(x, y).currentHp = mod.hp;
        }
    }

    public static void LoadWorldModificationData() {
        if(TransmittedDataManager.Instance.transmittedWorldModifications.worldModificationsData.propModifications != null) {
            // When no modifications were transmitted, the current list is kept.
            propModifications = TransmittedDataManager.Instance.transmittedWorldModifications.worldModificationsData.propModifications.ToList();
        }

    }

    public static WorldModificationsData GetWorldModificationsData() {
        return new WorldModificationsData {
            propModifications = propModifications.ToArray(),
        };
    }
}

[System.Serializable]
public class PropModification {
    public Vector2 position;
    public float hp;
    public string propSettingsId;
}
