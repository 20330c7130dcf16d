/*
 * Stores each save as an indented JSON file named after the save, inside a saves folder under
 * Application.persistentDataPath. CheckupDirectory must run first: it sets the folder path that
 * every other method builds on and creates the folder when absent. SaveWorld gathers the world
 * name and options from TransmittedDataManager, tile changes from WorldManager and player state
 * from PlayerManager, then wraps them in a GameData and writes it.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class SaveManager
{
    private static string saveDirectory;

    // Vérifier si une sauvegarde existe et la créer si nécessaire
    public static void CheckupDirectory()
    {
        saveDirectory = Path.Combine(Application.persistentDataPath, "saves");

        if (!Directory.Exists(saveDirectory))
        {
            Directory.CreateDirectory(saveDirectory);
        }
    }

    // Sauvegarder un monde
    public static void SaveWorld()
    {
        // The world name held by TransmittedDataManager becomes the file name.
        SaveWorldOptionsData(TransmittedDataManager.Instance.transmittedWorldOptions.worldName,
            TransmittedDataManager.Instance.transmittedWorldOptions.worldOptionsData, WorldManager.GetWorldModificationsData(),
            PlayerManager.Instance.GetPlayerStateData());
    }

    // Sauvegarder un GameData
    public static void SaveWorldOptionsData(string saveName, WorldOptionsData worldOptionsData,
        WorldModificationsData worldModificationsData, PlayerStateData playerStateData)
    {
        GameData gameData =
            new(worldOptionsData, worldModificationsData, playerStateData)
            {
                worldOptionsData = worldOptionsData,
                worldModificationsData = worldModificationsData,
                playerStateData = playerStateData
            };
        SaveGameData(saveName, gameData);
    }

    // Stocker en json les informations du monde enregistré
    private static void SaveGameData(string saveName, GameData gameData)
    {
        // The name is used verbatim, e.g. World1 becomes saves/World1.json, and File.WriteAllText
        // overwrites an existing save of that name.
        var fullPath = Path.Combine(saveDirectory, saveName + ".json");

        // Null members are written out as null, and reference loops are skipped instead of
        // throwing during serialization.
        var settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented // Format Json
        };
        // Vector2 members are written through Vector2Converter.
        settings.Converters.Add(new Vector2Converter());

        var json = JsonConvert.SerializeObject(gameData, settings);

        File.WriteAllText(fullPath, json);
    }

    // Récupérer les informations d'un monde enregistré
    public static GameData LoadGameData(string saveName)
    {
        var fullPath = Path.Combine(saveDirectory, saveName + ".json");

        // A missing file only logs a warning and returns null, so callers must check the result.
        if (File.Exists(fullPath))
        {
            var json = File.ReadAllText(fullPath);

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            var gameData = JsonConvert.DeserializeObject<GameData>(json, settings);
            // Logs whether player state survived loading.
            Debug.Log(gameData.playerStateData == null ? "playerStateData is null" : "playerStateData is not null");

            Debug.Log("GameData " + saveName + " loaded.");
            return gameData;
        }

        Debug.LogWarning("Save file " + saveName + " not found.");
        return null;
    }


    // récupérer la liste des sauvegardes
    public static List<string> ListAllSaves()
    {
        List<string> saveNames = new();
        // Names come back without folder or extension, in the order Directory.GetFiles returns
        // them; nothing sorts them here.
        var files = Directory.GetFiles(saveDirectory, "*.json");

        foreach (var file in files)
        {
            var saveName = Path.GetFileNameWithoutExtension(file);
            saveNames.Add(saveName);
        }

        return saveNames;
    }

    // supprimer un monde
    public static void DeleteSave(string saveName)
    {
        var fullPath = Path.Combine(saveDirectory, saveName + ".json");

        // Deleting a missing save only logs a warning.
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
            Debug.Log("Save file " + saveName + " deleted.");
        }
        else
        {
            Debug.LogWarning("Save file " + saveName + " not found.");
        }
    }
}
