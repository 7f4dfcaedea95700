using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Mech3DotNet;
using Mech3DotNet.Types.Gamez;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Motion;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Zbd;
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The game's central object: the settings, the data of the MW3 installation, the world and the mechs in it.
public class Main : MonoBehaviour
{
    /// <summary>
    /// The one instance, set in Awake. The static properties that read through it throw before
    /// then, except worldID, which checks.
    /// </summary>
    public static Main reader;

    // Running without the game (the NetBench server, tools): no menus, worlds or mechs.
    public static bool minimal;

    // The data is mirrored on X into Unity's space (ZRoot.LoadNetPath always mirrors its nodes).
    public static bool mirrorData = true;

    public static bool invertY;

    public static float heatMultiplier = 1f;
    public static float damageMultiplier = 1f;
    public static float throttleAcc = 1f;

    // Weapons hit the world (Default) and the mechs' collider parts (Mech, 10); walking and its collisions only the world.
    public static int layer_WeaponCollidees = (1 << 0) | (1 << 10);
    /// <summary>
    /// Only the Default layer (1).
    /// </summary>
    public static int layer_noWalknoDamage = 1 << 0;

    public static bool loadingWorld;

    public static Variant lastMechlabVariant;

    // The player respawns with the 'Mech taken out of the mechlab or the lobby.
    public static Variant nextVariant
    {
        get
        {
            return lastMechlabVariant;
        }
    }

    /// <summary>
    /// Filled from the input actions every Update.
    /// </summary>
    public static InputAxes inputAxes = new InputAxes();

    public static Vector2 mousePosition
    {
        get
        {
            return MouseWrapper.current.position.ReadValue();
        }
    }

    public static float appliedTorsoTwist
    {
        get
        {
            return reader.quickSettings.appliedTorsoTwist;
        }
    }

    public static float torsoTwistMouseSens
    {
        get
        {
            return reader.quickSettings.torsoTwistMouseSens;
        }
    }

    public static string playerName
    {
        get
        {
            return reader.quickSettings.playerName;
        }
    }

    // The temperature of the area played; elsewhere that of an area by default (CustomAreaData).
    public static float temperature
    {
        get
        {
            if (reader.cCustomArea != null)
            {
                return reader.cCustomArea.temperature;
            }
            // With no custom area played, the temperature is always 24.
            return 24f;
        }
    }

    // The id of the world played, the shard channel of its players: a custom area's ID, or the MW3 world's number
    // (MainUI.AreaIDtoCodename). worldIDUnsafe names it while the world is still loading; worldID is 0 without a world.
    public static int worldIDUnsafe
    {
        get
        {
            if (reader.cCustomArea != null)
            {
                return reader.cCustomArea.ID;
            }
            return NametoWorldID(reader.cWorld);
        }
    }

    public static int worldID
    {
        get
        {
            if (reader == null || reader.world == null)
            {
                return 0;
            }
            return worldIDUnsafe;
        }
    }

    public static int NametoWorldID(string worldName)
    {
        // Ids run from 1 up to the first one with an empty codename; a name that matches none
        // gives 0.
        for (int id = 1; MainUI.AreaIDtoCodename(id) != ""; id++)
        {
            if (MainUI.AreaIDtoCodename(id) == worldName)
            {
                return id;
            }
        }
        return 0;
    }

    static Vault _vault;
    public static Vault vault
    {
        get
        {
            // Made on first use and kept for the process; the same holds for engines and the
            // default materials.
            if (_vault == null)
            {
                _vault = new Vault();
            }
            return _vault;
        }
    }

    static EnginesReader _engines;
    public static EnginesReader engines
    {
        get
        {
            if (_engines == null)
            {
                _engines = new EnginesReader();
            }
            return _engines;
        }
    }

    // The player's lance: the 'Mechs of usermechs.json (MPScreen writes it), the empty slots with the first variant of the chassis of the settings.
    static List<Variant> _variantSelection;
    public static List<Variant> variantSelection
    {
        get
        {
            if (_variantSelection == null)
            {
                _variantSelection = new List<Variant>();
                UserMechList umechs = null;
                string path = Application.persistentDataPath + "/usermechs.json";
                if (File.Exists(path))
                {
                    // Read once; the list is never rebuilt, so later writes to usermechs.json are
                    // not seen in this process.
                    umechs = JsonUtility.FromJson<UserMechList>(File.ReadAllText(path));
                }
                // Always four slots. A saved slot whose variant is not found falls back to the
                // first variant of the settings' chassis. ReadChassisVariants has to run before
                // allVariants is indexed, and a chassis with no variants leaves the slot null.
                for (int i = 0; i < 4; i++)
                {
                    Variant v = null;
                    if (umechs != null && umechs.variants != null && i < umechs.variants.Length)
                    {
                        MainUI.MechLab.ReadChassisVariants(umechs.variants[i].mech);
                        MainUI.MechLab.allVariants[umechs.variants[i].mech].TryGetValue(umechs.variants[i].variant, out v);
                    }
                    if (v == null)
                    {
                        MainUI.MechLab.ReadChassisVariants(reader.quickSettings.chassis);
                        foreach (Variant first in MainUI.MechLab.allVariants[reader.quickSettings.chassis].Values)
                        {
                            v = first;
                            break;
                        }
                    }
                    _variantSelection.Add(v);
                }
            }
            return _variantSelection;
        }
    }

