/*
 * Builds and refreshes the mech lab's variant list, lance icons, overview statistics and per-frame
 * panel state inside MechLab, a nested partial class of MainUI. Variants are loaded once per
 * chassis into the static allVariants cache. Bundled resources are read first and marked
 * read-only, then JSON files under the persistent data folder. VarlistRefill turns one chassis's
 * cache entry into clickable rows. Clicking a row or a lance icon goes through
 * ResetVariantDiagram, which swaps the layout diagram, rebuilds the armor UI and schedules an
 * end-of-frame rebuild of the lance icons. OverviewText reads the current diagram's variant to
 * fill the stats, error, loadout and description texts, and Update shows or hides panels by page
 * every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class MainUI : MonoBehaviour
{	

    public partial class MechLab
    {
        /// <summary>
        /// Static cache shared by every MechLab instance, keyed by chassis and then by variant key.
        /// It is created on first access, so callers never see null. A chassis gets an inner
        /// dictionary only through ReadChassisVariants.
        /// </summary>
        static public Dictionary<Mech.Chassis, Dictionary<string, Variant>> allVariants {get{
            if(_allVariants == null)
            {
                _allVariants = new Dictionary<Mech.Chassis, Dictionary<string, Variant>>();
            }
            return _allVariants;
        }}

        /// <summary>
        /// While a diagram with a variant exists, the chassis comes from that variant and writes
        /// are ignored. Otherwise the property reads and writes _workingVoidChassis.
        /// </summary>
        public Mech.Chassis workingChassis
        {
            get
            {
                if(diagram != null && diagram.variant != null)
                {
                    return diagram.variant.chassis;
                }
                return _workingVoidChassis;
            }
            set
            {
                if(diagram != null && diagram.variant != null)
                {
                    return;
                }
                _workingVoidChassis = value;
            }
        }

        public static void  ReadAllVariants()
        {
            // Every integer value from Annihilator up to, but not including, Last is cast to a
            // chassis and loaded. An enum value outside that range is never read.
            for(int i = (int)Mech.Chassis.Annihilator; i < (int)Mech.Chassis.Last; i++)
            {
                // Cauldron is the one value inside the range that gets no variants read.
                if(i == (int)Mech.Chassis.Cauldron)
                {
                    continue;
                }
                ReadChassisVariants((Mech.Chassis)i);
            }
        }
        /// <summary>
        /// Loads bundled and saved variants for one chassis into allVariants. Bundled entries are
        /// loaded first, so they win any key clash with saved ones.
        /// </summary>
        public static void ReadChassisVariants(Mech.Chassis forChassis)
        {
            Dictionary<string, Variant> variants = null;
            allVariants.TryGetValue(forChassis, out variants);
            // Loading happens only when the chassis has no entry yet. Once an inner dictionary
            // exists, later calls return at once, so files added after the first load are not
            // picked up here.
            if(variants == null)
            {
                // The empty dictionary is registered before any file is read. A chassis whose
                // folders hold nothing parsable therefore still ends up with an entry, which may
                // be empty.
                allVariants.Add(forChassis, new Dictionary<string, Variant>());
                variants = allVariants[forChassis];

                //read from resources
                TextAsset[] taCol = Resources.LoadAll<TextAsset>("Variants/" + forChassis.ToString());
                // Bundled variants come from the Resources folder Variants/<chassis name>. Parse
                // failures are swallowed, which leaves v null, so that asset is skipped.
                foreach(TextAsset ta in taCol)
                {
                    VariantMini v = null;
                    try
                    {
                        //NOTE: VariantMini because we need to ignore readOnly variable, or won't be applied
                        v = JsonUtility.FromJson<VariantMini>(ta.text);
                    }
                    catch
                    {}
                    if(v != null)
                    {
                        //empty variant name? get name from file name
                        if(v.name == null || v.name == "")
                        {
                            v.name = System.IO.Path.GetFileNameWithoutExtension(ta.name);
                        }
                        // For bundled variants, both the stored name and the dictionary key are
                        // the asset name, replacing any name from the JSON. readOnly is forced on
                        // after parsing.
                        Variant hm = (Variant)v;
                        hm.name = ta.name;
                        hm.readOnly = true;

                        // A key already present keeps its first variant, and a later asset with
                        // the same name is dropped.
                        Variant t = null;
                        variants.TryGetValue(ta.name, out t);
                        if(t == null)
                        {
                            variants.Add(ta.name, hm);
                        }
                    }
                    // The asset is unloaded whether or not it parsed, because only the converted
                    // Variant is kept.
                    Resources.UnloadAsset(ta);
                }
                //read from savestorage
                {
                    // Saved variants live in <persistentDataPath>/variants/<chassis name>. The
                    // folder is created when missing so GetFiles does not fail, and every file in
                    // it is tried regardless of extension.
                    string path = Application.persistentDataPath + "/variants/" + forChassis.ToString();
                    if(!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    string[] files = System.IO.Directory.GetFiles(path);
                    foreach(string file in files)
                    {
                        VariantMini v = null;
                        try
                        {
                            v = JsonUtility.FromJson<VariantMini>(System.IO.File.ReadAllText(file));
                        }
                        catch
                        {}
                        // Saved variants are keyed by their JSON name, or by the file name when
                        // that is empty, and are not marked readOnly. A saved variant whose key
                        // matches a bundled asset name is ignored, because the bundled one was
                        // added first.
                        if(v != null)
                        {
                            //empty variant name? get name from file name
                            if(v.name == null || v.name == "")
                            {
                                v.name = System.IO.Path.GetFileNameWithoutExtension(file);
                            }

                            Variant t = null;
                            variants.TryGetValue(v.name, out t);
                            if(t==null)
                            {
                                variants.Add(v.name, v);
                                // The stored name drops anything Path treats as an extension,
                                // while the key keeps the full string. For example, a name
                                // "Hunter.v2" is keyed as "Hunter.v2" but its name becomes
                                // "Hunter".
                                variants[v.name].name = System.IO.Path.GetFileNameWithoutExtension(v.name);
                            }
                        }
                    }
                }
            }
        }  
        /// <summary>
        /// Rebuilds the variant list for one chassis. It clears varContent, makes sure the chassis
        /// is loaded, then adds one button per cached variant. Each button loads its variant into
        /// the diagram and into the current lance slot.
        /// </summary>
        void VarlistRefill(Mech.Chassis forChassis)
        {
            var fontItem = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "lab_large_green");

            // Children are destroyed from the last index down, so removing one does not shift the
            // indices still to visit.
            for (var i = varContent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(varContent.transform.GetChild(i).gameObject);
            }

            ReadChassisVariants(forChassis);
            // ReadChassisVariants always leaves an entry for the chassis, so variants is not null
            // here.
            Dictionary<string, Variant> variants = null;
            allVariants.TryGetValue(forChassis, out variants);

            // A chassis with no variants gets a fresh variant named "Empty", so the list always
            // has at least one row. It is added only to the static cache, where it stays for later
            // calls. The folder is also created if it is missing.
            if(variants.Count <= 0)
            {
                Variant tv = new Variant(forChassis, true);
                string path = Application.persistentDataPath + "/variants/" + forChassis.ToString();
                if(!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                string thisFile = path + "/" + "Empty" + ".json";
                tv.name = "Empty";
                variants.Add(tv.name, tv);
            }
            if(variants.Count > 0)
            {
                foreach(KeyValuePair<string, Variant> kvp in variants)
                {
                    // The row label is the key with any extension removed, so keys containing a
                    // dot are shortened the same way as names in ReadChassisVariants.
                    string thisName = System.IO.Path.GetFileNameWithoutExtension(kvp.Key);
                    //entries
                    Image entry = CreateImageRect(varContent.rectTransform);	
                    entry.sprite = mainUI.mLabContainer4;
                    MechLabLitItem lit = entry.gameObject.AddComponent<MechLabLitItem>();

                    //left click load
                    lit.litItemType = MechLabLitItem.LitItemType.Variant;
                    // myRef lets MechLabLitItem reach the variant behind this row.
                    lit.myRef = kvp.Value;

                    RectTransform entryR = entry.rectTransform;

                    HorizontalLayoutGroup h = entryR.gameObject.AddComponent<HorizontalLayoutGroup>();
                    h.childForceExpandHeight = false;
                    h.childForceExpandWidth = false;
                    h.childControlHeight = true;
                    h.childControlWidth = true;
                    h.childAlignment = TextAnchor.MiddleCenter;

                    LayoutElement l = entryR.gameObject.AddComponent<LayoutElement>();
                    // Each row is a horizontal layout 32 high. The label takes its preferred
                    // width, and the filler added below takes the rest with flexibleWidth 1,
                    // keeping the label at the row's start.
                    l.preferredHeight = 32;

                    Text varText; 
                    varText  = CreateTextRect(fontItem, entryR);
                    varText.gameObject.AddComponent<LayoutElement>();

                    varText.text = thisName;
                    entry.gameObject.AddComponent<Button>().onClick.AddListener(delegate 
                    {
                        ResetVariantDiagram(kvp.Value);
                        Main.variantSelection[editingIndex] = kvp.Value;
                    });

                    var filler = CreateImageRect(entryR);
                    filler.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1;

                    // Each new row is moved to the top, so the visible order is the reverse of the
                    // dictionary's enumeration order.
                    entry.rectTransform.SetAsFirstSibling();
                }
            }
        }
        /// <summary>
        /// Instantiates the party selector prefab under mid, centred horizontally at height
        /// uiHeight/2. It then clones the selector's first child once per lance slot in
        /// Main.variantSelection. The slot at editingIndex gets the yellow icon and the rest get
        /// green.
        /// </summary>
        void LanceIconsCreate()
        {
            
            partySel = GameObject.Instantiate(MainUI.mainUI.prefabs[(int)MainUI.PrefabTypes.PartySelector]).GetComponent<RectTransform>();
            partySel.SetParent(mid.rectTransform, false);
            partySel.localPosition = new Vector3(0, MainUI.uiHeight / 2, 0);
            GameObject iconProto = partySel.transform.GetChild(0).gameObject;
            // The first child acts as a template: it is hidden, cloned as a sibling, and destroyed
            // after the loop so only the clones remain.
            iconProto.SetActive(false);

            int incr = 0;
            foreach(Variant lv in Main.variantSelection)
            {
                GameObject newEntry = GameObject.Instantiate(iconProto);
                newEntry.transform.SetParent(iconProto.transform.parent, false);
                //图标
                newEntry.SetActive(true);
                
                var image = newEntry.GetComponent<ZImageReplacer>();

                if(editingIndex == incr)
                {
                    image.replaceWith = MainUI.MechIcon_Yellow(lv.chassis);              //选中
                }
                else
                {
                    image.replaceWith = MainUI.MechIcon_Green(lv.chassis);
                }

                //click to change
                int thisEdIndex = incr; //because capture stuff
                Button iconButton = newEntry.AddComponent<Button>();
                // A click shows the slot chassis's model, refills the variant list and loads the
                // slot's variant. ResetVariantDiagram only schedules the icon rebuild for the end
                // of the frame. editingIndex is therefore already updated when the icons are
                // rebuilt, and the clicked icon comes back yellow.
                iconButton.onClick.AddListener(delegate
                {
                    MechVisualUpdate(lv.chassis);
                    VarlistRefill(lv.chassis);
                    ResetVariantDiagram(lv);
                    editingIndex = thisEdIndex;
                });
           
                // Pressed, selected and highlighted states all swap to the yellow icon, so
                // hovering or pressing looks like the selected slot.
                iconButton.transition = Selectable.Transition.SpriteSwap;
                SpriteState iconSprites = new SpriteState();
                
                iconSprites.pressedSprite = mainUI.cachedSprites.GetByName(MainUI.MechIcon_Yellow(lv.chassis));
                iconSprites.selectedSprite = iconSprites.pressedSprite;
                iconSprites.highlightedSprite = iconSprites.pressedSprite;

                iconButton.spriteState = iconSprites;
                incr++;
            }
            UnityEngine.Object.Destroy(iconProto);
        }
        void LanceIconsUpdate()
        {
            // The flag stays set until the coroutine finishes, so several calls in one frame start
            // only one rebuild.
            if(_updatingLanceIcons == false)
            {
                _updatingLanceIcons = true;
                main.StartCoroutine(LanceIconsUpdateC());
            }
        }
        IEnumerator LanceIconsUpdateC()
        {
            // The rebuild waits for the end of the frame, so the click handler that triggered it
            // has finished, including its editingIndex assignment, before the selector holding
            // that button is destroyed.
            yield return new WaitForEndOfFrame();
            if(partySel != null)
            {
                Destroy(partySel.gameObject);
                partySel = null;
            }
            LanceIconsCreate();
            _updatingLanceIcons = false;
        }

        /// <summary>
        /// If no diagram exists, nothing is rebuilt. A different variant destroys the old diagram
        /// and records v in Main.lastMechlabVariant; when v is also non-null, a new diagram and
        /// armor UI are built. Passing the current variant only refreshes the caption and schedules
        /// the icon rebuild.
        /// </summary>
        public void  ResetVariantDiagram(Variant v)
        {
            //lazy error check
            if(diagram != null)
            {
                if(v != diagram.variant)
                {
                    diagram.Destroy();
                    Main.lastMechlabVariant = v;
                    if(v != null)
                    {                    
                        diagram = new MechlabLayoutDiagram(v);
                        ArmorUI_Reset();
                    }
                }
            }
            TopLeftInfoUpdate();

            //icons
            LanceIconsUpdate();
            
        }
        /// <summary>
        /// Writes "&lt;chassis&gt;: &lt;variant name&gt;" into topLeftInfo's second child. For
        /// example, chassis Annihilator with a variant named Stock gives "Annihilator: Stock".
        /// </summary>
        internal void TopLeftInfoUpdate()
        {
            topLeftInfo.GetChild(1).GetComponent<Text>().text = diagram.variant.chassis.ToString() + ": " + diagram.variant.name;
        }
        /// <summary>
        /// Instance shortcut to the static Main.reader.
        /// </summary>
        public Main reader
        {
            get
            {
                return Main.reader;
            }
        }
        /// <summary>
        /// Hides every stockpile row that has a blueprint. Rows with a null blueprint keep their
        /// current state, and nothing happens before stockpileUI exists.
        /// </summary>
        public void  HideAllStockpileItems()
        {
            if(stockpileUI != null)
            {
                foreach(CriticalLabItem item in stockpileUI.items)
                {
                    if(item.blueprint!=null)
                    {
                        item.main.gameObject.SetActive(false);
                    }
                }   
            }
        }

        public void   Sound_Select()
        {
            UISoundPlayback(UIaudio, mechlab_select.clip , 1);
        }
        public void   Sound_Rollover()
        {
            UISoundPlayback(UIaudio, mechlab_rollover.clip, 1);
        }
        public void   Sound_Move()
        {
            UISoundPlayback(UIaudio, mechlab_move.clip, 1);
        }
        public void   Sound_RolloverTick()
        {
            // The tick plays only when UIaudio is idle, so rapid rollovers do not restart it on
            // every event.
            if(UIaudio.isPlaying == false)
            {
                UISoundPlayback(UIaudio, mechlab_rolloverTick.clip, 1);
            }
        }
        /// <summary>
        /// Replaces the displayed 3D model. Any old model is destroyed, the new one is looked up by
        /// the chassis enum name and placed at the origin of mechPoseStage, where Update spins it.
        /// </summary>
        void   MechVisualUpdate(Mech.Chassis chas)
        {
            if(mechVisual!=null)
            {
                UnityEngine.Object.Destroy(mechVisual);
            }
            mechVisual = Mech.MechModel(chas.ToString());
            mechVisual.transform.SetParent(mechPoseStage.transform);
            mechVisual.transform.localPosition = Vector3.zero;
        }

        #region armor UI
        //-------------------------------------------------------------------

        public void   ArmorUI_Reset()
        {
            // The armor panel is rebuilt from scratch under mid with an identity local transform.
            // diagram must already be set, because it is handed to labVariant.
            if(armorUI != null)
            {
                UnityEngine.Object.Destroy(armorUI.gameObject);
                armorUI = null;
            }
            armorUI = MechlabArmorUI.Create();
            armorUI.transform.SetParent(mid.rectTransform);
            armorUI.transform.localPosition = Vector3.zero;
            armorUI.transform.localRotation = Quaternion.identity;
            armorUI.transform.localScale = Vector3.one;

            armorUI.labVariant = diagram; //this updates it

            // panelAverageTallest is a static field set once from uiHeight at 70%, for example
            // 1080 gives 756. Later changes to uiHeight do not change it.
            armorUI.main.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, MechLab.panelAverageTallest);
        }
        #endregion

        #region RED
        //--------------------------------------------------------------
        public static float  panelAverageTallest = uiHeight * 0.7f;
        #endregion
        //---------------------------------------------------------
        #region ItemStockpileUI
        //---------------------------------------------------------
        public partial class ItemStockpileUI
        {
            public Image main;
            public Image listColumnLabels;
            public Image tabs;

            public Image vault;
            
            public ScrollRect vanilla;
            public Image      vanContent;
            public MechLab mechLab;

            /// <summary>
            /// The list is created on first access, so callers such as HideAllStockpileItems can
            /// iterate without a null check.
            /// </summary>
            public List<CriticalLabItem> items
            {get{
                if(_items == null)
                {
                    _items = new List<CriticalLabItem>();
                }
                return _items;
            }}

            List<CriticalLabItem> _items;
            CriticalBlueprint.Tech lastTekSort;
            
            CriticalBlueprint.Filter _filters;

        }
        //---------------------------------------------------------
        #endregion
        //--------------------------------------------------------------
        #region MechlabLayoutDiagram -> see MLD.cs
        //--------------------------------------------------------------
        internal void   OverviewText()
        {
            // Fills four texts from the current diagram's variant: mainStats, errorStats,
            // loadoutStats and loadoutDescription. availableWeight is tonnage minus used weight;
            // for example, 50 tons with 52.5 used gives -2.5.
            float usedWeight = diagram.variant.usedWeight;
            float availableWeight = diagram.variant.tonnage - usedWeight;
            //mainal--------------------------------------
            string s = "Mech tonnage: " + diagram.variant.tonnage + " Tons";
            // The weight breakdown appears only when the page is not Overview.
            if(page != Page.Overview)
            {
                bool doneEngine = false;
                bool doneArmor = false;
                foreach (Critical item in diagram.variant.criticals)
                {
                    switch(item.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.ModularInternal:
                        // doneEngine is set by both the engine case and the internals case. Once
                        // either line is written, later ModularInternal items are skipped, and
                        // continue moves straight to the next critical.
                        if(doneEngine)continue; //just in case
                        s += "\nInternals weight: " + item.weight + " Tons";
                        doneEngine = true;
                        break;
                        
                        case CriticalBlueprint.SpecificType.Engine:
                        s += "\nEngine weight: " + item.weight + " Tons";
                        doneEngine = true;
                        break;

                        case CriticalBlueprint.SpecificType.ModularArmor:
                        if(doneArmor)continue; //just in case
                        // Armor weight comes from the variant's armorTons rather than from the
                        // item. It is written once however many ModularArmor items exist.
                        s += "\nArmor weight: " + diagram.variant.armorTons + " Tons";
                        doneArmor = true;
                        break;
                    }
                    
                }
            }

            // Zero counts as fitting. A negative value turns mainStats red and is shown as a
            // positive figure, so -2.5 becomes "Overweight: 2.5 Tons".
            if(availableWeight >= 0)
            {
                mainStats.color = Color.white;
                s += "\nAvailable weight: " + availableWeight + " Tons";
            }
            else
            {
                mainStats.color = Color.red;
                s += "\nOverweight: " + Mathf.Abs(availableWeight) + " Tons";
            }
            // The free-criticals line is left out when the count is negative or the criticals are
            // flagged irregular.
            if(diagram.variant.freeCriticalSpace >= 0 && diagram.variant.irregularCriticals != true)
            {
                s += "\n" +  diagram.variant.freeCriticalSpace + " criticals free";
            }

            mainStats.text = s;

            //err
            //--------------------------------------
            string serr = null;

            // serr starts null, and C# concatenation treats null as empty. Without an overflow
            // message, the first missing-part message therefore begins with a newline. With no
            // problems at all, errorStats.text is assigned null.
            if(diagram.variant.irregularCriticals)
            {
                serr = "Item overflow: check criticals";
            }

            if(diagram.variant.lifeSupport == null)
            {
                serr += "\nLife support not installed";
            }

            if(diagram.variant.cockpit == null)
            {
                serr += "\nCockpit not installed";
            }

            if(diagram.variant.sensors == null)
            {
                serr += "\nSensors not installed";
            }

            if(diagram.variant.engine == null)
            {
                serr += "\nEngine not installed";
            }
            if(diagram.variant.gyro == null)
            {
                serr += "\nGyro not installed";
            }

            errorStats.text = serr;
            
            //loadout--------------SPECIAL: also adds up tonnage
            string s2 = "";
            
            string others = null;
            
            Critical heatSink = null;
            Critical internals = null;
            Critical armor = null;
            Critical caseCrit = null;
            float coolDissTemp = 0;
            int hsCount = 0;
            int coolantPods = 0;
            int jumpjets = 0;
            bool weps = false;
            bool doAmcFcs = false;

            // The ammo tally is cleared before each pass, so counts from an earlier call do not
            // carry over.
            tempAmmoDisplayDict.Clear();
            foreach(Critical c in diagram.variant.criticals)
            {
                // Only functional criticals count toward the loadout summary.
                if(c.functional)
                {
                    switch(c.blueprint.specificType)
                    {
                        case CriticalBlueprint.SpecificType.HeatSink:
                        if(heatSink == null)
                        {
                            heatSink = c;
                        }
                        // Dissipation adds the absolute customFloat2 of every heat sink, while the
                        // label uses the first sink's blueprint name. For example, three sinks
                        // with customFloat2 of 2 give "6 points of heat dissipation using 3
                        // <name>s".
                        coolDissTemp += Mathf.Abs(c.blueprint.customFloat2);
                        hsCount++;
                        break;

                        case CriticalBlueprint.SpecificType.Special:
                        coolantPods++;
                        break;

                        case CriticalBlueprint.SpecificType.JumpJet:
                        jumpjets++;
                        break;

                        case CriticalBlueprint.SpecificType.Engine:
                        others += "\n" + c.engineRate + " " + c.blueprint.name;
                        // Speed is rounded to one decimal by scaling: 64.83 becomes 648.3, rounds
                        // to 648, and divides back to 64.8.
                        others += ", " + (Mathf.Round(Mech.RunSpeed(c.engineRate, diagram.variant.tonnage) * 10f) / 10) + " Kph";
                        break;

                        case CriticalBlueprint.SpecificType.ArtemisFCS:
                        // ArtemisFCS is listed once however many are fitted.
                        if(doAmcFcs == false)
                        {
                            others += "\n" + c.blueprint.name;
                            doAmcFcs = true;
                        }
                        break;
                        
                        case CriticalBlueprint.SpecificType.TargetingComputer:
                        case CriticalBlueprint.SpecificType.BAP:
                        case CriticalBlueprint.SpecificType.ECM:
                        case CriticalBlueprint.SpecificType.C3Master:
                        case CriticalBlueprint.SpecificType.C3Slave:
                        case CriticalBlueprint.SpecificType.MASC:
                        case CriticalBlueprint.SpecificType.AMS:
                        case CriticalBlueprint.SpecificType.TAG:
                        others += "\n" + c.blueprint.name;
                        break;

                        case CriticalBlueprint.SpecificType.ModularInternal:
                        if(internals==null)
                        {
                            internals = c;
                        }
                        break;

                        case CriticalBlueprint.SpecificType.ModularArmor:
                        if(armor==null)
                        {
                            armor = c;
                        }
                        break;
                        
                        case CriticalBlueprint.SpecificType.CASE:
                        if(caseCrit==null)
                        {
                            caseCrit = c;
                        }
                        break;
                    }
                    // Weapon lines are handled apart from the switch above. The first weapon adds
                    // a "Weapons:" header, and each weapon then gets a location code, a tab and
                    // its name. Parts not in the inner switch get no code.
                    if(c.blueprint.mechlabItemType == ItemDisplayType.Weapon)
                    {
                        if(weps == false)
                        {
                            weps = true;
                            s2 += "\nWeapons:";
                        }
                        s2 += "\n";
                        switch(c.mechPart)
                        {
                            case Critical.MechPart.Head:
                            s2 += "H  ";
                            break;
                            case Critical.MechPart.TorsoC:
                            s2 += "CT";
                            break;
                            case Critical.MechPart.TorsoL:
                            s2 += "LT ";
                            break;
                            case Critical.MechPart.TorsoR:
                            s2 += "RT";
                            break;
                            case Critical.MechPart.ArmL:
                            s2 += "LA";
                            break;
                            case Critical.MechPart.ArmR:
                            s2 += "RA";
                            break;
                            case Critical.MechPart.LegL:
                            s2 += "LL";
                            break;
                            case Critical.MechPart.LegR:
                            s2 += "RL";
                            break;
                        }
                        s2 += "\t";
                        s2 += c.blueprint.name;
                        // Ammo bins are counted only for weapons with usingAmmo set. Each bin adds
                        // 1 to the count for its blueprint.
                        if(c.usingAmmo!=null)
                        {
                            if(c.ammoBins!=null)
                            {
                                foreach(Critical a in c.ammoBins)
                                {
                                    if(tempAmmoDisplayDict.ContainsKey(a.blueprint))
                                    {
                                        tempAmmoDisplayDict[a.blueprint]++;
                                    }
                                    else
                                    {
                                        tempAmmoDisplayDict.Add(a.blueprint, 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if(tempAmmoDisplayDict.Values.Count>0)
            {
                s2 += "\n\t\t--";
                foreach(KeyValuePair<CriticalBlueprint, int> kvp in tempAmmoDisplayDict)
                {
                    // Each ammo type shows its bin count with a "t" suffix, and count times
                    // customInt4 as rounds. For example, 2 bins with customInt4 of 100 give "2t",
                    // "200 rounds".
                    s2 += "\n" + kvp.Value + "t \t" + kvp.Key.name + ", " + (kvp.Value * kvp.Key.customInt4) + " rounds";
                }
            }
            if(weps == false)
            {
                s2 += "\nNo weapons installed";
            }
            if(internals != null)
            {
                s2 += ("\n\n" + internals.blueprint.name + " structure (" +internals.weight+" Ton)");
            }
            else
            {
                s2 += ("\n\n" + "NO INTERNALS");
            }
            // When internals were found, the armor line follows directly on the next line.
            // Otherwise it comes after a blank line below "NO INTERNALS".
            if(armor != null)
            {
                if(internals != null)
                {
                    s2 += "\n";
                }
                else
                {
                    s2 += "\n\n";
                }
                
                s2 += ("Armor: " + armor.blueprint.name + " (" + diagram.variant.armorTons + " Ton)");
            }

            s2 += ("\n");
            if(heatSink!=null)
            {
                s2 += ("\n" + coolDissTemp + " points of heat dissipation using ");
                s2 += (hsCount + " " + heatSink.blueprint.name);
                // A plural "s" is added only when more than one heat sink counts.
                if(hsCount>1)
                {
                    s2 += "s";
                }
            }
            else
            {
                s2 += ("\nNo heat management.");
            }
            if(coolantPods > 0)
            {
                s2 += ("\n" + coolantPods + " coolant pods.");
            }
            if(jumpjets > 0)
            {
                s2 += ("\n" + jumpjets + " jumpjets.");
            }
            if(others!=null)
            {
                // Each entry in others already starts with a newline, so this extra one leaves a
                // blank line before the engine and equipment list.
                s2 += ("\n" + others);
            }
            if(caseCrit != null)
            {
                s2 += ("\n");
                s2 += (caseCrit.blueprint.name + " installed.");
            }
            loadoutStats.text = s2 + "\n\n";
            // A null or empty description falls back to a fixed message.
            if(diagram.variant.description == null || diagram.variant.description == "")
            {
                loadoutDescription.text = "No description available.";
            }
            else
            {
                loadoutDescription.text = diagram.variant.description;
            }
        }
        /// <summary>
        /// Scratch map from ammo blueprint to bin count, used by OverviewText. It is created on
        /// first use and reused between calls.
        /// </summary>
        Dictionary<CriticalBlueprint, int> tempAmmoDisplayDict
        {
            get
            {
                if(_tempAmmoDisplayDict == null)
                {
                    _tempAmmoDisplayDict = new Dictionary<CriticalBlueprint, int>();
                }
                return _tempAmmoDisplayDict;
            }
        }
        /// <summary>
        /// Per-frame refresh. diagram, stockpileUI, armorUI and mechVisual must all be set before
        /// this runs.
        /// </summary>
        public void   Update()
        {
            diagram.Update();
            stockpileUI.Update();

            switch(page)
            {
                // The variants, chassis and loadout panels are visible only on the Overview page.
                case Page.Overview:
                variantsPanel.gameObject.SetActive(true);
                chassisPanel.gameObject.SetActive(true);
                loadoutPanel.gameObject.SetActive(true);
                break;

                default:
                variantsPanel.gameObject.SetActive(false);
                chassisPanel.gameObject.SetActive(false);
                loadoutPanel.gameObject.SetActive(false);
                break;
            }
            
            ((armorUI.transform as RectTransform)).localPosition = Vector3.zero;

            // The armor panel shows only in Armor display mode when the page is not Overview.
            // SetActive is called only when the state actually changes.
            bool showArmor = displayType == ItemDisplayType.Armor && page != Page.Overview;
             if(showArmor != armorUI.gameObject.activeInHierarchy)
             {
                 armorUI.gameObject.SetActive(showArmor);
             }
            // The mech image is pinned every frame at one eighth of uiHeight above its parent's
            // origin.
            mechImg.transform.localPosition = new Vector3(0, uiHeight * 0.125f);

            // Spins the model about its own Y axis at 45 degrees per second in the negative
            // direction. Scaling by deltaTime keeps the speed independent of frame rate.
            mechVisual.transform.Rotate(0, -45 * Time.deltaTime, 0, Space.Self);

        }

        #endregion
        //--------------------------------------------------------------
        #region functions for UI setup
        //--------------------------------------------------------------
        public static Image ColumnLabels(Image main, string lblFont = "wepstring_green")
        {
            //----------------
            Image stockpileColumnLabels = CreateImageRect(main.rectTransform);
            // Builds a transparent header row under main with five labels named Item, Tech, Qty,
            // Tons and Crit. Each label's text is copied from its object name so the two always
            // match. The row is 24 high, with 24 of padding on the left and right.
            stockpileColumnLabels.color = Color.clear;

            LayoutElement ltop = stockpileColumnLabels.gameObject.AddComponent<LayoutElement>();
            ltop.flexibleHeight = 0;
            ltop.preferredHeight = 24;
            HorizontalLayoutGroup tophlg = stockpileColumnLabels.gameObject.AddComponent<HorizontalLayoutGroup>();
            tophlg.childForceExpandWidth = false;
            tophlg.padding.left = 24;
            tophlg.padding.right = 24;

            //----------------
            var fontWeapon = MainUI.ZFont.GetByName(MainUI.mainUI.fonts, lblFont);
            Text colItem;
            Text colTech;
            Text colCount;
            Text colWeight;
            Text colSlots;
            
            // Item is the one flexible column and takes the remaining width. The other four are
            // fixed at 32 wide and right-aligned, so their values line up under the headers.
            float textW = 32; 
            colItem  = CreateTextRect(fontWeapon, stockpileColumnLabels.rectTransform);
            colItem.gameObject.name = "Item";
            colItem.text = colItem.gameObject.name;
            colItem.alignment = TextAnchor.MiddleLeft;
            LayoutElement _ce2i = colItem.gameObject.AddComponent<LayoutElement>();
            _ce2i.flexibleWidth = 1;
            colTech  = CreateTextRect(fontWeapon, stockpileColumnLabels.rectTransform);
            colTech.gameObject.name = "Tech";
            colTech.text = colTech.gameObject.name;
            colTech.alignment = TextAnchor.MiddleRight;
            LayoutElement _ce3i = colTech.gameObject.AddComponent<LayoutElement>();
            _ce3i.flexibleWidth = 0;
            _ce3i.preferredWidth = textW;
            colCount  = CreateTextRect(fontWeapon, stockpileColumnLabels.rectTransform);
            colCount.gameObject.name = "Qty";
            colCount.text = colCount.gameObject.name;
            colCount.alignment = TextAnchor.MiddleRight;
            LayoutElement _ce4i = colCount.gameObject.AddComponent<LayoutElement>();
            _ce4i.flexibleWidth = 0;
            _ce4i.preferredWidth = textW;
            colWeight  = CreateTextRect(fontWeapon, stockpileColumnLabels.rectTransform);
            colWeight.gameObject.name = "Tons";
            colWeight.text = colWeight.gameObject.name;
            colWeight.alignment = TextAnchor.MiddleRight;
            LayoutElement _ce5i = colWeight.gameObject.AddComponent<LayoutElement>();
            _ce5i.flexibleWidth = 0;
            _ce5i.preferredWidth = textW;
            colSlots  = CreateTextRect(fontWeapon, stockpileColumnLabels.rectTransform);
            colSlots.gameObject.name = "Crit";
            colSlots.text = colSlots.gameObject.name;
            colSlots.alignment = TextAnchor.MiddleRight;
            LayoutElement _ce6i = colSlots.gameObject.AddComponent<LayoutElement>();
            _ce6i.flexibleWidth = 0;
            _ce6i.preferredWidth = textW;
            //----------------
            return stockpileColumnLabels;
        }
        #endregion
    }
}
