/*
 * Drives the login scene's three panels (main menu, login form and register form), switched with
 * SetActive from button handlers. On start it hides all three and, if a key was saved earlier,
 * tries to sign in with it silently. The main menu is shown only when no key is stored or that
 * lookup comes back empty. Login and register both derive the SHA-256 key from the typed name and
 * password and call AccountManager coroutines, and a successful register runs the login flow at
 * once with the same credentials. A successful sign-in sets AccountManager.clientAccount and loads
 * the Menu scene.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

public class LoginManager : MonoBehaviour
{
    [Header("References")]
    public GameObject mainMenu;

    [Space(10)]
    public GameObject loginMenu;
    public TMP_InputField loginUsernameInput;
    public TMP_InputField loginPasswordInput;
    public TMP_Text loginErrorText;

    [Space(10)]
    public GameObject registerMenu;
    public TMP_InputField registerUsernameInput;
    public TMP_InputField registerPasswordInput;
    public TMP_InputField registerConfirmPasswordInput;
    public TMP_Text registerErrorText;

    /// <summary>
    /// Panels stay hidden during the auto-login request; the main menu appears only when there is
    /// no stored key or AutoLogin gets an empty reply.
    /// </summary>
    private void Start()
    {
        mainMenu.SetActive(false);
        loginMenu.SetActive(false);
        registerMenu.SetActive(false);

        string hashCode = AccountManager.LoadHashCode();
        if (!string.IsNullOrEmpty(hashCode))
        {
            StartCoroutine(AutoLogin(hashCode));
        }
        else
        {
            mainMenu.SetActive(true);
        }
    }

    #region Main Menu Methods

    public void OnLoginButtonPressed()
    {
        mainMenu.SetActive(false);
        loginMenu.SetActive(true);

        loginErrorText.text = "";
    }
    public void OnRegisterButtonPressed()
    {
        mainMenu.SetActive(false);
        registerMenu.SetActive(true);

        registerErrorText.text = "";
    }
    public void OnQuitButtonPressed()
    {
        Application.Quit();
    }

    #endregion

    #region Login Methods

    /// <summary>
    /// An empty name or password only shows a message and sends nothing.
    /// </summary>
    public void OnLoginSubmitButtonPressed()
    {
        string username = loginUsernameInput.text;
        string password = loginPasswordInput.text;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            loginErrorText.text = "Please enter both username and password.";
        }
        else
        {
            StartCoroutine(Login(username, password));
        }
    }
    public void OnLoginBackButtonPressed()
    {
        loginMenu.SetActive(false);
        mainMenu.SetActive(true);
    }

    /// <summary>
    /// GetAccount sends the derived key, not the password. A reply counts as success when it is
    /// non-empty and lacks the exact text "data":null, a plain substring test on the raw JSON. On
    /// success the key is saved for the next start before the account is parsed and Menu loads. If
    /// the request itself fails, this callback never runs and GetAccount loads Menu instead.
    /// </summary>
    private IEnumerator Login(string username, string password)
    {
        loginErrorText.text = "Logging in...";

        string hashCode = AccountManager.GenerateHashCode(username, password);
        yield return StartCoroutine(AccountManager.GetAccount(hashCode, accountInfo =>
        {
            if (!string.IsNullOrEmpty(accountInfo) && !accountInfo.Contains("\"data\":null"))
            {
                AccountManager.SaveHashCode(hashCode);

                loginMenu.SetActive(false);

                // JsonUtility fills the serializable AccountData wrapper, and only its data field
                // is kept.
                AccountManager.clientAccount = JsonUtility.FromJson<AccountData>(accountInfo).data;

                Utilities.LoadScene("Menu");
            }
            else
            {
                loginErrorText.text = "Nom d'utilisateur ou mot de passe incorrect";
            }
        }));
    }

    #endregion

    #region Register Methods

    /// <summary>
    /// Checks run in order, empty fields first and then a password mismatch; only input passing
    /// both starts a request.
    /// </summary>
    public void OnRegisterSubmitButtonPressed()
    {
        string username = registerUsernameInput.text;
        string password = registerPasswordInput.text;
        string confirmPassword = registerConfirmPasswordInput.text;

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            registerErrorText.text = "Veuillez entrer un nom d'utilisateur et un mot de passe";
        }
        else if (password != confirmPassword)
        {
            registerErrorText.text = "Les deux mots de passe ne correspondent pas";
        }
        else
        {
            StartCoroutine(Register(username, password));
        }
    }
    public void OnRegisterBackButtonPressed()
    {
        registerMenu.SetActive(false);
        mainMenu.SetActive(true);
    }
    /// <summary>
    /// A created account chains straight into Login with the same name and password, so the user
    /// ends up signed in; on failure the message from CreateAccount is shown.
    /// </summary>
    private IEnumerator Register(string username, string password)
    {
        registerErrorText.text = "Registering...";

        string hashCode = AccountManager.GenerateHashCode(username, password);
        yield return StartCoroutine(AccountManager.CreateAccount(username, password, hashCode, (success, message) =>
        {
            if (success)
            {
                StartCoroutine(Login(username, password));
            }
            else
            {
                registerErrorText.text = message;
            }
        }));
    }

    #endregion

    /// <summary>
    /// Uses the same success test as Login, but the key is already stored so it isn't saved again;
    /// an empty or data-null reply shows the main menu for a manual sign-in.
    /// </summary>
    private IEnumerator AutoLogin(string hashCode)
    {
        yield return StartCoroutine(AccountManager.GetAccount(hashCode, accountInfo =>
        {
            if (!string.IsNullOrEmpty(accountInfo) && !accountInfo.Contains("\"data\":null"))
            {
                AccountManager.clientAccount = JsonUtility.FromJson<AccountData>(accountInfo).data;

                Utilities.LoadScene("Menu");
            }
            else
            {
                mainMenu.SetActive(true);
            }
        }));
    }
}