    static Material _defaultMaterial;
    public static Material defaultMaterial
    {
        get
        {
            if (_defaultMaterial == null)
            {
                // One material is shared by every user, so changing it changes every renderer that
                // holds it.
                _defaultMaterial = new Material(Shader.Find("UnMech3/World/Default"));
            }
            return _defaultMaterial;
        }
    }

    static Material _defaultMaterialAlpha;
    public static Material defaultMaterialAlpha
    {
        get
        {
            if (_defaultMaterialAlpha == null)
            {
                _defaultMaterialAlpha = new Material(Shader.Find("UnMech3/World/DefaultAlpha"));
            }
            return _defaultMaterialAlpha;
        }
    }

    static Material _defaultColored;
    public static Material defaultColored
    {
        get
        {
            if (_defaultColored == null)
            {
                _defaultColored = new Material(Shader.Find("UnMech3/World/Colored"));
            }
            return _defaultColored;
        }
    }

    static Material _dummyMaterial;
    public static Material dummyMaterial
    {
        get
        {
            if (_dummyMaterial == null)
            {
                _dummyMaterial = new Material(Shader.Find("UnMech3/World/Dummy"));
            }
            return _dummyMaterial;
        }
    }

    #region Instance

    public NetBench network;
    public NetWrapper netBenchWrapper;
    public PlayerInput inputs;

    public bool networked
    {
        get
        {
            return network != null && network.running;
        }
    }

    public bool commanderMode { get; set; }

    public MainUI ui
    {
        get
        {
            return MainUI.mainUI;
        }
    }

    public string cWorld;
    public string cMap;
    public CustomAreaData cCustomArea;

    public ZRoot world;
    public Mech playerMech;
    public LinkedList<Mech> mechs = new LinkedList<Mech>();
    public List<OpPointNode> opPointNodes = new List<OpPointNode>();
    public LinkedList<TransformOperator> tOperators = new LinkedList<TransformOperator>();
    public LinkedList<object> fineTuneCallAnimEvents = new LinkedList<object>();
    public Dictionary<string, ZSound> sounds = new Dictionary<string, ZSound>();
    public bool skipCockpits;

