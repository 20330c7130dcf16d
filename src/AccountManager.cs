/*
 * Handles the account side of login by building JSON bodies with Json.NET and posting them through
 * UnityWebRequest coroutines, which report results through callbacks rather than return values.
 * Callers first compute the SHA-256 key with GenerateHashCode and pass it to CreateAccount or
 * GetAccount. After a successful login the key is stored in PlayerPrefs by SaveHashCode, and
 * LoadHashCode reads it back on the next start. The signed-in account lives in the static
 * clientAccount field for other scenes to read, and AccountData and Account are the shapes
 * JsonUtility fills from the get-account reply.
 */
using Newtonsoft.Json;
using System.Text;
using UnityEngine.Networking;
using System;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class AccountManager
{
    /// <summary>
    /// Base address for every request; each method appends its own endpoint path.
    /// </summary>
    private const string apiBaseUrl = "https://game-server.example/api/AloneServer";
    /// <summary>
    /// Stays null until the login flow sets it after a successful lookup; MenuManager checks it for
    /// null to decide whether the player is signed in.
    /// </summary>
    public static Account clientAccount;

    /// <summary>
    /// Must be run as a coroutine. The callback gets true only when the request succeeded and the
    /// reply holds a status entry that is the boolean true; a missing key or a value of another
    /// type is reported as the name being taken.
    /// </summary>
    public static IEnumerator CreateAccount(string username, string password, string hashCode, Action<bool, string> callback)
    {
        var request = new
        {
            username = username,
            password = password,
            hashCode = hashCode
        };

        string jsonRequest = JsonConvert.SerializeObject(request);
        byte[] jsonRequestBytes = Encoding.UTF8.GetBytes(jsonRequest);

        using (UnityWebRequest webRequest = new UnityWebRequest(apiBaseUrl + "/create-account", "POST"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonRequestBytes);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            yield return webRequest.SendWebRequest();

            // Network failures and HTTP error statuses both take this branch and report the same
            // connection message.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error creating account: " + webRequest.error);
                callback?.Invoke(false, "Connection error");
            }
            else
            {
                var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(webRequest.downloadHandler.text);

                if (response.TryGetValue("status", out object status) && status is bool created && created)
                {
                    callback?.Invoke(true, "Compte créé avec succès");
                }
                else
                {
                    callback?.Invoke(false, "Un compte utilise déjà ce pseudo");
                }
            }
        }
    }
    /// <summary>
    /// Only replies that arrived reach onResult, as raw unparsed text; on a network or HTTP error
    /// the coroutine logs and loads the Menu scene without calling onResult.
    /// </summary>
    public static IEnumerator GetAccount(string hashCode, Action<string> onResult)
    {
        var request = new
        {
            hashCode = hashCode
        };

        string jsonRequest = JsonConvert.SerializeObject(request);

        byte[] jsonRequestBytes = Encoding.UTF8.GetBytes(jsonRequest);

        using (UnityWebRequest webRequest = new UnityWebRequest(apiBaseUrl + "/get-account", "POST"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonRequestBytes);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");
            // After 5 seconds without an answer the request ends as a connection error and takes
            // the error branch below.
            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error retrieving account: " + webRequest.error);
                Utilities.LoadScene("Menu");
            }
            else
            {
                onResult(webRequest.downloadHandler.text);
            }
        }
    }

    public static void SaveHashCode(string hashCode)
    {
        PlayerPrefs.SetString("hash_code", hashCode);
        PlayerPrefs.Save();
    }
    public static string LoadHashCode()
    {
        // Returns null when nothing was saved, which LoginManager treats the same as an empty
        // string.
        return PlayerPrefs.GetString("hash_code", null);
    }
    /// <summary>
    /// Joins the two values with a colon, hashes the UTF-8 bytes with SHA-256 and writes each of
    /// the 32 bytes as two lowercase hex digits, giving a 64-character key; a byte of 10 becomes
    /// "0a". The same pair always gives the same key, which lets GetAccount find the account from a
    /// stored key alone.
    /// </summary>
    public static string GenerateHashCode(string username, string password)
    {
        string pseudoHash = username + ":" + password;

        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(pseudoHash));
            StringBuilder builder = new StringBuilder();

            foreach (var b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }

            return builder.ToString();
        }
    }
}

/// <summary>
/// Wrapper for a reply whose account sits under a data key; LoginManager keeps only its data field.
/// </summary>
[Serializable]
public class AccountData
{
    public Account data;
}
[Serializable]
public class Account
{
    public string username;
}
