/*
 * Manages the player instance: spawns it from transmitted state or a default position, moves it on
 * request, and builds a snapshot of its cell and inventory. When UDPClient is not active, it also
 * saves the world every five seconds for as long as this object runs.
 */
using System.Collections;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last PlayerManager to wake is the one other code reaches.
    /// </summary>
    public static PlayerManager Instance;

    [Header("References")]
    [SerializeField] public GameObject playerPrefab;
    private PlayerController playerIns;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        if (!UDPClient.IsActive)
            StartCoroutine(AutoSave());
    }

    public void SetPlayerPosition(Vector2 position)
    {
        // With no player yet, the first position update spawns one.
        if (playerIns)
        {
            playerIns.gameObject.transform.position = position;
        }
        else
        {
            SpawnPlayer(position);
        }
    }
    
    /// <summary>
    /// Creer le player selon sa sauvegarde dans le monde
    /// </summary>
    public void SummonPlayer()
    {
        Debug.Log("Test");
        Vector2 position = new(100, 100);
        Debug.Log(TransmittedDataManager.Instance.transmittedPlayerState.playerStateData);
        if (TransmittedDataManager.Instance.transmittedPlayerState.playerStateData != null)
        {
            Debug.Log(TransmittedDataManager.Instance.transmittedPlayerState.playerStateData.position);
            position = TransmittedDataManager.Instance.transmittedPlayerState.playerStateData.position;
        }
        Debug.Log(position);
        SpawnPlayer(position);
        // With no transmitted state, the player spawns at (100,100) and the null-conditional
        // passes null to LoadInventoryData.
        InventoryManager.Instance.LoadInventoryData(TransmittedDataManager.Instance.transmittedPlayerState.playerStateData?.inventory);
    }

    /// <summary>
    /// Instancie le prefab du player au bon endroit
    /// </summary>
    private void SpawnPlayer(Vector2 position)
    {
        playerIns = Instantiate(playerPrefab, position, Quaternion.identity).GetComponent<PlayerController>();
    }
    
    public PlayerStateData GetPlayerStateData()
    {
        Slot[] slots = InventoryManager.Instance.slots;
        SlotData[] slotInventoryDatas = new SlotData[slots.Length];
        // Empty slots are stored as null so each saved entry keeps its slot's index.
        for (int i = 0; i < slots.Length; i++)
        {
            Slot slot = slots[i];
            
            if (slot.content != null && slot.content.item != null)
            {
                slotInventoryDatas[i] = new SlotData
                {
                    itemId = slot.content.item.id,
                    itemAmount = slot.content.amount
                };
            }
            else
            {
                slotInventoryDatas[i] = null;
            }
        }

        InventoryData inventoryData = new InventoryData
        {
            slots = slotInventoryDatas
        };

        // Requires a spawned player; its position is saved as a grid cell.
        return new PlayerStateData
        {
            position = Utilities.WorldPosToGridVector(playerIns.transform.position),
            inventory = inventoryData
        };
    }

    IEnumerator AutoSave()
    {
        while (true)
        {
            yield return new WaitForSeconds(5f);
            SaveManager.SaveWorld();
            Debug.Log("Auto save!");
        }
    }
}