    // The world and the mission chosen last (the menu's dropdowns start on them). Then what the game scene held, with the
    // values its inspector gave them: the camera, the event system, the Canvas with MainUI and its prefabs, NetBench as a
    // client with NetWrapper; and the teams and the input actions. Without an installation at mech3GameLocation the
    // settings file is written for the player to fill, and the game ends.
    void Awake()
    {
        reader = this;
        cWorld = quickSettings.map;
        cMap = quickSettings.mission;
        // The settings have been read, or defaulted, through quickSettings before this check. With
        // no installation they are written back, so the file exists to edit. Application.Quit does
        // nothing in the Editor, so the return is what stops the set-up.
        if (string.IsNullOrEmpty(mech3GameLocation) || !Directory.Exists(mech3ZbdLocation))
        {
            SaveSettings();
            Debug.LogError("No MechWarrior 3 installation at \"" + mech3GameLocation + "\": set mech3GameLocation in " + Application.persistentDataPath + "/settings.json to the game's folder, the one that holds zbd/");
            Application.Quit();
            return;
        }
        sounds = LoadSounds(mech3ZbdLocation, "soundsH.zbd");
        TeamsSetUp();
        InputsSetUp();

        var mainCamera = new GameObject("Main Camera");
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CommanderCamera>();

        var eventSystem = new GameObject("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        eventSystem.AddComponent<InputSystemUIInputModule>();

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        // The canvas takes the screen's size at this moment; a resolution change reloads the scene
        // to rebuild it.
        canvas.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        (canvas.transform as RectTransform).sizeDelta = new Vector2(Screen.width, Screen.height);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<GraphicRaycaster>();
        var mainUI = canvas.AddComponent<MainUI>();
        // One prefab per PrefabTypes value, loaded from Resources/Prefabs by the value's name. The
        // cast needs the values to run 0, 1, 2 and so on, and a missing prefab leaves null in its
        // slot.
        mainUI.prefabs = new GameObject[System.Enum.GetValues(typeof(MainUI.PrefabTypes)).Length];
        for (int i = 0; i < mainUI.prefabs.Length; i++)
        {
            mainUI.prefabs[i] = Resources.Load<GameObject>("Prefabs/" + (MainUI.PrefabTypes)i);
        }

        var netBench = new GameObject("NetBench");
        network = netBench.AddComponent<NetBench>();
        // A client only: this instance never hosts.
        network.allowHosting = false;
        network.showUI = false;
        netBenchWrapper = netBench.AddComponent<NetWrapper>();
    }

    // The teams of the IFF registry, once: the Inner Sphere's forces (the player's, team 0) against the Clan, with mercenaries
    // and pirates; each team is the enemy of every other.
    static void TeamsSetUp()
    {
        // Awake runs again on every scene reload; this check keeps the static registry from
        // getting the teams twice.
        if (IFF.teams.Count > 0)
        {
            return;
        }
        new IFF("Inner Sphere", "Inner Sphere", "IS", IFF.TeamType.InnerSphere);
        new IFF("Clan Smoke Jaguar", "Smoke Jaguar", "CSJ", IFF.TeamType.Clan);
        new IFF("Mercenaries", "Mercenary", "MERC", IFF.TeamType.Mercenary);
        new IFF("Pirates", "Pirate", "PIR", IFF.TeamType.Pirate);
        foreach (IFF team in IFF.teams.Values)
        {
            foreach (IFF other in IFF.teams.Values)
            {
                if (other != team)
                {
                    // Each pair is visited both ways, so enmity is set from each side.
                    team.SetBelligerance(other, IFF.Belligerance.Enemy);
                }
            }
        }
    }

    // The actions by the names the game asks for, with their default keys, in one map (the options list it to rebind);
    // the player's own bindings come from keymaps.json, which the options write. The axes are fed in Update.
    static readonly string[,] defaultBindings =
    {
        { "Forward", "<Keyboard>/w" }, { "Backward", "<Keyboard>/s" }, { "Turn left", "<Keyboard>/a" }, { "Turn right", "<Keyboard>/d" },
        { "Torso left", "<Keyboard>/leftArrow" }, { "Torso right", "<Keyboard>/rightArrow" }, { "Torso up", "<Keyboard>/upArrow" }, { "Torso down", "<Keyboard>/downArrow" },
        { "Throttle stop", "<Keyboard>/x" }, { "Throttle 2", "<Keyboard>/2" }, { "Throttle 3", "<Keyboard>/3" }, { "Throttle 4", "<Keyboard>/4" },
        { "Throttle 5", "<Keyboard>/5" }, { "Throttle 6", "<Keyboard>/6" }, { "Throttle 7", "<Keyboard>/7" }, { "Throttle 8", "<Keyboard>/8" },
        { "Throttle 9", "<Keyboard>/9" }, { "Throttle max", "<Keyboard>/0" }, { "Throttle reverse", "<Keyboard>/minus" },
        { "Fire", "<Mouse>/leftButton" }, { "Fire group 1", "<Keyboard>/f1" }, { "Fire group 2", "<Keyboard>/f2" }, { "Fire group 3", "<Keyboard>/f3" },
        { "Fire group 4", "<Keyboard>/f4" }, { "Fire group 5", "<Keyboard>/f5" }, { "Fire group 6", "<Keyboard>/f6" },
        { "Fire mode", "<Keyboard>/backslash" }, { "Next weapon", "<Keyboard>/enter" }, { "Next ammo", "<Keyboard>/n" },
        { "Jump", "<Keyboard>/space" }, { "MASC toggle", "<Keyboard>/m" }, { "Lock torso", "<Keyboard>/l" },
        { "Torso autoreturn toggle", "<Keyboard>/home" }, { "Center legs to torso", "<Keyboard>/c" },
        { "Zoom", "<Keyboard>/z" }, { "Zoom lock", "<Keyboard>/b" }, { "External camera", "<Keyboard>/v" },
        { "Target under reticle", "<Keyboard>/t" }, { "Next Enemy", "<Keyboard>/e" },
        { "Next OpPoint", "<Keyboard>/pageDown" }, { "Previous OpPoint", "<Keyboard>/pageUp" },
        { "Heat override", "<Keyboard>/o" }, { "Flush coolant", "<Keyboard>/f" }, { "Powerup", "<Keyboard>/p" },
        { "Get up", "<Keyboard>/g" }, { "Eject", "<Keyboard>/delete" },
        { "Radar zoom", "<Keyboard>/r" }, { "Info dock", "<Keyboard>/i" }, { "Chat all", "<Keyboard>/y" },
    };

    void InputsSetUp()
    {
        var actions = new InputActionAsset();
        actions.name = "Controls";
        InputActionMap map = actions.AddActionMap("Mech");
        for (int i = 0; i < defaultBindings.GetLength(0); i++)
        {
            // All default bindings are buttons. The saved overrides are applied only after every
            // action exists, so each can find its binding.
            map.AddAction(defaultBindings[i, 0], InputActionType.Button, defaultBindings[i, 1]);
        }
        // The pointer's motion since the last frame, as a Vector2.
        map.AddAction("Mouse", InputActionType.Value, "<Pointer>/delta");
        string keymaps = Application.persistentDataPath + "/keymaps.json";
        if (File.Exists(keymaps))
        {
            actions.LoadBindingOverridesFromJson(File.ReadAllText(keymaps));
        }
        inputs = gameObject.AddComponent<PlayerInput>();
        inputs.actions = actions;
    }

    // The axes that piloting reads: each is the difference of the keys of its two directions; the mouse's motion as it is.
    void Update()
    {
        if (inputs == null)
        {
            return;
        }
        InputActionAsset a = inputs.actions;
        // With keys, each axis is -1, 0 or 1: W alone gives 1, and W and S together give 0.
        inputAxes.upDown = a["Forward"].ReadValue<float>() - a["Backward"].ReadValue<float>();
        inputAxes.leftRight = a["Turn right"].ReadValue<float>() - a["Turn left"].ReadValue<float>();
        inputAxes.twist = a["Torso right"].ReadValue<float>() - a["Torso left"].ReadValue<float>();
        inputAxes.pitch = a["Torso up"].ReadValue<float>() - a["Torso down"].ReadValue<float>();
        inputAxes.mouseAxis = a["Mouse"].ReadValue<Vector2>();
    }

    #endregion

    #region Settings

    QuickSettings _quickSettings;
    public QuickSettings quickSettings
    {
        get
        {
            // Read once. Without settings.json the defaults are used until SaveSettings writes
            // them.
            if (_quickSettings == null)
            {
                string path = Application.persistentDataPath + "/settings.json";
                if (File.Exists(path))
                {
                    _quickSettings = JsonUtility.FromJson<QuickSettings>(File.ReadAllText(path));
                }
                else
                {
                    _quickSettings = new QuickSettings();
                }
            }
            return _quickSettings;
        }
    }

    public void SaveSettings()
    {
        File.WriteAllText(Application.persistentDataPath + "/settings.json", JsonUtility.ToJson(quickSettings));
    }

    // The interface is built at the screen's size when the scene starts: once the swipe has closed (Stage.ChangeRes),
    // the scene starts again with the settings just saved.
    public void ChangeResExt(int resolutionIndex, int fullScreenMode)
    {
        StartCoroutine(ChangeResRestart());
    }

    IEnumerator ChangeResRestart()
    {
        // WaitForSeconds counts scaled time, so with Time.timeScale at 0 the reload never comes.
        yield return new WaitForSeconds(0.25f);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    #endregion

    #region Installation data

    public string mech3GameLocation
    {
        get
        {
            return quickSettings.mech3GameLocation;
        }
    }

    public string mech3ZbdLocation
    {
        get
        {
            return mech3GameLocation + "/zbd";
        }
    }

    Mech3AxInterop.Wrapper.RawDataBlock[] _rawMainReaderData;
    public Mech3AxInterop.Wrapper.RawDataBlock[] rawMainReaderData
    {
        get
        {
            if (_rawMainReaderData == null)
            {
                // Read once on first use and kept.
                _rawMainReaderData = Mech3AxInterop.Wrapper.ReaderMain(mech3ZbdLocation + "/reader.zbd", GameType.Mw);
            }
            return _rawMainReaderData;
        }
    }

    // The sound sets ("SETS/common", "SETS/mech", "SETS/<world>") of the entry "sounds" of reader.zbd.
    JSONNode _mainReaderSoundDefs;
    public JSONNode mainReaderSoundDefs
    {
        get
        {
            if (_mainReaderSoundDefs == null)
            {
                _mainReaderSoundDefs = JSON.Parse(Mech3AxInterop.Wrapper.GetBlockEntry(rawMainReaderData, "sounds").dataAsText);
            }
            return _mainReaderSoundDefs;
        }
    }

    Dictionary<string, Motion<Quaternion, Vector3>> _motions;
    public Dictionary<string, Motion<Quaternion, Vector3>> motions
    {
        get
        {
            if (_motions == null)
            {
                // Read once, and every caller gets the same dictionary. The in-place edits
                // GenerateMechAnimation makes to its motions therefore stay for later readers.
                _motions = MotionMw.ReadAsDict<Quaternion, Vector3>(mech3ZbdLocation + "/motion.zbd");
            }
            return _motions;
        }
    }

    public GameZDataMw LoadGamezMw(string worldName)
    {
        // Each call reads gamez.zbd again from the world's folder under zbd; nothing is cached
        // here.
        return GameZDataMw.Read(mech3ZbdLocation + "/" + worldName + "/gamez.zbd");
    }

    public GameZDataPm LoadGamezPm(string worldName)
    {
        return GameZDataPm.Read(mech3ZbdLocation + "/" + worldName + "/gamez.zbd");
    }

    public GameZDataRc LoadGamezRc(string worldName)
    {
        return GameZDataRc.Read(mech3ZbdLocation + "/" + worldName + "/gamez.zbd");
    }

    // A texture archive, by lower-case texture name (ZTexture.GetTexture). The stand-in's archive is one JSON object:
    // {"name": {"width": w, "height": h, "alpha": "None"|"Full"}}, each a blank texture of that size.
    public static Dictionary<string, ZTexture> LoadTextures(string zbdDir, string sub, string file)
    {
        // With no sub, the archive sits directly in zbdDir.
        string path = zbdDir + "/" + (sub != null ? sub + "/" : "") + file;
        var textures = new Dictionary<string, ZTexture>();
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
        {
            foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
            {
                var zt = new ZTexture();
                zt.name = entry.Name.ToLowerInvariant();
                JsonElement alpha;
                // Without "alpha", zt.alpha keeps its default. A value that names no AlphaMode,
                // case included, throws, and so does a missing width or height.
                if (entry.Value.TryGetProperty("alpha", out alpha))
                {
                    zt.alpha = (ZTexture.AlphaMode)System.Enum.Parse(typeof(ZTexture.AlphaMode), alpha.GetString());
                }
                zt.texture = new Texture2D(entry.Value.GetProperty("width").GetInt32(), entry.Value.GetProperty("height").GetInt32());
                zt.texture.name = zt.name;
                // Names are lower-cased, so of two that differ only in case, the later is kept.
                textures[zt.name] = zt;
            }
        }
        return textures;
    }

    // The sound archive, by file name without extension (ZSound.FromFile). The stand-in's archive is one JSON object:
    // {"name.wav": {"length": seconds}}, each a blank clip of that length.
    public static Dictionary<string, ZSound> LoadSounds(string zbdDir, string file)
    {
        var sounds = new Dictionary<string, ZSound>();
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(zbdDir + "/" + file)))
        {
            foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
            {
                var zs = new ZSound();
                zs.name = Path.GetFileNameWithoutExtension(entry.Name);
                // 22050 samples a second, mono: 1.5 s gives 33075 samples.
                zs.clip = AudioClip.Create(zs.name, (int)(entry.Value.GetProperty("length").GetSingle() * 22050), 1, 22050, false);
                // Names lose their extension, so "a.wav" and "a.ogg" would share one key, with the
                // later kept.
                sounds[zs.name] = zs;
            }
        }
        return sounds;
    }

