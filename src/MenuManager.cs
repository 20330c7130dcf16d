/*
 * Runs the main menu scene: shows the signed-in user, lists local saves as SaveLink entries,
 * switches between Menu panels and starts the Game scene. Starting a new world first writes its
 * options through SaveManager from the values held in TransmittedDataManager. UDPClient.IsActive
 * is then set from the server flag before the scene change.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public static MenuManager Instance;

    public Menu[] menus;
    public bool fetchMenus;

    [Space(10)]
    public Transform saveContainer;
    public GameObject savePrefab;

    [Space(10)]
    public Button joinServerButton;
    public Button logoutButton;
    public TMP_Text usernameText;

    void Awake()
    {
        // Set on every entry to this scene; LoadGame later overwrites it with its server argument.
        UDPClient.IsActive = true;
        Instance = this;
    }
    void Start()
    {
        // Join and logout buttons are enabled only when the login flow has set an account.
        if (AccountManager.clientAccount != null)
            ConnectedToNetwork();

        SetupSaves();
    }

    void ConnectedToNetwork()
    {
        joinServerButton.interactable = true;
        logoutButton.interactable = true;

        usernameText.text = "Connecté en tant que " + AccountManager.clientAccount.username;
    }

    /// <summary>
    /// Rebuilds the list from scratch. Destroy takes effect at the end of the frame, so it does not
    /// disturb the loop over the children, and old and new entries coexist until then.
    /// </summary>
    public void SetupSaves()
    {
        foreach (Transform child in saveContainer)
        {
            Destroy(child.gameObject);
        }

        List<string> saveNames = SaveManager.ListAllSaves();

        foreach (string saveName in saveNames)
        {
            GameObject gameObject = Instantiate(savePrefab, saveContainer);
            gameObject.GetComponent<SaveLink>().Setup(saveName);
        }
    }

    void OnValidate()
    {
        if (fetchMenus == false) return;
        fetchMenus = false;

        menus = GetComponentsInChildren<Menu>(true);
    }

    /// <summary>
    /// Every menu other than the given one is hidden; passing one that isn't in the array hides
    /// them all.
    /// </summary>
    public void OpenMenu(Menu menu)
    {
        foreach (Menu _menu in menus)
        {
            _menu.gameObject.SetActive(_menu == menu);
        }
    }
    /// <summary>
    /// Every menu whose name matches is shown, so duplicates all appear, and none is shown when
    /// nothing matches.
    /// </summary>
    public void OpenMenu(string menuName)
    {
        foreach (Menu menu in menus)
        {
            menu.gameObject.SetActive(menu.menuName == menuName);
        }
    }

        public void CreateWorld()
    {
        LoadGame(true, false);
    }
    /// <summary>
    /// For a new world a blank or whitespace name aborts the whole call, so no save is written and
    /// no scene loads. Loading an existing save skips the write and only sets the UDP flag and
    /// loads Game.
    /// </summary>
    public void LoadGame(bool newGame, bool server)
    {
        if (newGame)
        {
            TransmittedWorldOptions _transmittedWorldOptions = TransmittedDataManager.Instance.transmittedWorldOptions;
            if (string.IsNullOrWhiteSpace(_transmittedWorldOptions.worldName)) return;

            WorldModificationsData _worldModificationsData = TransmittedDataManager.Instance.transmittedWorldModifications.worldModificationsData;

            SaveManager.SaveWorldOptionsData(_transmittedWorldOptions.worldName, _transmittedWorldOptions.worldOptionsData, _worldModificationsData, null);
        }

        UDPClient.IsActive = server;

        Utilities.LoadScene("Game");
    }

    /// <summary>
    /// Overwrites the stored key with null and returns to the Login scene, whose start-up
    /// auto-login runs only for a non-empty stored key.
    /// </summary>
    public void Logout()
    {
        AccountManager.SaveHashCode(null);
        Utilities.LoadScene("Login");
    }
}
