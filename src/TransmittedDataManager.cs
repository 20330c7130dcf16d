/*
 * Keeps one persistent object that carries world options, world changes and player state between
 * scenes, plus the empty-slot sprite Content draws. The first copy survives scene loads, and any
 * later copy destroys itself in Awake before touching settings. On first wake it turns off vSync
 * and clears any player state left in the inspector.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TransmittedDataManager : MonoBehaviour
{
    public static TransmittedDataManager Instance;

    public TransmittedWorldOptions transmittedWorldOptions;
    public TransmittedWorldModifications transmittedWorldModifications;
    public TransmittedPlayerState transmittedPlayerState;

    [Header("Temporary")]
    public Sprite emptySlot;

    void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        Application.targetFrameRate = 0;
        QualitySettings.vSyncCount = 0;

        transmittedPlayerState.playerStateData = null;
    }
}