    // A material shows its texture, or its colour (0-255 a channel) when it has none.
    public static ZMaterial[] MaterialsFromDotNet(List<Mech3DotNet.Types.Gamez.Materials.Material> materials, Dictionary<string, ZTexture> textures)
    {
        var zMaterials = new ZMaterial[materials.Count];
        for (int i = 0; i < materials.Count; i++)
        {
            var material = materials[i];
            var zm = new ZMaterial();
            // realIndex is the material's position in the list, which is what a polygon's
            // materialIndex refers to.
            zm.realIndex = i;
            if (material.texture != null)
            {
                ZTexture zt = null;
                // A texture name not in the archive leaves ztManifest null.
                textures.TryGetValue(material.texture.ToLowerInvariant(), out zt);
                zm.textured = new ZTextured() { ztManifest = zt };
            }
            else
            {
                // Each channel is held to 0-255 before the byte cast, so 300 becomes 255 and -4
                // becomes 0; alpha is always 255.
                zm.colored = new ZColored() { color = new Color32((byte)Mathf.Clamp(material.color.r, 0, 255), (byte)Mathf.Clamp(material.color.g, 0, 255), (byte)Mathf.Clamp(material.color.b, 0, 255), 255) };
            }
            zMaterials[i] = zm;
        }
        return zMaterials;
    }

