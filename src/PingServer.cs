/*
 * Drives the server-check menu. FetchServer parses the typed IP address, points UDPClient at it on
 * the fixed port and sends a ping. Update then counts up to a five-second timeout, after which the
 * server is reported missing and joining is disabled. A server_description reply, routed through
 * UpdateServerDescription, stops the countdown and enables the join button. JoinServer opens the
 * ServerData menu and asks the server for world data.
 */
using System;
using System.Net;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PingServer : MonoBehaviour
{
    public static PingServer Instance;

    private const int serverPort = 747; // Changez le port selon votre serveur
    public TMP_InputField inputField;
    public Button joinButton;
    public TMP_Text serverDescription;

    private const float pingTimeout = 5f;
    private float pingTimer = 0f;
    public bool waitingForPingResponse = false;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (waitingForPingResponse)
        {
            pingTimer += Time.deltaTime;
            // Shows the time left, e.g. 1.2 s into the wait it reads 3.8s remaining.
            serverDescription.text = $"Pinging server... ({pingTimeout - pingTimer:F1}s remaining)";

            if (pingTimer >= pingTimeout)
            {
                waitingForPingResponse = false;
                serverDescription.text = "Server not found";
                serverDescription.color = Color.red;
                joinButton.interactable = false;
            }
        }
    }

    // Appelée lors du clic sur le bouton "Fetch Server"
    public void FetchServer()
    {
        var input = inputField.text;

        try
        {
            // Only literal addresses parse; a host name throws FormatException and lands in the
            // first catch.
            var ipAddress = IPAddress.Parse(input);
            UDPClient.Instance.SetServerEndpoint(ipAddress, serverPort);
            // The countdown starts even when an inactive UDPClient drops the ping, so that case
            // ends in Server not found.
            SendPing();
        }
        catch (FormatException)
        {
            serverDescription.text = "Adresse IP invalide";
            serverDescription.color = Color.red;
            joinButton.interactable = false;
            waitingForPingResponse = false;
        }
        catch (SocketException ex)
        {
            serverDescription.text = "Erreur réseau : " + ex.Message;
            serverDescription.color = Color.red;
            joinButton.interactable = false;
            waitingForPingResponse = false;
        }
    }

    // Appelée si le bouton join est cliqué, récupère les données du monde
    public void JoinServer()
    {
        MenuManager.Instance.OpenMenu("ServerData");
        // Uses the current field text, not the endpoint stored by FetchServer.
        UDPClient.Instance.ConnectToServer(inputField.text, serverPort);
    }

    // Vérifie que le serveur écoute et réponds bien
    private void SendPing()
    {
        serverDescription.text = "Pinging server...";
        serverDescription.color = Color.magenta;

        // Envoyer un ping via le UDPClient
        UDPClient.Instance.SendData("ping", "");
        Debug.Log("Ping sent to server");
        waitingForPingResponse = true;
        pingTimer = 0f;
    }

    // Changer l'affichage du serveur
    public void UpdateServerDescription(string description)
    {
        serverDescription.text = description;
        serverDescription.color = Color.black;
        joinButton.interactable = true;
        waitingForPingResponse = false; // Réponse reçue
    }
}
