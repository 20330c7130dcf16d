/*
 * One entry in the save list that shows a save name and, from its buttons, either loads that save
 * into TransmittedDataManager and starts the game or deletes it and rebuilds the list.
 */
using TMPro;
using UnityEngine;

public class SaveLink : MonoBehaviour
{
    public TMP_Text saveNameText;

    private string saveName;

    public void Setup(string newSaveName)
    {
        saveName = newSaveName;
        saveNameText.text = newSaveName;
    }
    /// <summary>
    /// Each part of the loaded save is copied into the persistent transmitted components so the
    /// Game scene can read them after the load. LoadGame with newGame false skips writing options
    /// and sets UDPClient.IsActive to false.
    /// </summary>
    public void PlaySave()
    {
        GameData gameData = SaveManager.LoadGameData(saveName);
        TransmittedDataManager.Instance.transmittedWorldOptions.worldOptionsData = gameData.worldOptionsData;
        TransmittedDataManager.Instance.transmittedWorldOptions.worldName = saveName;
        TransmittedDataManager.Instance.transmittedWorldModifications.worldModificationsData = gameData.worldModificationsData;
        TransmittedDataManager.Instance.transmittedPlayerState.playerStateData = gameData.playerStateData;

        MenuManager.Instance.LoadGame(false, false);
    }
    /// <summary>
    /// SetupSaves destroys every entry, this one included.
    /// </summary>
    public void DeleteSave()
    {
        SaveManager.DeleteSave(saveName);
        MenuManager.Instance.SetupSaves();
    }
}
