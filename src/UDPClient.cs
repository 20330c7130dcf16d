/*
 * Owns one UDP socket that exchanges UTF-8 text messages with a single server endpoint. Outgoing
 * messages take the form command:username, optionally followed by :content. Update reads incoming
 * messages at most one per frame, keeps only those from the server's address and port, splits each
 * at the first colon and dispatches by command to PingServer, TransmittedDataManager and
 * MenuManager, or NetworkManager. While an endpoint is set, a heartbeat goes out every five
 * seconds. Nothing is sent or read while IsActive is false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class UDPClient : MonoBehaviour
{
    public static UDPClient Instance;

    /// <summary>
    /// Static gate read by both SendData and Update; this class never sets it.
    /// </summary>
    public static bool IsActive;

    // Création du socket UDP (client)
    private UdpClient client;

    // Endpoint du serveur
    private IPEndPoint serverEndPoint;

    [Header("Debug")] 
    public string messageToSend;
    public string ipAddressToSend;
    public int portToSend;
    public bool send;
    
    // Variables pour le heartbeat
    private const float heartbeatInterval = 5f;
    /// <summary>
    /// Starts at zero, so the first active frame with an endpoint sends a heartbeat immediately.
    /// </summary>
    private float heartbeatCooldown;

    [Header("References")] 
    public NetworkManager networkManager;

    private void OnValidate()
    {
        // Inspector debug hook: ticking send fires messageToSend at the typed address and port,
        // then clears the tick so it fires only once.
        if (!send) return;
        
        serverEndPoint = new IPEndPoint(IPAddress.Parse(ipAddressToSend), portToSend);
        SendData(messageToSend);

        send = false;
    }
    
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        client = new UdpClient(AddressFamily.InterNetwork);
        // These checks only log; SendData reads the username again, and any failure there is
        // caught and printed, so nothing is sent.
        if (AccountManager.clientAccount == null)
        {
            Debug.Log("Client Account is not set in AccountManager.clientAccount");
        }
        else if (string.IsNullOrEmpty(AccountManager.clientAccount.username))
        {
            Debug.LogError("Username is not set in AccountManager.clientAccount.username");
        }
        else
        {
            Debug.Log("Username: " + AccountManager.clientAccount.username);
        }
    }

    // Set le endpoint du serveur (essentiellement pour le ping)
    public void SetServerEndpoint(IPAddress ipAddress, int port)
    {
        // Replaces any earlier endpoint, so replies from the previous server are filtered out
        // afterwards.
        serverEndPoint = new IPEndPoint(ipAddress, port);
    }

    // Connexion au serveur et récupère les données du monde
    public void ConnectToServer(string ipAddress, int port)
    {
        serverEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);

        SendData("get_world_data");
    }

    // Send les données des joueurs
    public void SendData(string command, string content = "")
    {
        if (!IsActive) return;
        if (serverEndPoint == null)
        {
            print("Server endpoint is not set.");
            return;
        }

        try
        {
            var username = AccountManager.clientAccount.username;

            // Concaténer le nom d'utilisateur avec le message
            var message = command + ":" + username;
            if (!string.IsNullOrEmpty(content))
            {
                message += ":" + content;
            }

            // Encoder le message en UTF8 et l'envoyer
            var data = Encoding.UTF8.GetBytes(message);
            client.Send(data, data.Length, serverEndPoint);
        }
        catch (Exception e)
        {
            print(e);
        }
    }

    // Envoi features de heartbeat
    private void SendHeartbeat()
    {
        Debug.Log("Heartbeat sent");
        SendData("heartbeat");
    }

    private void Update()
    {
        if (!IsActive) return;

        if (serverEndPoint == null) return;

        // Gestion du heartbeat
        heartbeatCooldown -= Time.deltaTime;
        if (heartbeatCooldown <= 0)
        {
            heartbeatCooldown = heartbeatInterval;
            SendHeartbeat();
        }

        // Check réception de messages
        if (client.Available <= 0) return;
        IPEndPoint remoteEndPoint = null;
        var data = client.Receive(ref remoteEndPoint);
        // Datagrams from any other address or port are read and then discarded.
        if (!serverEndPoint.Equals(remoteEndPoint)) return;
          string message = Encoding.UTF8.GetString(data);
        // Splitting into at most two parts keeps colons inside the payload, e.g.
        // server_description:Room: A gives command server_description and payload Room: A.
        string[] parts = message.Split(new[] { ':' }, 2);
        string command = parts[0];
        
        Debug.Log("Received " + message);

        switch (command)
        {
            // Traite message de ping
            case "server_description":
            {
                if (parts.Length < 2) break;
                var serverDescription = parts[1];
                PingServer.Instance.UpdateServerDescription(serverDescription);

                break;
            }

            // Traite le message de données du monde
            case "world_data":
            {
                var lengthToRemove = "world_data:".Length;
                // Everything after the prefix is JSON for WorldOptionsData, read with Unity's
                // JsonUtility; it replaces the transmitted options before the game loads.
                var json = message.Substring(lengthToRemove, message.Length - lengthToRemove);

                var worldOptionsData = JsonUtility.FromJson<WorldOptionsData>(json);

                // set world data
                TransmittedDataManager.Instance.transmittedWorldOptions.worldOptionsData = worldOptionsData;

                // load the game
                MenuManager.Instance.LoadGame(false, true);
                break;
            }

            // Traite le message des joueurs
            case "get_players_state":
            {
                if (parts.Length < 2) break;
                var playersStateJson = parts[1];

                // Désérialiser la liste des joueurs connectés en JSON
                var playersList = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(playersStateJson);

                if (playersList == null) break;
                // Parcourir la liste des joueurs connectés
                foreach (var playerData in playersList)
                {
                    // Extraire les données pour chaque joueur
                    if (!playerData.TryGetValue("username", out var username) ||
                        !playerData.TryGetValue("x", out var xStr) ||
                        !playerData.TryGetValue("y", out var yStr) ||
                        !float.TryParse(xStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var newX) ||
                        !float.TryParse(yStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var newY))
                    {
                        continue;
                    }

                    var newPosition = new Vector2(newX, newY);
                    networkManager.SetPlayerPosition(username, newPosition);
                }

                break;
            }

            // Traite la connexion de nouveaux joueurs
            case "new_connection":
            {
                if (parts.Length < 2) break;
                var newPlayerJson = parts[1];
                var newPlayerData = JsonConvert.DeserializeObject<Dictionary<string, string>>(newPlayerJson);

                if (newPlayerData == null) break;
                if (newPlayerData.TryGetValue("username", out var username) &&
                    newPlayerData.TryGetValue("x", out var xStr) &&
                    newPlayerData.TryGetValue("y", out var yStr) &&
                    float.TryParse(xStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) &&
                    float.TryParse(yStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                {
                    var position = new Vector2(x, y);
                    // Same path as a position update: an unknown name spawns an avatar, and the
                    // local name moves the local player.
                    networkManager.SetPlayerPosition(username, position);

                    Console.WriteLine("Nouveau joueur connecté : " + username);
                }

                break;
            }

            // Traite le message d'actions
            case "jump_action":
            {
                print("0.1");
                if (parts.Length < 2) break;
                print("0.2");

                // The payload is username:x,y;dx,dy;moveSpeed;attackSpeed, e.g.
                // p1:3,4;1,0;0.25;0.4 gives position (3, 4), direction (1, 0), moveSpeed 0.25 and
                // attackSpeed 0.4. Anything without exactly four fields is ignored.
                var messageAction = parts[1].Split(new[] { ':' }, 2);
                if (messageAction.Length < 2) break;
                print("0.3");

                var username = messageAction[0];
                var positionUpdate = messageAction[1].Split(";");
                
                if (positionUpdate.Length == 4 &&
                    Utilities.TryParseCoordinates(positionUpdate[0], out var position) &&
                    Utilities.TryParseCoordinates(positionUpdate[1], out var movePosition) &&
                    Utilities.TryParseFloat(positionUpdate[2],out var moveSpeed) &&
                    Utilities.TryParseFloat(positionUpdate[3], out var attackSpeed)) 
                {
                    print("0.4");
                    networkManager.SetNcAction(username, position,movePosition , moveSpeed, attackSpeed);
                }

                break;
            }


            // Traite déconnexion
            case "disconnect":
            {
                if (parts.Length < 2) break;
                // The payload is only the username of the player who left.
                var username = parts[1];
                NetworkManager.Instance.RemovePlayer(username);
                break;
            }

            default:
                Debug.LogWarning("Unknown message type received: " + command + " '" + message + "'");
                break;
        }
    }

    private void OnApplicationQuit()
    {
        // Tells the server this user is leaving before closing the socket; when inactive, SendData
        // sends nothing.
        SendData("disconnect");
        client?.Close();
    }
}
