/*
 * Holds serializable records for mech, weapon, texture, material, sound and node-flag data, plus
 * the helpers that fill them from parsed SimpleJSON trees. ZMechDFN.ZRDnode and GIndex walk trees
 * stored as flat name/value sequences, and both ZMechDFN.Process and ZBallistic.ReadFromZRD read
 * their fields through them. Sounds, flyout models and materials are resolved lazily against
 * shared state in Main and Main.reader, so that state must be loaded before these records are
 * built or first used. Two MonoBehaviours tie scene objects back to this data: one detaches a node
 * from its animation definition on destroy, the other keeps a static registry of road-segment
 * nets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// for parsing ZRD data only
/// </summary>
[Serializable]
public class ZNodeBitFlags {
    public bool active;
    public bool altitude_surface;
    public bool intersect_surface;
    public bool intersect_bbox;
    public bool landmark;
    public bool unk08;
    public bool has_mesh;
    public bool unk10;
    public bool unk15;
    public bool can_modify;
    public bool clip_to;
    public bool tree_valid;
    public bool oVerride;
    public bool id_zone_check;
    public bool unk25;
    public bool unk28;

    /// <summary>
    /// Builds a flag set from a JSON object keyed by flag name; a null node gives null rather than
    /// an empty flag set.
    /// </summary>
    public static ZNodeBitFlags FromJSONNode (SimpleJSON.JSONNode node) {
        ZNodeBitFlags f = null;
        if (node != null) {
            f = new ZNodeBitFlags ();
            foreach (KeyValuePair <string, SimpleJSON.JSONNode> entry in node) { //funny as this is, it seems to be a proper way of doing it.
                var temp = (SimpleJSON.JSONNode) entry;

                // Every field is read by key from node itself, not from the loop entry, so each
                // pass writes the same values and the number of passes does not change the result;
                // a node with no entries never enters the loop and yields an object with every
                // flag false.
                f.active = node ["active"];
                f.altitude_surface = node ["altitude_surface"];
                f.intersect_surface = node ["intersect_surface"];
                f.intersect_bbox = node ["intersect_bbox"];
                f.landmark = node ["landmark"];
                f.unk08 = node ["unk08"];
                f.has_mesh = node ["has_mesh"];
                f.unk10 = node ["unk10"];
                f.unk15 = node ["unk15"];
                f.can_modify = node ["can_modify"];
                f.clip_to = node ["clip_to"];
                // The JSON key is "override", which is a reserved word in C# and so cannot be used
                // as a plain field name.
                f.oVerride = node ["override"];
                f.tree_valid = node ["tree_valid"];
                f.id_zone_check = node ["id_zone_check"];
                f.unk25 = node ["unk25"];
                f.unk28 = node ["unk28"];
            }

        }
        return f;
    }

    /// <summary>
    /// map3D.NET API
    /// </summary>
    /// <param name="nf"></param>
    /// <returns></returns>
    public static ZNodeBitFlags FromDotNet (Mech3DotNet.Types.Nodes.NodeFlags nf) {
        if (nf == null) { return null;}
        return new ZNodeBitFlags() {
                altitude_surface= nf.altitudeSurface,
                intersect_surface= nf.intersectSurface,
                intersect_bbox= nf.intersectBbox,
                landmark= nf.landmark,
                unk08= nf.unk08,
                has_mesh= nf.hasMesh,
                unk10= nf.unk10,
                unk15= nf.terrain,
                can_modify= nf.canModify,
                clip_to= nf.clipTo,
                unk25= nf.unk25,
                unk28= nf.unk28
        };
    }

}

/// <summary>
/// holds lighting console data
/// </summary>
[Serializable]
public class ZLight {
    public Vector3 direction;
    public float diffuse;
    public float ambient;
    public Vector3 color;
    public Vector2 range;
}

/// <summary>
/// holds world camera console data
/// </summary>
[Serializable]
public class ZCamera {
    public Vector2 clip;
    public Vector2 fov;
    public int data_ptr;
}

/// <summary>
/// holds display console data
/// </summary>
[Serializable]
public class ZDisplay {
    public Vector2 resolution;
    public Vector3 clear_color;
}



/// <summary>
/// holds ZRD texture data
/// </summary>
[Serializable]
public class ZTexture {
    public enum AlphaMode {
        None,
        Full
    }

    public string name;
    public AlphaMode alpha;
    public Texture2D texture;

    /// <summary>
    /// Assumes "textures" was never null when called, if that happens a bandaid is not the right
    /// approach, considering the mechs will quite possibly be ethereal with respect to textures.
    /// </summary>
    /// <param name="textures"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static Texture2D GetTexture (Dictionary <string, ZTexture> textures, string name) {
        // A null table is logged as an error; a missing name is only logged as a normal message
        // below.
        if (textures == null) {
            Debug.LogError ("textures is null");
            return MainUI.bogus;
        }

        ZTexture zt = null;
        // Keys are matched after lowercasing, so the table must be keyed by lowercase names:
        // asking for "Foo" finds the entry stored as "foo". A null name throws here.
        if (textures.TryGetValue (name.ToLowerInvariant (), out zt))
            return zt.texture;
        Debug.LogFormat ("Texture '{0}' not found", name);
        return MainUI.bogus;
    }
}


/// <summary>
/// a material wrapper
/// </summary>
[Serializable]
public class ZMaterial {
    public ZTextured textured;
    public ZColored colored;
    Material _finalMaterial;

    /// <summary>
    /// only used when loading from AKTERRAIN.ZRD, to find mismatched material lookup references for "matsa/b" access
    /// </summary>
    public int realIndex { get; set; } // as seen from AKTERRAIN.ZRD

    /// <summary>
    /// Builds the Unity material on first access and caches it, so every later access returns the
    /// same instance. Each instance is a fresh copy of a shared default material, so changes to it
    /// do not reach the defaults.
    /// </summary>
    public Material finalMaterial {
        get {
            if (_finalMaterial == null) {
                Material mm = null;
                // The textured variant takes precedence; colored is only looked at when textured
                // is null.
                if (textured != null) {
                    if (textured.ztManifest != null) {
                        // A texture marked AlphaMode.Full gets a copy of the alpha-capable
                        // default; every other mode gets the plain default.
                        if (textured.ztManifest.alpha == ZTexture.AlphaMode.Full)
                            mm = UnityEngine.Object.Instantiate (Main.defaultMaterialAlpha) as Material;
                        else
                            mm = UnityEngine.Object.Instantiate (Main.defaultMaterial) as Material;
                        // The same texture feeds both the main and the occlusion slot.
                        mm.SetTexture ("_MainTex", textured.ztManifest.texture);
                        mm.SetTexture ("_OcclusionMap", textured.ztManifest.texture);
                        mm.name = textured.ztManifest.name;
                    }
                } else {
                    // The colored branch starts from Main.defaultColored; the color field is not
                    // applied here.
                    if (colored != null) {
                        mm = UnityEngine.Object.Instantiate (Main.defaultColored) as Material;
                        mm.name = "Colored";
                    }
                }

                // When textured exists without a manifest, or neither variant is set, mm is null,
                // so the cache stays empty and the lookup is repeated on every access.
                _finalMaterial = mm;
            }
            return _finalMaterial;
        }
    }
}

[Serializable]
public class ZTextured {
    public ZTexture ztManifest { get; set; }
}

[Serializable]
public class ZColored {
    public Color32 color;
}


[Serializable]
public class ZMechDFN {
    public string anim_stand;
    public string anim_step;
    public string anim_walk;
    public string anim_trot;
    public string anim_run;

    public string anim_fallf;
    public string anim_fallb;

    public string anim_getupf;
    public string anim_getupb;

    public string anim_collapser;

    public bool chicken;
    public float max_turn_rate;
    public float accel_rate;
    public float decel_rate;
    public Vector3 torso_limits;
    public float max_mass;
    public ZMechDFNCamera attachCamera;

    public Mech.Chassis chassis;

    SimpleJSON.JSONNode _data;
    /// <summary>
    /// Assigning a new non-null node stores it and immediately rebuilds every derived field through
    /// Process. Assigning null or the node already held does nothing.
    /// </summary>
    public SimpleJSON.JSONNode data {
        set {
            if (value == _data)
                return;
            if (value == null)
                return;
            _data = value;
            Process ();
        }

        get {
            return _data; // read-only
        }
    }

    public Dictionary <Critical.MechPart, List <ZMechDFNFirepoint>> firePoints;

    /// <summary>
    /// Fills the camera, movement, animation and fire-point fields from the first child of data.
    /// chassis must be set before data is assigned, because the fall, get-up and collapse animation
    /// names are built from it at the end.
    /// </summary>
    void Process () {
        attachCamera = new ZMechDFNCamera ();
        SimpleJSON.JSONNode tNode = data [0];

        // Each value sits inside a one-element list, hence the trailing [0]; a missing path gives
        // null and indexing it throws, which here escapes through the data setter.
        attachCamera.dist = ZRDnode (tNode, "camera/attach/dist") [0];
        SimpleJSON.JSONNode posData = ZRDnode (tNode, "camera/attach/desired_pos");
        attachCamera.desired_pos.x = posData [0];
        attachCamera.desired_pos.y = posData [1];
        attachCamera.desired_pos.z = posData [2];

        // Reflecting across the x-axis normal negates only x: a desired_pos of (1, 2, 3) becomes
        // (-1, 2, 3).
        if (Main.mirrorData)
            attachCamera.desired_pos = Vector3.Reflect (attachCamera.desired_pos, Vector3.right);

        attachCamera.look_limits = new ZMechDFNCamLookLimits();
        posData = ZRDnode(tNode, "camera/attach/look_limits");
        attachCamera.look_limits.up = GIndex(posData, "up")[0];
        attachCamera.look_limits.down = GIndex(posData, "down")[0];
        attachCamera.look_limits.left = GIndex(posData, "left")[0];
        attachCamera.look_limits.right = GIndex(posData, "right")[0];
        max_turn_rate = GIndex(data[0], "max_turn_rate")[0];
        accel_rate = GIndex(data[0], "accel_rate")[0];
        decel_rate = GIndex(data[0], "decel_rate")[0];
        max_turn_rate = GIndex(data[0], "max_turn_rate")[0];
        // max_mass is the one lookup guarded here; when the key is absent the null lookup throws,
        // the error is logged and max_mass keeps its previous value.
        try
        {
            max_mass = GIndex(data[0], "max_mass")[0];
        } catch
        {
            Debug.LogError("Given mech chassis does not contain a weight entry in the original dfn file!");
        }
        anim_stand = ZRDnode (tNode, "animations/motion/stand/anim") [0];
        anim_step = ZRDnode (tNode, "animations/motion/step/anim") [0];
        anim_walk = ZRDnode (tNode, "animations/motion/walk/anim") [0];
        anim_trot = ZRDnode(tNode, "animations/motion/trot/anim")[0];
        anim_run = ZRDnode (tNode, "animations/motion/run/anim") [0];
        chicken = ZRDnode (tNode, "chicken") [0];
        torso_limits = ZRDnode (tNode, "torso_limits");

        // gets fire points. In order to maintain support for common weapon 
        // systems, the firepoints must be searched for at runtime. 
        posData = ZRDnode (tNode, "firepoints");
        firePoints = new Dictionary <Critical.MechPart, List <ZMechDFNFirepoint>> ();
        // Fire points are a flat list of name, body pairs, so names sit at even indices; each
        // body's part, share and radius are then read back through the full
        // "firepoints/<name>/..." path.
        for (int i = 0; i < posData.Count; i += 2) {
            string j = posData [i];
            ZMechDFNFirepoint copy = new ZMechDFNFirepoint ();
            copy.actualName = j;
            // Any part string outside these six leaves copy.part at the enum's default value.
            switch ((string) ZRDnode (tNode, "firepoints/" + j + "/part") [0]) {
                case "larm":
                    copy.part = Critical.MechPart.ArmL;
                    break;
                case "rarm":
                    copy.part = Critical.MechPart.ArmR;
                    break;
                case "rtorso":
                    copy.part = Critical.MechPart.TorsoR;
                    break;
                case "ltorso":
                    copy.part = Critical.MechPart.TorsoL;
                    break;
                case "torso":
                    copy.part = Critical.MechPart.TorsoC;
                    break;
                case "head":
                    copy.part = Critical.MechPart.Head;
                    break;
            }
            copy.share = ZRDnode (tNode, "firepoints/" + j + "/share") [0];
            copy.radius = ZRDnode (tNode, "firepoints/" + j + "/radius") [0];
            // Fire points are grouped per mech part; a part with several points keeps them in file
            // order in one list.
            if (!firePoints.ContainsKey (copy.part))
                firePoints.Add (copy.part, new List <ZMechDFNFirepoint> ());

            firePoints [copy.part].Add (copy);
        }
        // These names come from the chassis value rather than the data: a chassis whose name is
        // "Foo" yields "foo_fallb", "foo_fallf", "foo_getupb", "foo_getupf" and "foo_collapser".
        string chassisPrefix = chassis.ToString ().ToLowerInvariant ();
        anim_fallb = chassisPrefix + "_fallb";
        anim_fallf = chassisPrefix + "_fallf";

        anim_getupb = chassisPrefix + "_getupb";
        anim_getupf = chassisPrefix + "_getupf";

        anim_collapser = chassisPrefix + "_collapser";
    }

    /// <summary>
    /// recursively finds node. discontinues when endmost node is located
    /// </summary>
    /// <returns>The reader d node.</returns>
    /// <param name="node">Node.</param>
    /// <param name="path">Path.</param>
    public static SimpleJSON.JSONNode ZRDnode (SimpleJSON.JSONNode node, string path) {
        SimpleJSON.JSONNode f = null;
        var snames = path.Split (new char [] { '/' });
        // Split always returns at least one element, so this holds for any path, including an
        // empty one.
        if (snames.Length > 0) {
            var data = GIndex (node, snames [0]);
            if (data != null) {
                if (snames.Length == 1)
                    f = data;
                else
                    f = ZRDnode (data, path.Substring (snames [0].Length + 1));
            }
        }
        return f;

    }

    /// <summary>
    /// returns name->next_sibling
    /// requires args_2, ect to access anything.
    /// ex: ZRDnode( ZRDanim, "torso_limits/twist")
    /// </summary>
    /// <returns>The index.</returns>
    /// <param name="node">Node.</param>
    /// <param name="name">Name.</param>
    public static SimpleJSON.JSONNode GIndex (SimpleJSON.JSONNode node, string name) {
        SimpleJSON.JSONNode output = null;
        int index = -1;
        if (node != null) {
            var j = 0;
            foreach (KeyValuePair <string, SimpleJSON.JSONNode> entry in node) {
                // Only the first match counts; later duplicates of the same name are ignored.
                if ((SimpleJSON.JSONNode) entry == name) {
                    index = j + 1;
                    break;
                }
                j++;
            }
            if (index != -1)
                output = node [index];
        }
        return output;
    }

}

[Serializable]
public class ZMechDFNCamera {
    public float dist;
    public Vector3 desired_pos;
    public ZMechDFNCamLookLimits look_limits;
}

[Serializable]
public class ZMechDFNFirepoint {
    public string actualName;
    public Critical.MechPart part;
    public float radius;
    public float share;
}

[Serializable]
public class ZMechDFNCamLookLimits {
    public float up;
    public float down;
    public float left;
    public float right;
}


[Serializable]
public class ZBallistic {
    [Serializable]
    public class Salvo {
        public int count;
        public int truecount;
        public int radius;
        public float delta;
        public float delay;
    }

    [Serializable]
    public class Flyout {
        public string model;
        public string model_animation;
        public string sound;
        public string animation;
        public ZSound soundCached;

        ZNode mainModelNode;
        ZNode trailNode;
        public GameObject mainModel;
        public GameObject trail;

        /// <summary>
        /// Clears both cached node references and cloned objects, then rebuilds; this is needed
        /// because CacheModels does nothing while mainModelNode is already set.
        /// </summary>
        public void ResetCachedFX () {
            mainModelNode = null;
            trailNode = null;
            mainModel = null;
            trail = null;
            CacheModels ();
        }

        /// <summary>
        /// Finds the world nodes for the projectile model and its trail and keeps hidden clones of
        /// them in mainModel and trail. All work is skipped once mainModelNode is set, so repeat
        /// calls are cheap.
        /// </summary>
        public void CacheModels () {
            if (mainModelNode == null) {
                if (Main.reader != null) {
                    // The first match by exact node name wins.
                    foreach (var j in Main.reader.world.nodes.Values) {
                        if (j.name == model) {
                            mainModelNode = j;
                            break;
                        }
                    }

                    // Cloning only happens when the world has an animation table; without one, a
                    // node found above is kept but no clone is made.
                    if (Main.reader.world.worldAnimation != null) {
                        // When no node is named after the model, the top node of the
                        // model_animation definition is used instead.
                        if (mainModelNode == null) {                     
                            AnimDef ad = null;
                            if (model_animation != null)
                                Main.reader.world.worldAnimation.TryGetValue (model_animation, out ad);
                            if (ad != null) {
                                foreach (var j in Main.reader.world.nodes.Values) {
                                    if (j.name == ad.topNodeName) {
                                        mainModelNode = j;
                                        break;
                                    }
                                }
                            }
                        }

                        if (mainModelNode != null) {
                            // The source is activated and its animation instances reinitialized
                            // and started at the initial sequence before cloning, so the clone
                            // copies that started state.
                            mainModelNode.unityOb.SetActive (true);
                            foreach (ZAnimDefInstance i in mainModelNode.unityOb.GetComponents (typeof(ZAnimDefInstance))) {
                                i.ReInitialize ();
                                i.def.Start (AnimDef.SeqActivation.Initial);
                            }
                            mainModel = GameObject.Instantiate (mainModelNode.unityOb);
                            // The clone loses its animation-instance components, leaving a static
                            // copy, and is hidden from the hierarchy; the source node is
                            // deactivated again afterwards.
                            foreach (ZAnimDefInstance i in mainModel.GetComponents (typeof(ZAnimDefInstance))) {
                                GameObject.Destroy (i);
                            }
                            mainModel.hideFlags = HideFlags.HideInHierarchy;
                            mainModelNode.unityOb.SetActive (false);
                        }
                        // The trail is looked up only through the animation definition named by
                        // animation, never by node name.
                        if (animation != null) {
                            AnimDef ad = null;
                            Main.reader.world.worldAnimation.TryGetValue (animation, out ad);
                            if (ad != null) {
                                foreach (var j in Main.reader.world.nodes.Values) {
                                    if (j.name == ad.topNodeName) {
                                        trailNode = j;
                                        break;
                                    }
                                }
                            }
                        }
                        // Unlike the main model, the trail's source node is not activated or
                        // deactivated here.
                        if (trailNode != null) {
                            foreach (ZAnimDefInstance i in trailNode.unityOb.GetComponents (typeof(ZAnimDefInstance))) {
                                i.ReInitialize ();
                                i.def.Start (AnimDef.SeqActivation.Initial);
                            }
                            trail = GameObject.Instantiate (trailNode.unityOb);
                            foreach (ZAnimDefInstance i in trail.GetComponents (typeof(ZAnimDefInstance))) {
                                GameObject.Destroy (i);
                            }
                            trail.hideFlags = HideFlags.HideInHierarchy;

                        }
                    }
                }

                // Mesh colliders on the cloned model are disabled so the clone does not take part
                // in mesh collisions.
                if (mainModel != null)
                    Main.DisableAllMeshColliders (mainModel.transform);     
            }
        }

    }

    [Serializable]
    public class Fire {
        public AnimDef.NamePtr animation;
        public string sound;
        public ZSound soundCached;

        /// <summary>
        /// Builds fire data only when the node has an ANIMATION entry; otherwise, or for null data,
        /// it returns null. Its two elements become the name and pointer of the animation
        /// reference.
        /// </summary>
        public static ZBallistic.Fire FromZRD (SimpleJSON.JSONNode data) {
            ZBallistic.Fire o = null;
            if (data != null) {
                if (ZMechDFN.ZRDnode (data, "ANIMATION") != null) {
                    o = new Fire();
                    o.animation = new AnimDef.NamePtr () {
                        name = ZMechDFN.ZRDnode (data, "ANIMATION") [0],
                        pointer = ZMechDFN.ZRDnode (data, "ANIMATION") [1]
                    };
                    o.sound = ZMechDFN.ZRDnode (data, "SOUND") [0];
                    // The common sound set is a list of pairs; the first pair whose first element
                    // equals the sound name replaces that name with the file name of the second
                    // element, with folder and extension stripped, e.g. "sfx/shot.wav" becomes
                    // "shot".
                    foreach (KeyValuePair <string, SimpleJSON.JSONNode> entry in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0],"SETS/common")) { //funny as this is, it seems to be a proper way of doing it.
                        var temp = (SimpleJSON.JSONNode) entry;
                        if (temp [0] == o.sound) {
                            o.sound = System.IO.Path.GetFileNameWithoutExtension (temp [1]);
                            break;
                        }
                    }
                    // If no pair matched, the name from the FIRE node is looked up unchanged.
                    o.soundCached = ZSound.FromFile (o.sound);
                }
            }
            return o;
        }
    }

    [Serializable]
    public class Mass {
        public class TonCrit {
            public float ton;
            public int crits;

            public TonCrit (float t, int c) {
                ton = t;
                crits = c;
            }
        }

        public TonCrit sphere;
        public TonCrit clan;
        public float ammo;
    }

    [Serializable]
    public class Beam {
        public float time_to_max_range;
        public float bounce;
        public float timed_damage;
        public float damage_at_max_range;
        public Vector3 pulse;
    }

    /// <summary>
    /// These two constants define the scale between the heat figure read from the data and the heat
    /// this code reports: a data value of erPPC_asFoundOnReader corresponds to
    /// semiCBT_erPPCExpectedTotalHeat.
    /// </summary>
    public static double semiCBT_erPPCExpectedTotalHeat = 15d;
    /// <summary>
    /// The float literal is widened to double, so the stored value is the nearest float to 0.408
    /// rather than exactly 0.408; vHeat and heat_cbtToReader both use this field, so they stay
    /// exact inverses of each other.
    /// </summary>
    public static double erPPC_asFoundOnReader = 0.408f;

    /// <summary>
    /// Scales heat.x to the reported heat and divides it across shells, then applies
    /// Main.heatMultiplier. With heat.x equal to erPPC_asFoundOnReader and a multiplier of 1, one
    /// shell gives 15 and three shells give 5 each. shells is clamped to at least 1, so zero or
    /// negative counts do not divide by zero.
    /// </summary>
    public float vHeat (int shells = 1) {
        shells = Mathf.Max (shells, 1);
        return (float) ((((heat.x * semiCBT_erPPCExpectedTotalHeat) / erPPC_asFoundOnReader)) / shells) * Main.heatMultiplier;
    }

    /// <summary>
    /// Write-only inverse of vHeat for one shell and a multiplier of 1: setting 15 stores
    /// erPPC_asFoundOnReader in heat.x. Only heat.x changes; heat.y is left alone.
    /// </summary>
    public float heat_cbtToReader {
        set {
            heat.x = (float) ((value * erPPC_asFoundOnReader) / semiCBT_erPPCExpectedTotalHeat);
        }
    }




    public string codename;
    public string desc;
    public string u_recharge_snd;
    public string namesound;
    public int ammo_limit;
    public int catches_fire;
    public int detonate_on_water;
    public int show_on_radar;
    public float damage;
    public float gravity;
    public float impact_proximity;
    public float range;
    public float velocity;
    public float recoil;
    public float impact_force;
    public float recycleTime;
    public float u_recharge_time;
    public float u_fire_time;
    public float lock_on;
    public float acceleration;
    public float turn_rate;
    public float pitch_rate;
    public float turn_suspend_time;
    public Salvo salvo;
    public Fire fire;
    public Mass mass;
    public Beam beam;
    public Flyout flyout;
    public ZSound namesoundCached;
    public ZSound u_recharge_sndCached;
    public Vector2 heat;

    public Vector2 zaps_hud; // hud readout values (which differ from heat values)

    public Vector2 range_minimum;

    public bool fromCustomSheet; // optional field set at runtime during weapon processing


    /// <summary>
    /// Loads ballistics type data from given zrd dfn in text.
    /// </summary>
    /// <param name="data"> as a string from dfn </param>
    /// <returns></returns>
    public static ZBallistic[] ReadFromZRD (string data) {
        ZBallistic [] array = null;
        if (data != null) {
            var cNode = SimpleJSON.JSONNode.Parse (data);
            if (cNode != null) {
                var bNode = ZMechDFN.ZRDnode(cNode [0],"BALLISTICS");
                LinkedList <ZBallistic> list = new LinkedList <ZBallistic> ();
                // BALLISTICS is a flat list of codename, body pairs, so the loop steps by two and
                // reads each body at i + 1.
                for (int i = 0; i < bNode.Count; i += 2) { // Each element is a separate ballistic.
                    ZBallistic copy = new ZBallistic ();
                    copy.codename = bNode [i];
                    // Each scalar is read in its own try block: a missing key gives a null node,
                    // indexing it throws, and the catch leaves that field at its default while the
                    // remaining fields are still read.
                    try {
                        copy.desc = ZMechDFN.ZRDnode (bNode[i + 1], "DESC") [0];
                    } catch {

                    }
                    try {
                        copy.u_recharge_snd = ZMechDFN.ZRDnode (bNode[i + 1], "U_RECHARGE_SND") [0];
                    } catch { }
                    try {
                        copy.namesound = ZMechDFN.ZRDnode (bNode[i + 1], "NAMESOUND") [0];
                    } catch { }
                    try {
                        copy.ammo_limit = ZMechDFN.ZRDnode (bNode[i + 1], "AMMO_LIMIT") [0];
                    } catch { }
                    try {
                        copy.catches_fire = ZMechDFN.ZRDnode (bNode[i + 1], "CATCHES_FIRE") [0];
                    } catch { }
                    try {
                        copy.detonate_on_water = ZMechDFN.ZRDnode (bNode[i + 1], "DETONATE_ON_WATER") [0];
                    } catch { }
                    try {
                        copy.show_on_radar = ZMechDFN.ZRDnode (bNode[i + 1], "SHOW_ON_RADAR") [0];
                    } catch { }
                    try {
                        copy.damage = ZMechDFN.ZRDnode (bNode[i + 1], "DAMAGE") [0];
                    } catch { }
                    try {
                        copy.gravity = ZMechDFN.ZRDnode (bNode[i + 1], "GRAVITY") [0];
                    } catch { }
                    try {
                        copy.impact_force = ZMechDFN.ZRDnode (bNode[i + 1], "IMPACT_FORCE") [0];
                    } catch { }
                    try {
                        copy.impact_proximity = ZMechDFN.ZRDnode (bNode[i + 1], "IMPACT_PROXIMITY") [0];
                    } catch { }
                    try {
                        copy.range = ZMechDFN.ZRDnode (bNode[i + 1], "RANGE") [0];
                    } catch { }
                    try {
                        copy.velocity = ZMechDFN.ZRDnode (bNode[i + 1], "VELOCITY") [0];
                    } catch { }
                    try {
                        copy.recoil = ZMechDFN.ZRDnode (bNode[i + 1], "RECOIL") [0];
                    } catch { }
                    try {
                        // The FIRE_RATE key is stored as recycleTime.
                        copy.recycleTime = ZMechDFN.ZRDnode (bNode[i + 1], "FIRE_RATE") [0];
                    } catch { }
                    try {
                        copy.u_recharge_time = ZMechDFN.ZRDnode (bNode[i + 1], "U_RECHARGE_TIME") [0];
                    } catch { }
                    try {
                        copy.u_fire_time = ZMechDFN.ZRDnode (bNode[i + 1], "U_FIRE_TIME") [0];
                    } catch { }
                    try {
                        copy.lock_on = ZMechDFN.ZRDnode (bNode[i + 1], "LOCK_ON") [0];
                    } catch { }
                    try {
                        copy.acceleration = ZMechDFN.ZRDnode (bNode[i + 1], "ACCELERATION") [0];
                    } catch { }
                    try {
                        copy.turn_rate = ZMechDFN.ZRDnode (bNode[i + 1], "TURN_RATE") [0];
                    } catch { }
                    try {
                        copy.pitch_rate = ZMechDFN.ZRDnode (bNode[i + 1], "PITCH_RATE") [0];
                    } catch { }
                    try {
                        copy.turn_suspend_time = ZMechDFN.ZRDnode (bNode[i + 1], "TURN_SUSPEND_TIME") [0];
                    } catch { }

                    // Recharge sounds are resolved at load time, so Main.reader's sound table must
                    // already be filled.
                    if (copy.u_recharge_snd != null) {
                        copy.u_recharge_sndCached = ZSound.FromFile (copy.u_recharge_snd);
                    }

                    // mass info
                    var mNode = ZMechDFN.ZRDnode (bNode[i + 1], "MASS");
                    SimpleJSON.JSONNode tNode;
                    // Each of sphere and clan is an optional pair of tonnage then crit count; an
                    // absent one stays null while the other may still be set.
                    if (mNode != null) {
                        copy.mass = new Mass ();
                        tNode = ZMechDFN.ZRDnode (mNode, "sphere");
                        if (tNode != null)
                            copy.mass.sphere = new Mass.TonCrit (tNode [0], tNode [1]);
                        tNode = ZMechDFN.ZRDnode (mNode, "clan");
                        if (tNode != null)
                            copy.mass.clan = new Mass.TonCrit (tNode [0], tNode [1]);
                    }

                    // beam info
                    var bNode2 = ZMechDFN.ZRDnode (bNode[i + 1], "BEAM");
                    if (bNode2 != null) {
                        copy.beam = new Beam ();
                        try {
                            copy.beam.bounce = ZMechDFN.ZRDnode (bNode2, "BOUNCE") [0];
                        } catch { }
                        try {
                            copy.beam.damage_at_max_range = ZMechDFN.ZRDnode (bNode2, "DAMAGE_AT_MAX_RANGE") [0];
                        } catch { }
                        try {
                            copy.beam.timed_damage = ZMechDFN.ZRDnode (bNode2, "TIMED_DAMAGE") [0];
                        } catch { }
                        try {
                            copy.beam.time_to_max_range = ZMechDFN.ZRDnode (bNode2, "TIME_TO_MAX_RANGE") [0];
                        } catch { }

                        tNode = ZMechDFN.ZRDnode (bNode2, "PULSE");
                        if (tNode != null)
                            copy.beam.pulse = new Vector3 (tNode [0], tNode [1], tNode [2]);
                    }

                    // SALVO
                    var tempNode = ZMechDFN.ZRDnode (bNode[i + 1], "SALVO");
                    if (tempNode != null) {
                        copy.salvo = new Salvo ();
                        try {
                            // Integer salvo fields are cast from the node's value; the delta and
                            // delay fields keep their fractional parts.
                            copy.salvo.count = (int) ZMechDFN.ZRDnode (tempNode, "count") [0];
                        } catch { }
                        try {
                            copy.salvo.truecount = (int) ZMechDFN.ZRDnode (tempNode, "truecount") [0];
                        } catch { }
                        try {
                            copy.salvo.radius = (int) ZMechDFN.ZRDnode (tempNode, "radius") [0];
                        } catch { }
                        try {
                            copy.salvo.delta = ZMechDFN.ZRDnode (tempNode, "delta") [0];
                        } catch { }
                        try {
                            copy.salvo.delay = ZMechDFN.ZRDnode (tempNode, "delay") [0];
                        } catch { }
                    }

                    // Any failure inside Fire.FromZRD, including a missing SOUND entry or an
                    // unloaded sound definition table, leaves fire null without stopping the load.
                    try {
                        copy.fire = Fire.FromZRD (ZMechDFN.ZRDnode (bNode[i + 1], "FIRE"));
                    } catch { }

                    // FLYOUT
                    tempNode = ZMechDFN.ZRDnode (bNode[i + 1], "FLYOUT");
                    if (tempNode != null) {
                        copy.flyout = new Flyout ();
                        try {
                            copy.flyout.animation = ZMechDFN.ZRDnode (tempNode, "ANIMATION") [0];
                        } catch { }
                        try {
                            copy.flyout.model = ZMechDFN.ZRDnode (tempNode, "MODEL") [0];
                        } catch { }
                        try {
                            copy.flyout.model_animation = ZMechDFN.ZRDnode (tempNode, "MODEL_ANIMATION") [0];
                        } catch { }
                        try {
                            copy.flyout.sound = ZMechDFN.ZRDnode (tempNode, "SOUND") [0];
                        } catch { }

                        // The flyout sound is looked up by its raw name, without the common-set
                        // renaming used for the fire sound.
                        if (copy.flyout.sound != null)
                            copy.flyout.soundCached = ZSound.FromFile (copy.flyout.sound);
                    }

                    // HEAT
                    tempNode = ZMechDFN.ZRDnode (bNode[i + 1], "HEAT");
                    if (tempNode != null) {
                        // HEAT, ZAPS_HUD and RANGE_MINIMUM are two-element lists mapped to x and
                        // y; an absent list leaves the vector at zero.
                        copy.heat = new Vector2 (tempNode [0], tempNode [1]);
                    }
                    // ZAPS_HUD
                    tempNode = ZMechDFN.ZRDnode (bNode[i + 1], "ZAPS_HUD");
                    if (tempNode != null) {
                        copy.zaps_hud = new Vector2 (tempNode [0], tempNode [1]);
                    }

                    // RANGE_MINIMUM
                    tempNode = ZMechDFN.ZRDnode (bNode[i + 1], "RANGE_MINIMUM");
                    if (tempNode != null) {
                        copy.range_minimum = new Vector2 (tempNode [0], tempNode [1]);
                    }
                    list.AddLast (copy);
                }
                // The linked list only collects entries; the result is copied into an array of the
                // same order and length.
                array = new ZBallistic[list.Count];
                list.CopyTo (array, 0);
            }
        }
        return array;
    }


}

[Serializable]
public class ZSound {
    public string name;
    public AudioClip clip;
    public bool looped;

    /// <summary>
    /// parses and creates a ZSound
    /// </summary>
    /// <returns>The file.</returns>
    /// <param name="name">Name.</param>
    public static ZSound FromFile (string name) {
        ZSound sound = null;
        try {
            Main.reader.sounds.TryGetValue (name, out sound);
            return sound;
        
        } catch {
            Debug.LogFormat ("Sound '{0}' not found", name);
            return null;
        }
    }
}



/// <summary>
/// This is attached to every ZRD node instance back-references it.
/// </summary>
public class ZNodeInstance : MonoBehaviour {
    /// <summary>
    /// The parsed node this scene object was created from; it is the key used to detach the object
    /// from its animation definition.
    /// </summary>
    public ZNode zNode;

    void Start () {
    }

    /// <summary>
    /// Finds the animation instance that may point at this node, first on this object and otherwise
    /// through the parent definition recorded by a ZAnimDefRefNode, and removes this node from it
    /// so the definition stops referring to an object being destroyed.
    /// </summary>
    void OnDestroy () {
        ZAnimDefInstance ai = null;
        ai = gameObject.GetComponent <ZAnimDefInstance> ();
        if (ai == null) {
            var refnode = gameObject.GetComponent <ZAnimDefRefNode> ();
            if (refnode != null) {
                if (refnode.parentAnimDef != null)
                    ai = refnode.parentAnimDef.defInstance;
            }
        }
        if (ai != null)
            ai.def.RemoveNodePointer (zNode);
    }
}


/// <summary>
/// for ZRD World Source road segments.
/// </summary>
public class ZRegInstance : MonoBehaviour {
    /// <summary>
    /// Shared registry of every live road-segment component, created on first use; components join
    /// through Init and leave in OnDestroy.
    /// </summary>
    static List <ZRegInstance> _worldRegs;
    public static List <ZRegInstance> worldRegs {
        get {
            if (_worldRegs == null)
                _worldRegs = new List <ZRegInstance> ();
            return _worldRegs;
        }
    }

    public AStar.Net myNet;
    bool _began;

    void OnDestroy () {
        worldRegs.Remove (this);
    }

    /// <summary>
    /// Registers the component, then for every net type except AINet adds a trigger
    /// PolygonCollider2D whose outline is the net's node positions projected onto the ground plane,
    /// x to x and z to y, in the order the nodes are stored.
    /// </summary>
    void Start () {
        Init ();
        if (myNet.netType != AStar.Net.NetType.AINet) {
            var ot = gameObject.AddComponent <PolygonCollider2D> ();
            ot.isTrigger = true;
            Vector2 [] pts;
            pts = new Vector2 [myNet.nodes.Count];
            var i = 0;
            foreach (var j in myNet.nodes) {
                pts [i] = new Vector2 (j.position.x, j.position.z);
                i++;
            }
            ot.points = pts;

            // The object is moved to layer 0xE (14) only together with the trigger; AI nets keep
            // their layer.
            gameObject.layer = 0xE;
        }
    }

    /// <summary>
    /// Adds this component to the registry once; the _began flag makes repeat calls, including the
    /// one from Start after an earlier direct call, do nothing.
    /// </summary>
    public void Init () {
        if (!_began) {
            worldRegs.Add (this);
            _began = true;
        }
    }


}
