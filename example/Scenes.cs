// The host's part of the Unity player: the Login, Menu and Game scenes and the prefabs, composed as
// the project's scenes hold them (what the scripts find by name or reference, and nothing else).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Scenes
{
    /// <summary>
    /// Built once by Register before any scene, then reused each time a scene builder runs; the
    /// Menu and Game builders only read them.
    /// </summary>
    static GameObject tilePrefab, propPrefab, playerPrefab, remotePlayerPrefab, saveLinkPrefab;

    public static void Register()
    {
        // Prefabs come first because the scene builders copy these fields into the objects they
        // create.
        BuildPrefabs();
        Engine.RegisterScene("Login", Login);
        Engine.RegisterScene("Menu", Menu);
        Engine.RegisterScene("Game", Game);
    }

    static GameObject Make(string name, Component parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        // A null or destroyed parent leaves the object at the root, through Unity's overloaded
        // bool test on the component.
        go.transform.parent = parent ? parent.transform : null;
        return go;
    }

    /// <summary>
    /// The object gets only its transform before T is added, so T is its one added component.
    /// </summary>
    static T Make<T>(string name, Component parent) where T : Component => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// The click is bound to the named method on target, with argument passed along when given;
    /// Program's click command then invokes it.
    /// </summary>
    static Button MakeButton(string name, Component parent, Object target, string method, object argument = null)
    {
        var button = Make<Button>(name, parent);
        button.onClick.AddListener(target, method, argument);
        return button;
    }

    static TMP_Text MakeText(string name, Component parent) => Make<TMP_Text>(name, parent);
    static TMP_InputField MakeField(string name, Component parent) => Make<TMP_InputField>(name, parent);

    // Missing art: blank sprites; characters stand on their feet (pivot at the bottom).
    static Sprite Blank(float pivotY = 0.5f) => Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, pivotY));

    static void BuildPrefabs()
    {
        tilePrefab = Engine.MakePrefab(new GameObject("Tile", typeof(SpriteRenderer)));
        tilePrefab.GetComponent<SpriteRenderer>().sprite = Blank();

        var damageNumber = Engine.MakePrefab(new GameObject("DamageNumber", typeof(RectTransform)));
        // The damage number carries its TMP_Text on a child named DamageText, not on the prefab
        // root.
        Make("DamageText", damageNumber.transform, typeof(RectTransform)).AddComponent<TMP_Text>();

        propPrefab = Engine.MakePrefab(new GameObject("Prop"));
        var prop = propPrefab.AddComponent<PropObject>();
        prop.propGfx = Make<SpriteRenderer>("PropGfx", prop);
        prop.propShadow = Make<SpriteRenderer>("PropShadow", prop);
        prop.damageEffectPrefab = damageNumber;

        playerPrefab = Engine.MakePrefab(new GameObject("Player"));
        var player = playerPrefab.AddComponent<PlayerController>();
        (player.moveSpeed, player.attackSpeed, player.actionRecover) = (0.25f, 0.3f, 0.05f);
        var animator = playerPrefab.AddComponent<Animator>();
        // Setting any of these attack triggers queues ApplyDamages on the player, because the
        // Animator here turns a trigger into its registered function.
        foreach (var attack in new[] { "Attack Side", "Attack Top", "Attack Down" })
            animator.AddEvent(attack, nameof(PlayerController.ApplyDamages));
        animator.AddEvent("Jump", nameof(PlayerController.PlayFallEffect));
        player.fallEffect = Character(playerPrefab, "Player");

        remotePlayerPrefab = Engine.MakePrefab(new GameObject("RemotePlayer"));
        var remote = remotePlayerPrefab.AddComponent<NetworkController>();
        // The remote player reacts only to Jump, so remote attacks fire no damage event.
        remotePlayerPrefab.AddComponent<Animator>().AddEvent("Jump", nameof(NetworkController.PlayFallEffect));
        remote.fallEffect = Character(remotePlayerPrefab, "RemotePlayer");

        // Each save entry is a copy of this prefab, and its two buttons act on their own SaveLink.
        saveLinkPrefab = Engine.MakePrefab(new GameObject("SaveLink"));
        var saveLink = saveLinkPrefab.AddComponent<SaveLink>();
        saveLink.saveNameText = MakeText("SaveName", saveLink);
        MakeButton("PlaySave", saveLink, saveLink, nameof(SaveLink.PlaySave));
        MakeButton("DeleteSave", saveLink, saveLink, nameof(SaveLink.DeleteSave));
    }

    // A character's sprite (with its offset) and its landing particles.
    static ParticleSystem Character(GameObject root, string name)
    {
        // The graphics child is named after the character, as in PlayerGfx or EnemyGfx, and
        // carries GfxOffset beside its renderer; its blank sprite has its pivot on the bottom
        // edge.
        var gfx = Make(name + "Gfx", root.transform, typeof(SpriteRenderer), typeof(GfxOffset));
        gfx.GetComponent<SpriteRenderer>().sprite = Blank(0f);
        // The returned particle system becomes the character's fallEffect.
        return Make<ParticleSystem>(name + "FallEffect", root.transform);
    }

    static void Login()
    {
        // LoginManager is the root; every panel and control hangs below it and is also held in one
        // of its fields.
        var login = new GameObject("LoginManager").AddComponent<LoginManager>();

        login.mainMenu = Make("MainPanel", login);
        MakeButton("LoginButton", login.mainMenu.transform, login, nameof(LoginManager.OnLoginButtonPressed));
        MakeButton("RegisterButton", login.mainMenu.transform, login, nameof(LoginManager.OnRegisterButtonPressed));
        MakeButton("QuitButton", login.mainMenu.transform, login, nameof(LoginManager.OnQuitButtonPressed));

        // Each panel is stored in its field and its transform reused as the parent of its
        // controls; unlike the Menu pages, none is deactivated here.
        var panel = (login.loginMenu = Make("LoginPanel", login)).transform;
        // Control names are how commands address them, as in "type LoginUsername name" followed by
        // "click LoginSubmit".
        login.loginUsernameInput = MakeField("LoginUsername", panel);
        login.loginPasswordInput = MakeField("LoginPassword", panel);
        login.loginErrorText = MakeText("LoginError", panel);
        MakeButton("LoginSubmit", panel, login, nameof(LoginManager.OnLoginSubmitButtonPressed));
        MakeButton("LoginBack", panel, login, nameof(LoginManager.OnLoginBackButtonPressed));

        panel = (login.registerMenu = Make("RegisterPanel", login)).transform;
        login.registerUsernameInput = MakeField("RegisterUsername", panel);
        login.registerPasswordInput = MakeField("RegisterPassword", panel);
        login.registerConfirmPasswordInput = MakeField("RegisterConfirmPassword", panel);
        login.registerErrorText = MakeText("RegisterError", panel);
        MakeButton("RegisterSubmit", panel, login, nameof(LoginManager.OnRegisterSubmitButtonPressed));
        MakeButton("RegisterBack", panel, login, nameof(LoginManager.OnRegisterBackButtonPressed));
    }

    // The default world: the default spawn (100, 100) stands in its middle.
    static WorldOptionsData DefaultWorld => new() { mapSize = 200, noiseScale = 40, octaves = 4, persistence = 0.5f, lacunarity = 2, seed = 1 };

    static void Menu()
    {
        // Kept across scenes: the data for the Game scene, the UDP endpoint and the network players.
        var kept = new GameObject("TransmittedDataManager");
        // Every Transmitted component sits on the one kept object, so the data holder and the
        // network parts travel together.
        var data = kept.AddComponent<TransmittedDataManager>();
        data.transmittedWorldOptions = kept.AddComponent<TransmittedWorldOptions>();
        var world = data.transmittedWorldOptions.worldOptionsData = DefaultWorld;
        data.transmittedWorldModifications = kept.AddComponent<TransmittedWorldModifications>();
        data.transmittedWorldModifications.worldModificationsData = new() { propModifications = Array.Empty<PropModification>() };
        data.transmittedPlayerState = kept.AddComponent<TransmittedPlayerState>();
        data.emptySlot = Blank();
        var udp = kept.AddComponent<UDPClient>();
        (udp.ipAddressToSend, udp.portToSend) = ("127.0.0.1", 747);
        udp.networkManager = kept.AddComponent<NetworkManager>();
        udp.networkManager.ncPrefab = remotePlayerPrefab;

        // The Game scene builds its own WorldAtlas as well.
        new GameObject("WorldAtlas").AddComponent<WorldAtlas>();

        var menus = new GameObject("MenuManager").AddComponent<MenuManager>();
        menus.savePrefab = saveLinkPrefab;
        Menu NewMenu(string name, string menuName)
        {
            // Each page starts hidden; only MainMenu is shown once all are made.
            var menu = Make<Menu>(name, menus);
            menu.menuName = menuName;
            menu.gameObject.SetActive(false);
            return menu;
        }
        var main = NewMenu("MainMenu", "main");
        var create = NewMenu("CreateMenu", "create");
        var saves = NewMenu("SavesMenu", "saves");
        var server = NewMenu("ServerMenu", "server");
        // The menus array also holds a ServerData page that has no controls.
        menus.menus = new[] { main, create, saves, server, NewMenu("ServerData", "ServerData") };
        main.gameObject.SetActive(true);

        // OpenMenu is given either the Menu object itself or its menuName, and these buttons use
        // both forms.
        MakeButton("NewWorld", main, menus, nameof(MenuManager.OpenMenu), create);
        MakeButton("LoadWorld", main, menus, nameof(MenuManager.OpenMenu), "saves");
        menus.joinServerButton = MakeButton("Multiplayer", main, menus, nameof(MenuManager.OpenMenu), server);
        menus.logoutButton = MakeButton("Logout", main, menus, nameof(MenuManager.Logout));
        // Multiplayer and Logout start disabled, so clicking them prints "is not clickable" until
        // something enables them.
        menus.joinServerButton.interactable = menus.logoutButton.interactable = false;
        menus.usernameText = MakeText("Username", main);

        // A null value makes a text field option and a number makes a slider that starts at the
        // default world's value; options are named, so "slide mapSize 150" or "type seed 42" set
        // them.
        foreach (var (option, value) in new (string, float?)[] { ("worldName", null), ("mapSize", world.mapSize),
            ("noiseScale", world.noiseScale), ("octaves", world.octaves), ("persistence", world.persistence), ("lacunarity", world.lacunarity), ("seed", null), ("offsetX", null), ("offsetY", null) })
        {
            var worldOption = Make<WorldOption>(option, create);
            worldOption.optionName = option;
            worldOption.text = MakeText(option + "Value", worldOption);
            if (value is float start) worldOption.gameObject.AddComponent<Slider>().value = start;
            else worldOption.gameObject.AddComponent<TMP_InputField>();
        }
        // The map preview is the image that "shot MapPreview FILE" writes out.
        Make<Image>("MapPreview", create);
        MakeButton("CreateWorld", create, menus, nameof(MenuManager.CreateWorld));
        MakeButton("CreateBack", create, menus, nameof(MenuManager.OpenMenu), "main");

        menus.saveContainer = Make("SaveContainer", saves).transform;
        MakeButton("SavesBack", saves, menus, nameof(MenuManager.OpenMenu), "main");

        var ping = menus.gameObject.AddComponent<PingServer>();
        ping.inputField = MakeField("ServerIP", server);
        MakeButton("FetchServer", server, ping, nameof(PingServer.FetchServer));
        ping.joinButton = MakeButton("JoinServer", server, ping, nameof(PingServer.JoinServer));
        // The Join button starts disabled, so a click on it only prints that it is not clickable
        // until it is enabled.
        ping.joinButton.interactable = false;
        ping.serverDescription = MakeText("ServerDescription", server);
        MakeButton("ServerBack", server, menus, nameof(MenuManager.OpenMenu), "main");
    }

    static void Game()
    {
        new GameObject("WorldAtlas").AddComponent<WorldAtlas>();
        new GameObject("ShakeManager").AddComponent<ShakeManager>().shakeFrequency = 30;
        var cameraFollow = new GameObject("Camera", typeof(Camera)).AddComponent<CameraFollow>();
        (cameraFollow.smoothSpeed, cameraFollow.offset) = (5, new Vector3(0, 0, -10));
        new GameObject("AstarDisplay").AddComponent<AstarDisplay>();
        new GameObject("PlayerManager").AddComponent<PlayerManager>().playerPrefab = playerPrefab;

        // The canvas root has a RectTransform, so Find's cell lookup never takes it for a world
        // object.
        var canvas = new GameObject("GameCanvas", typeof(RectTransform));
        var generation = new GameObject("WorldGeneration").AddComponent<WorldGeneration>();
        (generation.tilePrefab, generation.propPrefab) = (tilePrefab, propPrefab);
        generation.generationOverlay = Make("GenerationOverlay", canvas.transform);
        generation.tileGenerationText = MakeText("TileGenerationText", generation.generationOverlay.transform);
        generation.propGenerationText = MakeText("PropGenerationText", generation.generationOverlay.transform);

        var inventory = Make<InventoryManager>("Inventory", canvas.transform);
        // Eight slots, all named Slot, so commands pick one as Slot#N; slot i sits at x = 40 +
        // 50i, from 40 for the first to 390 for the eighth, all at y 40.
        inventory.slots = new Slot[8];
        for (int i = 0; i < inventory.slots.Length; i++)
        {
            var slot = inventory.slots[i] = Make("Slot", inventory, typeof(RectTransform)).AddComponent<Slot>();
            slot.transform.localPosition = new Vector3(40 + 50 * i, 40);
            slot.slotBackground = slot.gameObject.AddComponent<Image>();
            slot.slotImage = Make<Image>("SlotImage", slot);
            slot.slotText = MakeText("SlotText", slot);
        }

        var mouse = Make("MouseSlot", canvas.transform, typeof(RectTransform)).AddComponent<MouseContentGfx>();
        // The mouse slot was made with a RectTransform, so this cast holds.
        mouse.mouseSlot = (RectTransform)mouse.transform;
        mouse.slotImage = Make<Image>("MouseSlotImage", mouse);
        mouse.slotText = MakeText("MouseSlotText", mouse);

        var enemyObject = new GameObject("Enemy", typeof(Animator));
        // The enemy starts four units left of the default spawn (100, 100).
        enemyObject.transform.position = new Vector3(96, 100);
        var enemy = enemyObject.AddComponent<EnemyController>();
        (enemy.moveSpeed, enemy.attackSpeed, enemy.actionRecover) = (0.5f, 0.5f, 0.3f);
        // The enemy has only a Jump event, so its attacks fire no animation event.
        enemyObject.GetComponent<Animator>().AddEvent("Jump", nameof(EnemyController.PlayFallEffect));
        enemy.fallEffect = Character(enemyObject, "Enemy");
    }
}
