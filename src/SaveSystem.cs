/*
 * Plain data classes forming the save file tree. GameData holds world options, world modifications
 * and player state, and player state holds a position and an inventory of slots.
 * JsonObject(MemberSerialization.Fields) makes Json.NET write public and private fields rather
 * than properties. Serializable lets Unity's JsonUtility fill them as well, as UDPClient does for
 * WorldOptionsData.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public class GameData
{
    public WorldOptionsData worldOptionsData;

    public WorldModificationsData worldModificationsData;

    public PlayerStateData playerStateData;

    public GameData(WorldOptionsData worldOptions, WorldModificationsData worldModifications, PlayerStateData playerState)
    {
        worldOptionsData = worldOptions;
        worldModificationsData = worldModifications;
        playerStateData = playerState;
    }
}

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public class WorldOptionsData
{
    public int mapSize;

    public float noiseScale;
    public int octaves;
    public float persistence;
    public float lacunarity;
    public int seed;

    public Vector2 offset;
}

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public class WorldModificationsData
{
    public PropModification[] propModifications;
}

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public class PlayerStateData
{
    public Vector2 position;

    public InventoryData inventory;
}

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public class InventoryData
{
    /// <summary>
    /// Each slot pairs an item id with its count.
    /// </summary>
    public SlotData[] slots;
}

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public class SlotData
{
    public string itemId;
    public int itemAmount;
}
