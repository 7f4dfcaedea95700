/*
 * Builds the visual and audio effects for combat and hands them out: materials, a pooled bullet
 * quad with crossed trail planes, lazily loaded sounds, meshes borrowed from loaded world nodes,
 * and clones of particle prefabs. Most effect getters share one pattern: on first read they
 * instantiate a prefab from Resources, give its renderer a material textured from
 * Main.reader.world.manifestTextures, tint it white and deactivate it as a hidden template, then
 * every read returns a fresh, renamed, activated clone that the caller owns. The Quick* methods
 * wrap those getters, schedule timed destruction and, when fullGraphics is true, parent extra
 * effects or a light under the returned root. All state is static and kept for the life of the
 * program. Most getters index the world texture table directly with no fallback, so the world must
 * be loaded before the first read.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;

public class ParticleMachine {
    /// <summary>
    /// Lazily created list that NewBullet takes from the front of; NewBullet reactivates whatever
    /// it takes, so entries are meant to be inactive bullets.
    /// </summary>
    static public List<GameObject> bulletPool {
        get { if (_bulletPool == null) { _bulletPool = new List<GameObject>(); } return _bulletPool; } 
    }
    static private List<GameObject> _bulletPool;

    /// <summary>
    /// The `!` test uses Unity's object truth check, so a destroyed material also counts as missing
    /// and is rebuilt. Instantiate copies the Resources asset, so edits to this material leave the
    /// asset untouched; mtrailfire and flamerTemplate copy it again before texturing.
    /// </summary>
    static public Material mat_particleAdditive {
        get { if (!_mat_particleAdditive) {
                _mat_particleAdditive = UnityEngine.Object.Instantiate(Resources.Load("Materials/ParticlesAdditive") as Material);
            } 
            return _mat_particleAdditive;
        } 
    }
    static Material _mat_particleAdditive;
    /// <summary>
    /// Built once from the m3shader_AddBillboard shader. The texture is applied only when
    /// "spark_part" is in the world table; if it is absent, the untextured material is still cached
    /// and the lookup is not retried on later reads. Main.reader.world must be non-null here.
    /// </summary>
    static public Material mat_bullet {
        get { if (!_mat_bullet) {
                _mat_bullet = new Material(Shader.Find(m3shader_AddBillboard));                
                ZTexture ze = null;
                Main.reader.world.manifestTextures.TryGetValue("spark_part", out ze);
                if (ze != null) {
                    _mat_bullet.SetTexture("_MainTex", ze.texture);
                    _mat_bullet.SetColor("_TintColor", Color.white);
                }
            } 
            return _mat_bullet;
        } 
    }
    static Material _mat_bullet;
    /// <summary>
    /// Template bullet: a quad with mat_bullet plus two child quads sharing the starburst material.
    /// CreatePrimitive adds a MeshCollider to each quad, and DestroyImmediate removes it at once,
    /// so the template and its clones take no part in physics.
    /// </summary>
    static public GameObject bullet {
        get { if (!_bullet) {
                    _bullet = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    UnityEngine.Object.DestroyImmediate(_bullet.GetComponent<MeshCollider>());
                    _bullet.GetComponent<MeshRenderer>().material = mat_bullet;

                    Material mextra = new Material(Shader.Find(m3shader_Add));
                    ZTexture ze = null;
                    Main.reader.world.manifestTextures.TryGetValue("red_starburst", out ze);
                    if (ze != null) {
                        // Sets the wrap mode on the shared texture object itself, so every other
                        // material using "red_starburst" also becomes clamped.
                        ze.texture.wrapMode = TextureWrapMode.Clamp;
                        mextra.SetTexture("_MainTex", ze.texture);
                        mextra.SetColor("_TintColor", Color.white);
                    }

                    GameObject ex1 = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    UnityEngine.Object.DestroyImmediate(ex1.GetComponent<MeshCollider>());
                    ex1.GetComponent<MeshRenderer>().material = mextra; 
                    ex1.transform.SetParent(_bullet.transform);
                    // Stretches the quad to 6 by 0.75 units relative to the parent. Translate
                    // moves it 3 units along its own forward axis, which is unaffected by scale.
                    // The -90 degree yaw then turns its long X axis onto forward, so the strip
                    // spans from 0 to 6 units ahead of the bullet's origin.
                    ex1.transform.localScale = new Vector3(6f, .75f, .75f);
                    ex1.transform.Translate(0f, 0f, 3f);
                    ex1.transform.Rotate(0f, -90f, 0f);

                    GameObject ex2 = GameObject.CreatePrimitive(PrimitiveType.Quad);
                    UnityEngine.Object.DestroyImmediate(ex2.GetComponent<MeshCollider>());
                    ex2.GetComponent<MeshRenderer>().material = mextra; 
                    ex2.transform.SetParent(_bullet.transform);
                    ex2.transform.localScale = new Vector3(6f, .75f, .75f);
                    ex2.transform.Translate(0f, 0f, 3f);
                    ex2.transform.Rotate(0f, -90f, 0f);
                    // Same strip as ex1, but rolled 90 degrees about its own long axis
                    // (Space.Self). That turns the vertical plane horizontal, so the two planes
                    // cross along the flight axis and the trail stays visible from any side.
                    ex2.transform.Rotate(90f, 0f, 0f, Space.Self);
            }
            return _bullet; 
        } 
    }
    static GameObject _bullet;

    /// <summary>
    /// Takes only the front pool entry. If that entry is null or already destroyed (Unity's == null
    /// is true for destroyed objects), it is dropped and a new clone is made, even when later
    /// entries are still usable. RemoveAt(0) shifts the whole list on each reuse.
    /// </summary>
    static public GameObject NewBullet() {
        GameObject no = null;
        if (bulletPool.Count > 0) { 
            no = bulletPool[0];
            bulletPool.RemoveAt(0);
        }
        if (no == null) {
            // Clones the whole template, including both trail children; reading bullet builds the
            // template on first use.
            return GameObject.Instantiate(bullet) as GameObject;
        } else {
            no.SetActive(true);
            return no;
        }
    }
    /// <summary>
    /// Each sound property loads on first read and caches the result. A null result is retried on
    /// the next read. Limb loss and LRM hits load through ZSound.FromFile; the rest use
    /// Mech.QuickSoundLoad from the "SETS/common" set.
    /// </summary>
    static public ZSound snd_limbLoss {
        get { if (_snd_limbLoss == null) { _snd_limbLoss = ZSound.FromFile("mech_losslimb"); } return _snd_limbLoss; }
    }
    static ZSound _snd_limbLoss;
    /// <summary>
    /// Eight numbered ricochet variants, all from the same set, each cached on its own.
    /// </summary>
    static public ZSound snd_wep_ricochet1 {
        get { if (_snd_wep_ricochet1 == null) { _snd_wep_ricochet1 = Mech.QuickSoundLoad("wep_ricochet1", "SETS/common"); } return _snd_wep_ricochet1; }
    }
    static ZSound _snd_wep_ricochet1;
    static public ZSound snd_wep_ricochet2 {
        get { if (_snd_wep_ricochet2 == null) { _snd_wep_ricochet2 = Mech.QuickSoundLoad("wep_ricochet2", "SETS/common"); } return _snd_wep_ricochet2; }
    }
    static ZSound _snd_wep_ricochet2;
    static public ZSound snd_wep_ricochet3 {
        get { if (_snd_wep_ricochet3 == null) { _snd_wep_ricochet3 = Mech.QuickSoundLoad("wep_ricochet3", "SETS/common"); } return _snd_wep_ricochet3; }
    }
    static ZSound _snd_wep_ricochet3;
    static public ZSound snd_wep_ricochet4 {
        get { if (_snd_wep_ricochet4 == null) { _snd_wep_ricochet4 = Mech.QuickSoundLoad("wep_ricochet4", "SETS/common"); } return _snd_wep_ricochet4; }
    }
    static ZSound _snd_wep_ricochet4;
    static public ZSound snd_wep_ricochet5 {
        get { if (_snd_wep_ricochet5 == null) { _snd_wep_ricochet5 = Mech.QuickSoundLoad("wep_ricochet5", "SETS/common"); } return _snd_wep_ricochet5; }
    }
    static ZSound _snd_wep_ricochet5;
    static public ZSound snd_wep_ricochet6 {
        get { if (_snd_wep_ricochet6 == null) { _snd_wep_ricochet6 = Mech.QuickSoundLoad("wep_ricochet6", "SETS/common"); } return _snd_wep_ricochet6; }
    }
    static ZSound _snd_wep_ricochet6;
    static public ZSound snd_wep_ricochet7 {
        get { if (_snd_wep_ricochet7 == null) { _snd_wep_ricochet7 = Mech.QuickSoundLoad("wep_ricochet7", "SETS/common"); } return _snd_wep_ricochet7; }
    }
    static ZSound _snd_wep_ricochet7;
    static public ZSound snd_wep_ricochet8 {
        get { if (_snd_wep_ricochet8 == null) { _snd_wep_ricochet8 = Mech.QuickSoundLoad("wep_ricochet8", "SETS/common"); } return _snd_wep_ricochet8; }
    }
    static private ZSound _snd_wep_ricochet8;

    static public ZSound snd_ac2_hit {
        get { if (_snd_ac2_hit == null) { _snd_ac2_hit = Mech.QuickSoundLoad("snd_ac2_hit", "SETS/common"); } return _snd_ac2_hit; }
    }
    private static ZSound _snd_ac2_hit;
    static public ZSound snd_ac5_hit {
        get { if (_snd_ac5_hit == null) { _snd_ac5_hit = Mech.QuickSoundLoad("snd_ac5_hit", "SETS/common"); } return _snd_ac5_hit; }
    }
    private static ZSound _snd_ac5_hit;
    static public ZSound snd_ac10_hit {
        get { if (_snd_ac10_hit == null) { _snd_ac10_hit = Mech.QuickSoundLoad("snd_ac10_hit", "SETS/common"); } return _snd_ac10_hit; }
    }
    private static ZSound _snd_ac10_hit;
    static public ZSound snd_ac20_hit {
        get { if (_snd_ac20_hit == null) { _snd_ac20_hit = Mech.QuickSoundLoad("snd_ac20_hit", "SETS/common"); } return _snd_ac20_hit; }
    }
    private static ZSound _snd_ac20_hit;
    static public ZSound snd_ppcHit {
        get { if (_snd_ppcHit == null) { _snd_ppcHit = Mech.QuickSoundLoad("snd_ppc_hit", "SETS/common"); } return _snd_ppcHit; }
    }
    private static ZSound _snd_ppcHit;
    /// <summary>
    /// Loads the asset "snd_exp_hit2"; the property name does not match the asset key.
    /// </summary>
    static public ZSound snd_gaussHit {
        get { if (_snd_gaussHit == null) { _snd_gaussHit = Mech.QuickSoundLoad("snd_exp_hit2", "SETS/common"); } return _snd_gaussHit; }
    }
    private static ZSound _snd_gaussHit;
    static public ZSound snd_lrmHit {
        get { if (_snd_lrmHit == null) { _snd_lrmHit = ZSound.FromFile("wep_lrm_hit"); } return _snd_lrmHit; }
    }
    private static ZSound _snd_lrmHit;


    //------------------------------------------------------------------------

    static public Mesh waypointMesh {
        get { 
            // Returns null until Main.reader and its world exist, and reads again on every call
            // until the mesh is found. It takes the mesh, material and texture from the first
            // child of the "waypoint" root node's Unity object.
            if (!_waypointMesh && (reader != null) && (reader.world != null)) {
                // We can't get the mesh from the flt file because it's a loosely imported flag which unity then deletes.
                // So, let's steal the Mesh object from whatever object has the waypoint texture - NOTE this doesn't include the transparency effects, which would be nice.
                ZNode zn = null;
                reader.world.rootNodes.TryGetValue("waypoint", out zn);
                if (zn != null) {
                    if (zn.unityOb != null) {
                        Transform tr = zn.unityOb.transform.GetChild(0);
                        if (tr != null) {
                            _waypointMesh = tr.gameObject.GetComponent<MeshFilter>().sharedMesh;
                            // waypointMat is assigned only here, so it stays null until
                            // waypointMesh has been read successfully. Because it is the
                            // sharedMaterial, the shader swap on the next line also changes how
                            // the node's own renderer draws.
                            waypointMat = tr.gameObject.GetComponent<MeshRenderer>().sharedMaterial;
                            waypointMat.shader = Shader.Find("UnMech3/Effects/Waynet");
                            _waypointTexture = waypointMat.mainTexture as Texture2D;
                        }
                    } else {
                        Debug.LogError("Could not find waypoint node in root.");
                    }
                }
            }
            return _waypointMesh; 
        }
    }

    static Texture2D _waypointTexture;
    /// <summary>
    /// Public so other code can draw the waypoint mesh with the shader swapped in by the
    /// waypointMesh getter.
    /// </summary>
    static public Material waypointMat;
    static Mesh _waypointMesh;

    static Texture2D _shockwave1Texture;
    /// <summary>
    /// Same borrowing pattern as waypointMesh, using root node "shockwave01.flt". It also captures
    /// the texture that shockwave1 later puts on its material, so this getter must run before that
    /// template is built; shockwave1 ensures this by testing shockwave1Mesh first.
    /// </summary>
    static public Mesh shockwave1Mesh {
        get {
            if (!_shockwave1Mesh && (reader != null) && (reader.world != null)) {
                ZNode zn = null;
                reader.world.rootNodes.TryGetValue("shockwave01.flt", out zn);
                if (zn != null) {
                    if (zn.unityOb != null) {
                        Transform tr = zn.unityOb.transform.GetChild(0);
                        if (tr != null) {
                            _shockwave1Mesh = tr.gameObject.GetComponent<MeshFilter>().sharedMesh;
                            _shockwave1Texture = tr.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture as Texture2D;
                        }
                    } 
                }
            }
            return _shockwave1Mesh; 
        }
    }
    static Mesh _shockwave1Mesh;
    static Texture2D _shockwave2Texture;
    /// <summary>
    /// Counterpart of shockwave1Mesh for root node "shockwave02.flt"; it fills _shockwave2Texture
    /// for the shockwave2 template.
    /// </summary>
    static public Mesh shockwave2Mesh {
        get {
            if (!_shockwave2Mesh && (reader != null) && (reader.world != null)) {
                ZNode zn = null;
                reader.world.rootNodes.TryGetValue("shockwave02.flt", out zn);
                if (zn != null) {
                    if (zn.unityOb != null) {
                        Transform tr = zn.unityOb.transform.GetChild(0);
                        if (tr != null) {
                            _shockwave2Mesh = tr.gameObject.GetComponent<MeshFilter>().sharedMesh;
                            _shockwave2Texture = tr.gameObject.GetComponent<MeshRenderer>().sharedMaterial.mainTexture as Texture2D;
                        }
                    }
                }
            }
            return _shockwave2Mesh; 
        }
    }
    static Mesh _shockwave2Mesh;


    /// <summary>
    /// Hidden template for the smoke trail. It is created on first read of mtrailsmoke and kept
    /// inactive so it never emits itself.
    /// </summary>
    static GameObject _mtrailsmoke = null;
    static public GameObject mtrailsmoke {
        get {
            if (_mtrailsmoke == null) {
                // Instantiate copies the prefab, so the renderer and material edits below apply to
                // this scene template and not to the Resources asset.
                _mtrailsmoke = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/mtrailsmoke") as GameObject);
                ParticleSystemRenderer renderer = _mtrailsmoke.GetComponent<ParticleSystemRenderer>();
                // Copies the alpha-blended particle material and textures it with "wsmok1" for
                // smoke, which draws differently from the additive fire material used in
                // mtrailfire.
                Material m = UnityEngine.Object.Instantiate(Resources.Load("Materials/ParticlesAlpha") as Material);
                m.name = "wsmok1";
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
                renderer.material = m;

                FullTint(m);
                // Clones inherit the inactive state of the template, so each returned clone is
                // activated only after it has been named.
                _mtrailsmoke.SetActive(false);
            }
            // Every read makes a new scene object. The caller owns it and must destroy it, or call
            // a Quick* wrapper that schedules destruction.
            GameObject res = UnityEngine.Object.Instantiate(_mtrailsmoke);
            res.name = "mtrailsmoke";
            res.SetActive(true);
            return res;
        }
    }

    static GameObject _mtrailfire = null;
    /// <summary>
    /// Fire trail template. It copies mat_particleAdditive, so setting the texture here does not
    /// change the shared base material.
    /// </summary>
    static public GameObject mtrailfire {
        get {
            if (_mtrailfire == null) {
                _mtrailfire = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/mtrailfire") as GameObject);
                ParticleSystemRenderer renderer = _mtrailfire.GetComponent<ParticleSystemRenderer>();
                Material m = UnityEngine.Object.Instantiate(mat_particleAdditive);
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
                renderer.material = m;

                FullTint(m);
                _mtrailfire.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_mtrailfire);
            res.name = "mtrailfire";
            res.SetActive(true);
            return res;
        }
    }



    static GameObject _shockwave1 = null;
    /// <summary>
    /// When the mesh can be borrowed, this returns a clone of a mesh-mode particle template.
    /// Otherwise it returns a new empty GameObject, so callers always get something they can
    /// position and destroy. That empty object is still added to the scene on each call.
    /// </summary>
    static public GameObject shockwave1 {
        get {
            if (shockwave1Mesh) { 
                if (_shockwave1 == null) {
                    _shockwave1 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/shockwave1") as GameObject);
                    ParticleSystemRenderer renderer = _shockwave1.GetComponent<ParticleSystemRenderer>();
                    Material mat_shockwave = new Material(Shader.Find(m3shader_Add));
                    // Mesh render mode draws each particle as the shockwave mesh instead of a
                    // camera-facing billboard. The texture comes from _shockwave1Texture, which
                    // the mesh getter filled.
                    renderer.renderMode = ParticleSystemRenderMode.Mesh;
                    renderer.mesh = shockwave1Mesh;
                    renderer.material = mat_shockwave;
                    mat_shockwave.SetTexture("_MainTex", _shockwave1Texture);

                    FullTint(mat_shockwave);
                    _shockwave1.SetActive(false);
                }
                GameObject res = (GameObject)GameObject.Instantiate(_shockwave1);
                res.name = "sWave1";
                res.SetActive(true);
                return res;
            } else {
                return new GameObject();
            }
        }
    }

    static GameObject _shockwave2 = null;
    /// <summary>
    /// Same as shockwave1, with its own template, mesh and texture from "shockwave02.flt".
    /// </summary>
    static public GameObject shockwave2 {
        get {
            if (shockwave2Mesh) { 
                if (_shockwave2 == null) {
                    _shockwave2 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/shockwave2") as GameObject);
                    ParticleSystemRenderer renderer = _shockwave2.GetComponent<ParticleSystemRenderer>();
                    Material mat_shockwave = new Material(Shader.Find(m3shader_Add));
                    renderer.renderMode = ParticleSystemRenderMode.Mesh;
                    renderer.mesh = shockwave2Mesh;
                    renderer.material = mat_shockwave;
                    mat_shockwave.SetTexture("_MainTex", _shockwave2Texture);

                    FullTint(mat_shockwave);
                    _shockwave2.SetActive(false);
                }
                GameObject res = (GameObject)GameObject.Instantiate(_shockwave2);
                res.name = "sWave2";
                res.SetActive(true);
                return res;
            } else {
                return new GameObject();
            }
        }
    }

    /// <summary>
    /// sparks1 through sparks5 all instantiate the same "sparks1" prefab and differ only in texture
    /// ("spark_part", then "spark_part2" to "spark_part5"). Each keeps a separate template so each
    /// holds its own material.
    /// </summary>
    static GameObject _sparks1 = null;
    static public GameObject sparks1 {
        get {
            if (_sparks1 == null) {
                _sparks1 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer renderer = _sparks1.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part"].texture);
                renderer.material = m;

                FullTint(m);
                _sparks1.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_sparks1);
            res.name = "sparks1";
            res.SetActive(true);
            return res;
        }
    }
    static GameObject _sparks2 = null;
    static public GameObject sparks2 {
        get {
            if (_sparks2 == null) {
                _sparks2 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer renderer = _sparks2.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part2"].texture);
                renderer.material = m;

                FullTint(m);
                _sparks2.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_sparks2);
            res.name = "sparks2";
            res.SetActive(true);
            return res;
        }
    }

    static GameObject _sparks3 = null;
    static public GameObject sparks3 {
        get {
            if (_sparks3 == null) {
                _sparks3 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer renderer = _sparks3.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part3"].texture);
                renderer.material = m;

                FullTint(m);
                _sparks3.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_sparks3);
            res.name = "sparks2";
            res.SetActive(true);
            return res;
        }
    }
    static GameObject _sparks4 = null;
    static public GameObject sparks4 {
        get {
            if (_sparks4 == null) {
                _sparks4 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer renderer = _sparks4.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part4"].texture);
                renderer.material = m;

                FullTint(m);
                _sparks4.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_sparks4);
            res.name = "sparks4";
            res.SetActive(true);
            return res;
        }
    }

    static GameObject _sparks5 = null;
    static public GameObject sparks5 {
        get {
            if (_sparks5 == null) {
                _sparks5 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/sparks1") as GameObject);
                ParticleSystemRenderer renderer = _sparks5.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part5"].texture);
                renderer.material = m;

                FullTint(m);
                _sparks5.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_sparks5);
            res.name = "sparks5";
            res.SetActive(true);
            return res;
        }
    }
    /// <summary>
    /// Smoke explosion that uses the alpha material with the "wsmok1" texture. QuickExplosion nests
    /// it under explosion2 when fullGraphics is true.
    /// </summary>
    static GameObject _explosion1 = null;
    static public GameObject explosion1 {
        get {
            if (_explosion1 == null) {
                _explosion1 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/explosion1") as GameObject);
                ParticleSystemRenderer renderer = _explosion1.GetComponent<ParticleSystemRenderer>();
                Material m = UnityEngine.Object.Instantiate(Resources.Load("Materials/ParticlesAlpha") as Material);
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
                renderer.material = m;

                FullTint(m);
                _explosion1.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_explosion1);
            res.name = "expl1";
            res.SetActive(true);
            return res;
        }
    }

    /// <summary>
    /// Additive fire explosion textured with "fire_f09". It is the root object returned by
    /// QuickExplosion and QuickFireExplosion.
    /// </summary>
    static GameObject _explosion2 = null;
    static public GameObject explosion2 {
        get {
            if (_explosion2 == null) {
                _explosion2 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/explosion2") as GameObject);
                ParticleSystemRenderer renderer = _explosion2.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["fire_f09"].texture);
                renderer.material = m;

                FullTint(m);
                _explosion2.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_explosion2);
            res.name = "expl2";
            res.SetActive(true);
            return res;
        }
    }

    /// <summary>
    /// Gauss hit burst from the "gaussHit" prefab, textured with "green_exp01"; QuickGaussHit wraps
    /// it with a 3 second lifetime.
    /// </summary>
    static GameObject _gaussExplosion = null;
    static public GameObject gaussExplosion {
        get {
            if (_gaussExplosion == null) {
                _gaussExplosion = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/gaussHit") as GameObject);
                ParticleSystemRenderer renderer = _gaussExplosion.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["green_exp01"].texture);
                renderer.material = m;

                FullTint(m);
                _gaussExplosion.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_gaussExplosion);
            res.name = "gaussExp01";
            res.SetActive(true);
            return res;
        }
    }

    /// <summary>
    /// The same material is also assigned as trailMaterial, so particle trails draw with the same
    /// additive flare texture as the particles.
    /// </summary>
    static GameObject _missileBurst = null;
    static public GameObject missileBurst {
        get {
            if (_missileBurst == null) {
                _missileBurst = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/missileburst") as GameObject);
                ParticleSystemRenderer renderer = _missileBurst.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["point_flare"].texture);
                renderer.material = m;
                renderer.trailMaterial = m;

                FullTint(m);
                _missileBurst.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_missileBurst);
            res.name = "mBurst";
            res.SetActive(true);
            return res;
        }
    }

    /// <summary>
    /// Small ricochet burst with a flare texture on both particles and trails; QuickRicochet
    /// destroys each clone after 1 second.
    /// </summary>
    static GameObject _bulletRicochet = null;
    static public GameObject bulletRicochet {
        get {
            if (_bulletRicochet == null) {
                _bulletRicochet = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/bulletricochet") as GameObject);
                ParticleSystemRenderer renderer = _bulletRicochet.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["point_flare"].texture);
                renderer.material = m;
                renderer.trailMaterial = m;

                FullTint(m);
                _bulletRicochet.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_bulletRicochet);
            res.name = "mRChet";
            res.SetActive(true);
            return res;
        }
    }

    /// <summary>
    /// Sets _TintColor to white on the given material. Templates call it after texturing so shaders
    /// that multiply by the tint show the texture at full strength.
    /// </summary>
    static void FullTint(Material m) {
        m.SetColor("_TintColor", Color.white);
    }
    static GameObject _largeRicochet = null;
    /// <summary>
    /// Uses its own "largericochet" prefab but the same "point_flare" texture and clone name as
    /// bulletRicochet.
    /// </summary>
    static public GameObject largeRicochet {
        get {
            if (_largeRicochet == null) {
                _largeRicochet = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/largericochet") as GameObject);
                ParticleSystemRenderer renderer = _largeRicochet.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["point_flare"].texture);
                renderer.material = m;
                renderer.trailMaterial = m;

                FullTint(m);
                _largeRicochet.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_largeRicochet);
            res.name = "mRChet";
            res.SetActive(true);
            return res;
        }
    }

    static GameObject _sizzle1 = null;
    /// <summary>
    /// Spark burst from the "sizzle1" prefab using "spark_part3" for both particles and trails.
    /// QuickSizzle returns it without scheduling destruction.
    /// </summary>
    static public GameObject sizzle1 {
        get {
            if (_sizzle1 == null) {
                _sizzle1 = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/sizzle1") as GameObject);
                ParticleSystemRenderer renderer = _sizzle1.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part3"].texture);
                renderer.material = m;
                renderer.trailMaterial = m;
                
                FullTint(m);

                _sizzle1.SetActive(false);
            }
            GameObject res = UnityEngine.Object.Instantiate(_sizzle1);
            res.name = "sizzle1";
            res.SetActive(true);
            return res;
        }
    }

    static GameObject _fireTemplate = null;
    /// <summary>
    /// Fire template with two renderers: additive "fire_f09" flames on the root and alpha "wsmok1"
    /// smoke on its first child. The prefab must have at least one child for GetChild(0).
    /// </summary>
    static public GameObject fireTemplate {
        get {
            if (_fireTemplate == null) {
                _fireTemplate = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/Fire1") as GameObject);
                ParticleSystemRenderer renderer = _fireTemplate.GetComponent<ParticleSystemRenderer>();
                Material m = new Material(Shader.Find(m3shader_Add));
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["fire_f09"].texture);
                renderer.material = m;

                FullTint(m);
                _fireTemplate.SetActive(false);

                // The smoke particle is a child, so its material has to be set up here as well.
                ParticleSystemRenderer rendererChild =    _fireTemplate.transform.GetChild(0).gameObject.GetComponent<ParticleSystemRenderer>();

                // Editing the child after SetActive(false) still works, since deactivation does
                // not block changes to renderers; clones copy both materials.
                Material smokeMat2 = UnityEngine.Object.Instantiate(Resources.Load("Materials/ParticlesAlpha") as Material);
                smokeMat2.name = "wsmok1";
                smokeMat2.SetTexture("_MainTex", Main.reader.world.manifestTextures["wsmok1"].texture);
                rendererChild.material = smokeMat2;
            }
            GameObject res = UnityEngine.Object.Instantiate(_fireTemplate);
            res.name = "fire1";
            res.SetActive(true);

            return res;
        }
    }
    static GameObject _flamerTemplate = null;
    /// <summary>
    /// Flamer template textured with "wtsmoke1" on a copy of the shared additive base material.
    /// QuickFLamer sets timing and color on each clone.
    /// </summary>
    static public GameObject flamerTemplate {
        get {
            if (_flamerTemplate == null) {
                _flamerTemplate = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/flamerFire") as GameObject);
                ParticleSystemRenderer renderer = _flamerTemplate.GetComponent<ParticleSystemRenderer>();
                Material m = UnityEngine.Object.Instantiate(mat_particleAdditive);
                m.SetTexture("_MainTex", Main.reader.world.manifestTextures["wtsmoke1"].texture);
                renderer.material = m;

                FullTint(m);
                _flamerTemplate.SetActive(false);

            }
            GameObject res = UnityEngine.Object.Instantiate(_flamerTemplate);
            res.name = "fire1";
            res.SetActive(true);
            return res;
        }
    }

    static GameObject _ppcSparkTrailTemplate = null;
    /// <summary>
    /// Same template-and-clone pattern as the getters, written as a method; "ppcsparks" uses the
    /// "spark_part3" texture.
    /// </summary>
    static public GameObject NewPPCSparkTrailTemplate() {
        if (_ppcSparkTrailTemplate == null) {
            _ppcSparkTrailTemplate = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/ppcsparks") as GameObject);
            ParticleSystemRenderer renderer = _ppcSparkTrailTemplate.GetComponent<ParticleSystemRenderer>();
            Material m = new Material(Shader.Find(m3shader_Add));
            m.SetTexture("_MainTex", Main.reader.world.manifestTextures["spark_part3"].texture);
            renderer.material = m;

            FullTint(m);
            _ppcSparkTrailTemplate.SetActive(false);


        }
        GameObject res = UnityEngine.Object.Instantiate(_ppcSparkTrailTemplate);
        res.name = "fire1";
        res.SetActive(true);
        return res;
    }

    static GameObject _laserSparkTemplate = null;
    static public GameObject NewLaserSparkTemplate() {
        if (_laserSparkTemplate == null) {
            _laserSparkTemplate = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Particles/lasersparks") as GameObject);
            ParticleSystemRenderer renderer = _laserSparkTemplate.GetComponent<ParticleSystemRenderer>();
            // Keeps the prefab's own material. Reading renderer.material gives this renderer its
            // own material copy, so setting the texture does not alter the prefab asset, and no
            // white tint is applied here.
            renderer.material.mainTexture = Main.reader.world.manifestTextures["spark_part5"].texture;
            _laserSparkTemplate.SetActive(false);
        }

        GameObject res = UnityEngine.Object.Instantiate(_laserSparkTemplate);
        res.name = "fire1";
        res.SetActive(true);
        return res;
    }

    /// <summary>
    /// Returns a new fire clone. If the clone is already playing, for example because it plays on
    /// awake, it is stopped and restarted so playback begins at this call. With a finite life it is
    /// destroyed life + 10 seconds later, so life 5 means removal after 15 s. With the default
    /// Infinity nothing is scheduled and the caller must destroy it.
    /// </summary>
    static public GameObject QuickFire(float life = Mathf.Infinity) {
        GameObject r = fireTemplate;
        ParticleSystem f = r.GetComponent<ParticleSystem>();
        if (f.isPlaying) {
            f.Stop();
        }
        ParticleSystem.MainModule fm = f.main;        
        if (life < Mathf.Infinity) {
            GameObject.Destroy(r, life + 10f);
        }
        f.Play();
        return r;
    }
    static public GameObject QuickFLamer(Color fcolor, float life = Mathf.Infinity) {
        GameObject r = flamerTemplate;
        ParticleSystem f = r.GetComponent<ParticleSystem>();
        if (f.isPlaying) {
            f.Stop();
        ParticleSystem.MainModule fm = f.main;
            fm.startColor = fcolor;
        }

        ParticleSystem.MainModule m = f.main;
        // The emission duration becomes the requested life. For a finite life, looping is turned
        // off and the clone is destroyed 10 seconds after emission ends: life 2 means emission for
        // 2 s and removal at 12 s.
        m.duration = life;
        if (life < Mathf.Infinity) {
            m.loop = false;
            GameObject.Destroy(r, life + 10f);
        }
        f.Play();
        return r;
    }
    static public GameObject QuickPPCTrailSparks() {
        return NewPPCSparkTrailTemplate();
    }
    static public GameObject QuickMissileBurst() {
        return missileBurst;
    }
    /// <summary>
    /// Each ricochet clone removes itself after 1 second, so callers only need to place it.
    /// </summary>
    static public GameObject QuickRicochet() {
        GameObject r = bulletRicochet;
        GameObject.Destroy(r, 1f);
        return r;
    }
    /// <summary>
    /// Large version of QuickRicochet, with the same 1 second self-destruction.
    /// </summary>
    static public GameObject QuickLarcochet() {
        GameObject r = largeRicochet;
        GameObject.Destroy(r, 1f);
        return r;
    }
    static public GameObject QuickSizzle() {
        return sizzle1;
    }
    /// <summary>
    /// Returns the fire explosion as the root. At full graphics a smoke explosion clone is parented
    /// under it, so the 2 second timed destroy on the root also removes the child. With autoDel
    /// false, the caller owns both. SetParent keeps the child's world position, so moving the root
    /// afterwards carries the child along.
    /// </summary>
    static public GameObject QuickExplosion(bool autoDel = true) {
        GameObject r = explosion2;
        if (fullGraphics) {
            GameObject s = explosion1;
            s.transform.SetParent(r.transform);
        }
        if (autoDel) {
            GameObject.Destroy(r, 2);
        }

        return r;
    }
    /// <summary>
    /// Gauss hit clone that destroys itself after 3 seconds.
    /// </summary>
    static public GameObject QuickGaussHit() {
        GameObject r = gaussExplosion;
        GameObject.Destroy(r, 3);

        return r;
    }
    /// <summary>
    /// At full graphics this builds three sparks3 clones. Only the root gets the 4 second timed
    /// destroy from QuickSparks, and the two children are parented to it so they are removed with
    /// it. At lower quality it returns one clone.
    /// </summary>
    static public GameObject QuickPPCHit() {
        GameObject r = QuickSparks(3);
        if (fullGraphics) {
            GameObject r1 = QuickSparks(3, false);
            GameObject r2 = QuickSparks(3, false);
            r1.transform.SetParent(r.transform);
            r2.transform.SetParent(r.transform);
        }
        return r;
    }
    /// <summary>
    /// Values 2 to 5 pick the matching sparks variant; any other value, including 0 or 6, falls to
    /// the default sparks1. With autoDel the clone is destroyed after 4 seconds.
    /// </summary>
    static public GameObject QuickSparks(int choose = 1, bool autoDel = true) {
        GameObject r = null;
        switch (choose) {
            default: r = sparks1; break;
            case 2:  r = sparks2; break;
            case 3:  r = sparks3; break;
            case 4:  r = sparks4; break;
            case 5:  r = sparks5; break;
        }
        if (autoDel) {
            GameObject.Destroy(r, 4);
        }
        return r;
    }
    /// <summary>
    /// Same as QuickExplosion but never adds the smoke child, whatever the quality level.
    /// </summary>
    static public GameObject QuickFireExplosion(bool autoDel = true) {
        GameObject r = explosion2;
        if (autoDel) {
            GameObject.Destroy(r, 2);
        }
        return r;
    }
    /// <summary>
    /// The 0.75 second destroy also applies to the empty placeholder that shockwave1 returns when
    /// no mesh is available.
    /// </summary>
    static public GameObject QuickShockwave1(bool autoDel = true) {
        GameObject r = shockwave1;
        if (autoDel) {
            GameObject.Destroy(r, .75f);
        }
        return r;
    }
    /// <summary>
    /// Same as QuickShockwave1 for the second shockwave, including the empty placeholder case.
    /// </summary>
    static public GameObject QuickShockwave2(bool autoDel = true) {
        GameObject r = shockwave2;
        if (autoDel) {
            GameObject.Destroy(r, .75f);
        }
        return r;
    }
    /// <summary>
    /// Returns a fire trail. At full graphics it adds a smoke trail at the same local origin and,
    /// on every fourth call, a point light. The counter at 0 adds a light and resets to 3, and the
    /// next three calls count it 3, 2, 1 down to 0 without a light, so calls 1, 5, 9 and so on get
    /// one. The counter changes only on full-graphics calls.
    /// </summary>
    static public GameObject QuickMissileTrail() {
        GameObject r = mtrailfire;
        if (fullGraphics) {
            GameObject s = mtrailsmoke;
            s.transform.SetParent(r.transform);
            s.transform.localPosition = Vector3.zero;
            if (missileLightLimiter == 0) {
                Light l = r.AddComponent<Light>();
                l.type = LightType.Point;
                l.range = 30;
                l.color = Color.white;
                missileLightLimiter = 3;
            } else {
                missileLightLimiter--;
            }
        }
        return r;
    }

    /// <summary>
    /// True only when the current quality level index is exactly 1. Every other index, including
    /// higher ones, takes the reduced-effect paths.
    /// </summary>
    static public bool fullGraphics {
        get { return QualitySettings.GetQualityLevel() == 1; }
    }
    /// <summary>
    /// Shortcut to the global reader; the mesh getters test it and its world for null before
    /// borrowing meshes.
    /// </summary>
    static public Main reader {
        get { return Main.reader; }
    }


    /// <summary>
    /// Shader names passed to Shader.Find. m3shader_AddBillboard holds the same string as
    /// m3shader_Add, so the bullet material uses the same additive shader as the particle
    /// templates.
    /// </summary>
    public static string m3shader_StdParticle = "Particles/Standard Surface";
    public static string m3shader_Add = "UnMech3/Particles/Additive";
    public static string m3shader_AddBillboard = "UnMech3/Particles/Additive";

    /// <summary>
    /// Shared countdown for QuickMissileTrail lights. Since it is public, other code setting it to
    /// 0 makes the next full-graphics missile trail get a light.
    /// </summary>
    public static int missileLightLimiter = 0;
}
