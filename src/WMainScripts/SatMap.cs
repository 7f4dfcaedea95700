/*
 * Builds satellite map images for the UI from the map list in the game's reader archive.
 * LoadSatmaps first registers every map by name and then, for each one, makes a sprite and picks
 * an area index from its name prefix. It also places an image under a per-area parent
 * RectTransform inside one shared screen image. It ends with every area and the screen hidden, for
 * other code to show. ClearAll empties both static registries but leaves the created GameObjects
 * in place.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using Mech3DotNet.Reader.Structs;
using Mech3DotNet.Zbd;

public class SatMap {
    public int areaIndex;
    public enum SatMapType {
        Large,Small,
    }
    public SatMapType sizeType;
    public string name;
    public string bitmap;
    public Vector3 offset;
    public float mpp;
    public Sprite mapSprite;

    static Dictionary<int, RectTransform> _satmapParents;

    /// <summary>
    /// The null checks avoid creating the dictionaries just to clear them.
    /// </summary>
    public static void ClearAll() {
        if(_satmapParents != null) {
            _satmapParents.Clear();
        }
        if(_satMaps != null) {
            _satMaps.Clear();
        }
    }

    public static void LoadSatmaps() {
        // Reads the archive at the configured location plus "/reader.zbd"; Main.reader must
        // already be set.
        var allMaps = ReaderArchiveMw.Read(Main.reader.mech3ZbdLocation + "/reader.zbd").GetSatMaps();

        foreach (var v in allMaps) {
            var mech3SatMap = v;
            SatMap map = new SatMap();
            map.bitmap = mech3SatMap.bitmap;
            map.name = mech3SatMap.name;
            map.offset = new Vector3(mech3SatMap.offset.x, mech3SatMap.offset.y, mech3SatMap.offset.z);
            map.mpp = mech3SatMap.mpp;

            // Dictionary.Add throws on a repeated name. The catch then returns from the whole
            // method, so no sprites or UI are built in that call, including on a second call after
            // a load.
            try {
                satMaps.Add(map.name, map);
            }
            catch {
                Debug.Log("Satmap " + map.name + " already added");
                return;
            }
        }

        foreach (var v in SatMap.satMaps.Values) {
            //image
            var texture = ZTexture.GetTexture(MainUI.mainUI.manifestTextures, v.bitmap);
            texture.wrapMode = TextureWrapMode.Clamp;
            // The pivot (0,1) anchors the sprite at its top-left, and pixels per unit is 1/|mpp|:
            // with mpp 4, a 256-pixel texture spans 1024 units.
            v.mapSprite = Sprite.Create(texture, new Rect(
                0, 0, texture.width, texture.height), new Vector2(0, 1), 1.0f / Mathf.Abs(v.mpp));
            
           


                // Names without "_small" keep the default size type, Large.
                if (v.name.Contains("_small")) {
                    v.sizeType = SatMapType.Small;
                }
                // Names of two characters or fewer skip the switch and keep area index 0.
                if (v.name.Length >= 3) {
                    var contract = v.name.Substring(0, 2);
                    // The first two characters choose the area, so "c2…" gives 2, "t1…" gives 6
                    // and any other prefix gives 0.
                    switch (contract) {
                        case "c1":
                            v.areaIndex = 1; break;
                        case "c2":
                            v.areaIndex = 2; break;
                        case "c3":
                            v.areaIndex = 3; break;
                        case "c4":
                            var xSubstring = v.name.Substring(0, 4);
                            //special Neurath cases
                            if (xSubstring == "c4m4" || xSubstring == "c4m5" || xSubstring == "c4m6") {
                                v.areaIndex = 5; break;
                            }
                            v.areaIndex = 4; break;
                        case "t1":
                            v.areaIndex = 6; break;
                        default:
                            v.areaIndex = 0; break;
                    }
                }

            // The backdrop is created once, sized to the full UI, and every area parent hangs
            // beneath it.
            if (ui != null) {

                if (ui.satMapScreen == null) {
                    ui.satMapScreen = MainUI.CreateImageRect(ui.transform);
                    ui.satMapScreen.sprite = ui.sprite_scoreScreen;
                    ui.satMapScreen.type = Image.Type.Sliced;
                    MainUI.SetRectSize(ui.satMapScreen.rectTransform, MainUI.uiWidth, MainUI.uiHeight);
                }
                   
                var newImg = MainUI.CreateImageRect(ui.transform);
                newImg.rectTransform.pivot = new Vector2(0f, 1f);
                newImg.sprite = v.mapSprite;
                MainUI.SetRectSizeToSprite(newImg);
                // The map's x offset is negated and its z offset becomes the vertical UI position,
                // then the image is scaled by mpp.
                newImg.rectTransform.localPosition = new Vector3(-v.offset.x, v.offset.z, 0);
                newImg.rectTransform.localScale = Vector3.one * v.mpp;

                    RectTransform rectAreaTr = null;
                    // One parent per area index is created on first use and named "Area n", so all
                    // maps sharing an index sit under it.
                    satmapParents.TryGetValue(v.areaIndex, out rectAreaTr);
                    if (rectAreaTr == null) {
                        rectAreaTr = MainUI.CreateEmptyRect(ui.satMapScreen.transform);
                        rectAreaTr.localPosition = Vector3.zero;
                        
                    satmapParents.Add(v.areaIndex, rectAreaTr);
                        rectAreaTr.gameObject.name = "Area " + v.areaIndex;
                    }

                    newImg.rectTransform.SetParent(rectAreaTr);

                // Small maps are hidden individually, even when their area parent is later shown.
                if(v.sizeType == SatMapType.Small) {
                    newImg.rectTransform.gameObject.SetActive(false);
                }
            }
        }

        // All area parents and the backdrop end up inactive, whichever maps were loaded.
        foreach (var v in satmapParents.Values) {
            v.gameObject.SetActive(false);
        }
        ui.satMapScreen.gameObject.SetActive(false);
    }

    //Instance references
    public static Dictionary<int, RectTransform> satmapParents {
        get {
            if (_satmapParents == null) {
                _satmapParents = new Dictionary<int, RectTransform>();
            }
            return _satmapParents;
        }
    }

    static Dictionary<string, SatMap> _satMaps;
    /// <summary>
    /// Created on first access, like satmapParents.
    /// </summary>
    public static Dictionary<string, SatMap> satMaps {
        get {
            if (_satMaps == null) {
                _satMaps = new Dictionary<string, SatMap>();
            }
            return _satMaps;
        }
    }

    /// <summary>
    /// Shortcut to the single MainUI instance; null until that UI exists.
    /// </summary>
    public static MainUI ui {
        get {
            return MainUI.mainUI;
        }
    }
}