    #endregion

    #region Mech models

    // mechlib.zbd: the models of the 'Mechs and their cockpits, with the materials and meshes they share. The stand-in's
    // archive is one JSON object: "materials" and "meshes" as in gamez.zbd, and each model's file name ("mech_<chassis>.flt")
    // to its nodes as in gamez.zbd (name, flags, parent: the index of the parent node, -1 for the model's root; translation,
    // rotation, mesh).
    List<Mech3DotNet.Types.Gamez.Materials.Material> _mechlibMaterials;
    static List<MeshMw> _mechlibMeshes;
    Dictionary<string, List<NodeMw>> _mechlibModels;

    public ZMaterial[] mechMaterials;

    void MechlibRead()
    {
        if (_mechlibModels == null)
        {
            // System.Text.Json skips public fields unless IncludeFields is set; this makes it read
            // them too.
            var options = new JsonSerializerOptions() { IncludeFields = true };
            _mechlibModels = new Dictionary<string, List<NodeMw>>();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(mech3ZbdLocation + "/mechlib.zbd")))
            {
                // "materials" and "meshes" are reserved keys; every other key is a model, stored
                // under its lower-cased name.
                foreach (JsonProperty entry in doc.RootElement.EnumerateObject())
                {
                    if (entry.Name == "materials")
                    {
                        _mechlibMaterials = entry.Value.Deserialize<List<Mech3DotNet.Types.Gamez.Materials.Material>>(options);
                    }
                    else if (entry.Name == "meshes")
                    {
                        _mechlibMeshes = entry.Value.Deserialize<List<MeshMw>>(options);
                    }
                    else
                    {
                        _mechlibModels[entry.Name.ToLowerInvariant()] = entry.Value.Deserialize<List<NodeMw>>(options);
                    }
                }
            }
        }
    }

    // The mechs' materials, over the textures of rmechtex.zbd.
    public void MechMaterialDataSetup()
    {
        if (mechMaterials == null)
        {
            MechlibRead();
            mechMaterials = MaterialsFromDotNet(_mechlibMaterials, LoadTextures(mech3ZbdLocation, null, "rmechtex.zbd"));
        }
    }

    // The nodes of a model of mechlib.zbd by its file name, as "mech_" + chassis + ".flt"; a missing model throws.
    public List<NodeMw> LoadData_MechnameAndPrefix(string file)
    {
        MechlibRead();
        // Looked up lower-cased, to match how MechlibRead stores the models.
        return _mechlibModels[file.ToLowerInvariant()];
    }

    // The model as objects under a holder: its root is the holder's first child, each node under its parent at its place,
    // with its ZNodeInstance (an Object3D, whose bounding boxes size the torso's collider); a node with a mesh of
    // mechlib.zbd has a MeshFilter and a MeshRenderer with the materials of its polygons.
    public static GameObject LoadIndObject3D(List<NodeMw> nodes, ZMaterial[] materials)
    {
        var holder = new GameObject("Object3D");
        var made = new Transform[nodes.Count];
        // Two passes: every object exists before any is parented, so a node may name a parent that
        // comes after it.
        for (int i = 0; i < nodes.Count; i++)
        {
            made[i] = new GameObject(nodes[i].name).transform;
            made[i].gameObject.AddComponent<ZNodeInstance>().zNode = new ZNode() { realIndex = i, object3D = Object3DFromDotNet(nodes[i]), abstractNodeType = ZNode.NodeType.Object3d };
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            NodeMw node = nodes[i];
            PlaceNode(made[i], node.parent >= 0 ? made[node.parent] : holder.transform, node, _mechlibMeshes, materials);
        }
        return holder;
    }

    // A node's object under its parent (none: the scene's root) at the node's place; a node with a mesh has a MeshFilter
    // and a MeshRenderer with the materials of its polygons, and gives back its mesh (null without one).
    static Mesh PlaceNode(Transform t, Transform parent, NodeMw node, List<MeshMw> meshes, ZMaterial[] materials)
    {
        // Parented first, so the node's values land as local ones under its parent.
        t.SetParent(parent, false);
        t.localPosition = ToUnityPosition(node.translation);
        t.localRotation = ToUnityRotation(node.rotation);
        if (node.mesh < 0)
        {
            return null;
        }
        Material[] used;
        // A mesh index past the end of the list throws.
        Mesh mesh = MeshFromDotNet(meshes[node.mesh], materials, out used);
        t.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        t.gameObject.AddComponent<MeshRenderer>().sharedMaterials = used;
        return mesh;
    }

    // A place of the data in Unity's space, mirrored on X where the data is (mirrorData).
    public static Vector3 ToUnityPosition(Mech3DotNet.Types.Vec3 v)
    {
        return new Vector3(mirrorData ? -v.x : v.x, v.y, v.z);
    }

    // A turn of the data (Euler angles in radians) in Unity's space; the mirror on X reverses the turns about Y and Z.
    public static Quaternion ToUnityRotation(Mech3DotNet.Types.Vec3 r)
    {
        float s = mirrorData ? -1f : 1f;
        // Unity applies these as Z, then X, then Y. With the mirror, a turn of 0.5 rad about Y
        // becomes about -28.6°.
        return Quaternion.Euler(r.x * Mathf.Rad2Deg, s * r.y * Mathf.Rad2Deg, s * r.z * Mathf.Rad2Deg);
    }

    // A mesh of the data: a submesh for each material its polygons use, each polygon a fan of triangles (wound the other way
    // where the mirror turns the faces inside out); used gives the materials of the submeshes in order.
    public static Mesh MeshFromDotNet(MeshMw source, ZMaterial[] materials, out Material[] used)
    {
        var mesh = new Mesh();
        var vertices = new Vector3[source.vertices.Count];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = ToUnityPosition(source.vertices[i]);
        }
        mesh.vertices = vertices;
        var byMaterial = new SortedDictionary<int, List<int>>();
        foreach (PolygonMw polygon in source.polygons)
        {
            List<int> tris;
            if (!byMaterial.TryGetValue(polygon.materialIndex, out tris))
            {
                byMaterial[polygon.materialIndex] = tris = new List<int>();
            }
            List<int> v = polygon.vertexIndices;
            // A fan from the first index: [a, b, c, d] gives (a, b, c) and (a, c, d), or (a, c, b)
            // and (a, d, c) when mirrored. Fewer than three indices add nothing.
            for (int i = 1; i + 1 < v.Count; i++)
            {
                tris.Add(v[0]);
                tris.Add(mirrorData ? v[i + 1] : v[i]);
                tris.Add(mirrorData ? v[i] : v[i + 1]);
            }
        }
        // The SortedDictionary yields submeshes in rising material index, and used follows the
        // same order.
        mesh.subMeshCount = byMaterial.Count;
        used = new Material[byMaterial.Count];
        int sub = 0;
        foreach (KeyValuePair<int, List<int>> kvp in byMaterial)
        {
            mesh.SetTriangles(kvp.Value.ToArray(), sub);
            // An index past the end of materials shows dummyMaterial.
            used[sub++] = kvp.Key < materials.Length ? materials[kvp.Key].finalMaterial : dummyMaterial;
        }
        // Normals come after the triangles, since they are computed from them.
        mesh.RecalculateNormals();
        return mesh;
    }

    // A legacy clip with one curve per animated property of each part found under root, the frames spread over the loop time.
    public static AnimationClip GenerateClip(Motion<Quaternion, Vector3> motion, Transform root)
    {
        var clip = new AnimationClip();
        // Legacy, as the Animation component requires; GenerateMechAnimation sets its wrap mode to
        // loop.
        clip.legacy = true;
        foreach (MotionPart<Quaternion, Vector3> part in motion.parts)
        {
            Transform t = FindByName(root, part.name);
            if (t == null)
            {
                continue;
            }
            string path = "";
            // The path runs from just below root down to the part, leaving out root's own name;
            // root itself gets "".
            for (Transform p = t; p != root; p = p.parent)
            {
                path = path == "" ? p.name : p.name + "/" + path;
            }
            int count = part.frames.Count;
            var keys = new Keyframe[7][];
            for (int k = 0; k < keys.Length; k++)
            {
                keys[k] = new Keyframe[count];
            }
            for (int f = 0; f < count; f++)
            {
                // Frames are spread evenly with the last at loopTime: 5 frames over 2 s fall at 0,
                // 0.5, 1, 1.5 and 2. A single frame sits at 0.
                float time = count > 1 ? motion.loopTime * f / (count - 1) : 0f;
                Vector3 pos = part.frames[f].translation;
                Quaternion rot = part.frames[f].rotation;
                keys[0][f] = new Keyframe(time, pos.x);
                keys[1][f] = new Keyframe(time, pos.y);
                keys[2][f] = new Keyframe(time, pos.z);
                keys[3][f] = new Keyframe(time, rot.x);
                keys[4][f] = new Keyframe(time, rot.y);
                keys[5][f] = new Keyframe(time, rot.z);
                keys[6][f] = new Keyframe(time, rot.w);
            }
            // Rotation is keyed as four separate quaternion components.
            clip.SetCurve(path, typeof(Transform), "localPosition.x", new AnimationCurve(keys[0]));
            clip.SetCurve(path, typeof(Transform), "localPosition.y", new AnimationCurve(keys[1]));
            clip.SetCurve(path, typeof(Transform), "localPosition.z", new AnimationCurve(keys[2]));
            clip.SetCurve(path, typeof(Transform), "localRotation.x", new AnimationCurve(keys[3]));
            clip.SetCurve(path, typeof(Transform), "localRotation.y", new AnimationCurve(keys[4]));
            clip.SetCurve(path, typeof(Transform), "localRotation.z", new AnimationCurve(keys[5]));
            clip.SetCurve(path, typeof(Transform), "localRotation.w", new AnimationCurve(keys[6]));
        }
        return clip;
    }

    #endregion

    #region World

    // Loads the world of cWorld with its textures and materials (as the console's "cgamez"), builds its nodes, then the
    // mission of cMap: the world's animations, the AI nets and regions, the valves, the player's 'Mech and the mission's
    // AI mechs (which also puts the player at the mission's start); then hands over to WorldReady.
    public IEnumerator LoadWorld()
    {
        loadingWorld = true;
        ui.ProgressLoadingBar(0f);
        // Each yield gives the loading bar a frame to draw.
        yield return null;
        world = ZRoot.GetCachedOrNew(cWorld);
        world.missionName = cMap;
        // The mission's name with "reader" plus the world's name removed: world "w1" and mission
        // "readerw1_b" give "_b".
        world.abbreviatedMissionName = cMap != null ? cMap.Replace("reader" + cWorld, "") : null;
        // Textures are kept on the cached world and loaded only once; materials are remade on
        // every load.
        if (world.manifestTextures == null)
        {
            world.manifestTextures = LoadTextures(mech3ZbdLocation, cWorld, "rtexture.zbd");
        }
        // Materials have to come before BuildNodes, whose meshes take them.
        world.materials = MaterialsFromDotNet(world.materialsDotNet, world.manifestTextures);
        BuildNodes(world);
        ui.ProgressLoadingBar(0.5f);
        yield return null;
        AnimDef.SetupWorldAnimMachine();
        world.LoadAINets();
        world.LoadAINets(AStar.Net.NetType.Region);
        world.LoadValves();
        MechMaterialDataSetup();
        SpawnPlayer();
        world.LoadAIVehiclesAndMechs();
        ui.ProgressLoadingBar(1f);
        yield return null;
        ui.stage = MainUI.Stage.WorldReady;
        loadingWorld = false;
    }

    // Every gamez node as a ZNode by its index, and a GameObject of its name under its parent's, at its place, with its
    // ZNodeInstance: the node named "World" is the world, a node with a parent or a mesh an Object3D, another an Empty.
    // A mesh shows with its materials and is hit through a MeshCollider on the Default layer, which the walking and the
    // weapons' raycasts see.
    static void BuildNodes(ZRoot root)
    {
        List<NodeMw> source = root.nodesDotNet_mw;
        for (int i = 0; i < source.Count; i++)
        {
            NodeMw node = source[i];
            var zn = new ZNode() { realIndex = i };
            if (node.name == "World")
            {
                zn.zWorld = new ZWorld() { name = node.name };
                zn.abstractNodeType = ZNode.NodeType.World;
            }
            else if (node.parent >= 0 || node.mesh >= 0)
            {
                zn.object3D = Object3DFromDotNet(node);
                zn.abstractNodeType = ZNode.NodeType.Object3d;
            }
            else
            {
                zn.empty = new ZEmpty() { name = node.name, parent = -1, flags = ZNodeBitFlags.FromDotNet(node.flags) };
            }
            zn.unityOb = new GameObject(node.name);
            zn.unityOb.AddComponent<ZNodeInstance>().zNode = zn;
            root.nodes[i] = zn;
        }
        // A second pass, so every parent's object already exists; a node without a parent goes to
        // the scene root.
        for (int i = 0; i < source.Count; i++)
        {
            NodeMw node = source[i];
            Transform t = root.nodes[i].unityOb.transform;
            Mesh mesh = PlaceNode(t, node.parent >= 0 ? root.nodes[node.parent].unityOb.transform : null, node, root.meshesDotNet_mw, root.materials);
            if (mesh != null)
            {
                // The collider shares the rendered mesh.
                t.gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
        }
    }

    // An Object3D node of the data: its name, parent, mesh, flags, place and bounding boxes in Unity's space.
    static ZObject3D Object3DFromDotNet(NodeMw node)
    {
        var o = new ZObject3D() { name = node.name, parent = node.parent, mesh_index = node.mesh, flags = ZNodeBitFlags.FromDotNet(node.flags) };
        // The rotation is kept as Unity's Euler angles in degrees, 0-360, so -28.6° is stored as
        // 331.4°.
        o.transformation = new ZTransformation() { translation = ToUnityPosition(node.translation), rotation = ToUnityRotation(node.rotation).eulerAngles };
        o.bboxes.unk116.asBlock = node.unk116;
        o.bboxes.unk140.asBlock = node.unk140;
        o.bboxes.unk164.asBlock = node.unk164;
        return o;
    }

    // The player's 'Mech, as a respawn makes it: a repaired copy of the variant taken out of the mechlab, on the team of
    // the settings, under the player's control.
    void SpawnPlayer()
    {
        GameObject go = new GameObject("Mech");
        Mech m = go.AddComponent<Mech>();
        VariantMini v = (VariantMini)nextVariant;
        v.FullRepair();
        m.variant = v;
        m.chassis = m.variant.chassis;
        m.iff = IFF.teams[quickSettings.team];
        m.controlMode = Mech.ControlMode.Player;
        m.SetUp();
        playerMech = m;
    }

    public void DeleteWorld()
    {
        // A copy is walked, so the loop holds even if Del removes the mech from mechs.
        foreach (Mech m in new List<Mech>(mechs))
        {
            m.Del();
        }
        if (world != null)
        {
            world.ClearNodeData();
            world = null;
        }
        fineTuneCallAnimEvents.Clear();
        // Pooled transforms are released only after the mechs and the world are gone.
        TransformOperator.ReleaseAll();
    }

    // Moves a respawning 'Mech to one of its team's op points, picked at random; it stays where it is when the team has none.
    public void MoveToRandomNode(GameObject go, IFF iff)
    {
        var teamNodes = new List<OpPointNode>();
        foreach (OpPointNode n in opPointNodes)
        {
            // Op points without a localOpPoint are skipped. Only the position changes, never the
            // rotation.
            if (n.localOpPoint != null && n.localOpPoint.iff == iff.id)
            {
                teamNodes.Add(n);
            }
        }
        if (teamNodes.Count > 0)
        {
            // Unity's integer Random.Range excludes its maximum, so every op point is equally
            // likely.
            go.transform.position = (Vector3)teamNodes[Random.Range(0, teamNodes.Count)].localOpPoint.spawnLocation;
        }
    }

    // Runs a sequence's current event, a frame at a time, until it ends; the flow to the next event starts that one's own run.
    public IEnumerator EventExecution(AnimDef.SeqDef seq)
    {
        // Checked once before the first yield, so an event that ends at once finishes this frame.
        while (!seq.Execute())
        {
            yield return null;
        }
    }

    #endregion

    #region Helpers

    // Depth-first search of the hierarchy under root (root included) for an object of that name.
    public static Transform FindByName(Transform root, string name)
    {
        if (root.name == name)
        {
            return root;
        }
        // Children are searched in order, so of two objects with the same name, the first found
        // wins.
        foreach (Transform child in root)
        {
            Transform found = FindByName(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // A straight-line map that does not clamp: Remap(3, 2, 4, 0, 1) = 0.5 and Remap(5, 2, 4,
        // 0, 1) = 1.5. A from1 equal to to1 divides by zero.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    // The angle from referenceVector to otherVector around normal: negative to the right (as the AI steers and twists its
    // torso towards a point: right when negative), positive to the left.
    public static float SignedVectorAngle(Vector3 referenceVector, Vector3 otherVector, Vector3 normal)
    {
        Vector3 perpVector = Vector3.Cross(referenceVector, normal);
        float angle = Vector3.Angle(referenceVector, otherVector);
        // The size is 0-180°. Mathf.Sign gives 1 for 0, so a vector on the dividing plane counts
        // as positive.
        angle *= Mathf.Sign(Vector3.Dot(perpVector, otherVector));
        return angle;
    }

    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        // Enumerating a Transform includes inactive children.
        foreach (Transform child in go.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    // Straight lines between the keys: each key's tangents are the slopes to its neighbours.
    public static void SetCurveLinear(AnimationCurve curve)
    {
        Keyframe[] keys = curve.keys;
        for (int i = 0; i < keys.Length; i++)
        {
            if (i > 0)
            {
                // Keys (0, 0) and (2, 4) both get a slope of 2. The first key's in-tangent and the
                // last key's out-tangent stay as they were, and two keys at the same time divide
                // by zero.
                keys[i].inTangent = (keys[i].value - keys[i - 1].value) / (keys[i].time - keys[i - 1].time);
            }
            if (i < keys.Length - 1)
            {
                keys[i].outTangent = (keys[i + 1].value - keys[i].value) / (keys[i + 1].time - keys[i].time);
            }
        }
        // curve.keys hands out a copy, so the edited keys take effect only when assigned back.
        curve.keys = keys;
    }

    // The rotation about the axis reflected in the plane with that normal, by the same angle (a torso modelled facing
    // -z, as the camera's turn facing +z through its inverse).
    public static Quaternion MirrorQuaternion(Quaternion q, Vector3 axis)
    {
        Vector3 n = axis.normalized;
        Vector3 v = new Vector3(q.x, q.y, q.z);
        // The vector part is reflected and w kept: a turn about Y, mirrored in the plane with
        // normal Y, becomes the same angle about -Y, which is its inverse.
        Vector3 m = v - 2f * Vector3.Dot(v, n) * n;
        return new Quaternion(m.x, m.y, m.z, q.w);
    }

    public static void DisableAllMeshColliders(Transform root)
    {
        // true includes colliders on inactive objects.
        foreach (MeshCollider mc in root.GetComponentsInChildren<MeshCollider>(true))
        {
            mc.enabled = false;
        }
    }

    #endregion
}
