/*
 * Tracks remote players by username and keeps one spawned NetworkController per name. Position
 * updates for the local user go to PlayerManager. For anyone else, the existing avatar is moved,
 * or a new one is spawned from ncPrefab the first time that name appears. SetNcAction relies on
 * that spawning, so an action for an unseen player still finds an avatar.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Instance;

    [Header("References")] 
    public GameObject ncPrefab;

    /// <summary>
    /// Searched linearly by username; the local user is never added, since its updates never reach
    /// SpawnNetworkController.
    /// </summary>
    private readonly List<NetworkControllerInstance> connectedPlayers = new();

    private void Awake()
    {
        Instance = this;    
    }

    public void SetPlayerPosition(string username, Vector2 position)
    {
        if (Utilities.IsOwner(username))
        {
            PlayerManager.Instance.SetPlayerPosition(position);
        }
        else
        {
            var player = GetPlayerByUsername(username);

            if (player != null)
            {
                player.networkController.gameObject.transform.position = position;
            }
            else
            {
                SpawnNetworkController(username, position);
            }
        }
        
    }

    private void SpawnNetworkController(string username, Vector2 position)
    {
        NetworkControllerInstance networkControllerInstance = new NetworkControllerInstance(username)
        {
            networkController = Object.Instantiate(ncPrefab,position,Quaternion.identity)
                .GetComponent<NetworkController>()
        };
        connectedPlayers.Add(networkControllerInstance);
    }

    public void SetNcAction(string username, Vector2 position,Vector2 movePosition,  float moveSpeed, float attackSpeed)
    {
        SetPlayerPosition(username,position);
        var player = GetPlayerByUsername(username);
        // Null here means the username is the local user, whose position alone has just been
        // applied.
        if (player == null) return;
        player.networkController.RPG_Move(position, movePosition, moveSpeed, attackSpeed);
    }

    public void RemovePlayer(string username)
    {
        var player = GetPlayerByUsername(username);
        if (player == null) return;
        Destroy(player.networkController.gameObject);

        // Every entry with that name is dropped, not just the first one found.
        connectedPlayers.RemoveAll(player => player.username.Equals(username));
    }

    private NetworkControllerInstance GetPlayerByUsername(string username)
    {
        return connectedPlayers?.Find(player => player.username.Equals(username));
    }
}
