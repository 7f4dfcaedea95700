/*
 * Builds and drives two mech lab panels: a stockpile list of stored components with clickable
 * filter tabs and sortable column headers, and a diagram of the components installed in one
 * variant, grouped by body part. ItemStockpileUI creates one CriticalLabItem per entry in
 * Main.vault.stockpile. Its filters setter shows or hides those items and hides ammo that no
 * weapon in the mech lab diagram's variant can fire. Filter tab clicks compute a new flag set and
 * assign it through that setter, which also sets the mech lab's display type. MechlabLayoutDiagram
 * builds part containers and fills them through ArrangeCriticals. Both panels hide while the mech
 * lab is on the Overview page and otherwise update their items on each Update call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public partial class MainUI : MonoBehaviour {

    public partial class MechLab
    {
        public partial class ItemStockpileUI
        {
            /// <summary>
            /// Current set of stockpile filter flags, combined with bitwise OR. Assigning a
            /// different value recomputes which stockpile items are visible; assigning the current
            /// value does nothing.
            /// </summary>
            public CriticalBlueprint.Filter filters
            {
                get
                {
                    return _filters;
                }
                set
                {
                    if (value != _filters)
                    {
                        foreach (CriticalLabItem item in items)
                        {
                            CriticalBlueprint blueprint = item.blueprint;
                            if (blueprint != null)
                            {
                                // An Armor bit replaces the whole set with Armor alone, so
                                // Energy|Armor becomes Armor. The collapse and the display type
                                // change happen only inside this loop, so with no item holding a
                                // blueprint the value is stored unchanged and displayType keeps
                                // its old value.
                                if ((value & CriticalBlueprint.Filter.Armor) != 0)
                                {
                                    value = CriticalBlueprint.Filter.Armor;
                                    mechLab.displayType = ItemDisplayType.Armor;
                                }
                                else
                                {
                                    mechLab.displayType = ItemDisplayType.Weapon;
                                }

                                // An item passes only when every bit of its blueprint filter lies
                                // inside the new set and the filter is not None. With value
                                // Energy|Ballistic, a Ballistic item passes because
                                // Ballistic|value equals value; a Missile item fails.
                                if ((blueprint.filter | value) == value && blueprint.filter != CriticalBlueprint.Filter.None)
                                {
                                    bool isAmmo = false;
                                    bool isUsed = true;
                                    CriticalBlueprint.SpecificType type = item.blueprint.specificType;
                                    // Ammo of these four types stays hidden unless a weapon
                                    // installed in the diagram's variant lists this exact
                                    // blueprint among the ammo it uses. Every other item that
                                    // passed the filter test is shown.
                                    if (type == CriticalBlueprint.SpecificType.BallisticAmmo
                                        || type == CriticalBlueprint.SpecificType.MissileAmmo
                                        || type == CriticalBlueprint.SpecificType.MissilePolyAmmo
                                        || type == CriticalBlueprint.SpecificType.PlasmaAmmo)
                                    {
                                        isAmmo = true;
                                        isUsed = false;
                                        foreach (Critical installed in mechLab.diagram.variant.criticals)
                                        {
                                            if (installed.blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon
                                                && installed.blueprint.canSometimesUseAmmo
                                                && installed.blueprint.ammoTypesUsed != null)
                                            {
                                                foreach (CriticalBlueprint ammo in installed.blueprint.ammoTypesUsed)
                                                {
                                                    if (ammo == item.blueprint)
                                                    {
                                                        isUsed = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            // Stops scanning installed criticals as soon as one
                                            // weapon using this ammo is found.
                                            if (isUsed)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    item.main.gameObject.SetActive(!isAmmo || isUsed);
                                }
                                else
                                {
                                    item.main.gameObject.SetActive(false);
                                }
                            }
                        }
                        // Stored after the loop, so later clicks compare against the collapsed
                        // Armor-only value rather than the requested one.
                        _filters = value;
                    }
                }
            }

            /// <summary>
            /// Height in UI units of one critical slot in a stockpile tab. A tab needing n slots is
            /// n*itemSize plus (n-1)*itemSpacing tall.
            /// </summary>
            public float itemSize = 16f;
            public float itemSpacing = 2f;

            /// <summary>
            /// Builds the stockpile panel under the mech lab's right panel: a filter tab grid,
            /// column labels with sort buttons, and a scroll list with one item per vault stockpile
            /// entry. With a null mech lab nothing is built.
            /// </summary>
            public ItemStockpileUI(MechLab ml)
            {
                if (ml != null)
                {
                    mechLab = ml;
                    // The panel is 70% of the UI height and 90% of a third of the UI width. Its
                    // top-right pivot, placed at y = height/2, puts the top edge half its height
                    // above the parent's origin, which centers it vertically.
                    float height = uiHeight * 0.7f;
                    float width = uiWidth / 3f * 0.9f;

                    main = CreateImageRect(mechLab.right.transform);
                    SetRectSize(main.rectTransform, width, height);
                    main.rectTransform.pivot = new Vector2(1f, 1f);
                    main.rectTransform.localPosition = new Vector3(0f, height / 2f, 0f);
                    main.color = Color.clear;
                    main.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;

                    RectTransform filterGrid = CreateEmptyRect(main.rectTransform);
                    GridLayoutGroup gridLayout = filterGrid.gameObject.AddComponent<GridLayoutGroup>();
                    // Four equal columns fit between 24-unit side paddings; a width of 576 gives
                    // cells (576-48)/4 = 132 wide. The twelve tabs below therefore fill three
                    // rows, with text aligned left, center, center, right across each row.
                    int padding = 24;
                    gridLayout.cellSize = new Vector2((width - padding * 2f) / 4f, 16f);
                    gridLayout.padding.left = padding;
                    gridLayout.padding.right = padding;

                    ZFont smallYellow = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");
                    // The three ammo tabs show this label instead of their enum name, but each
                    // still filters on its own flag.
                    string ammoLabel = "Ammo";
                    CreateFilterTab(CriticalBlueprint.Filter.Energy, smallYellow, filterGrid, null, TextAnchor.MiddleLeft);
                    CreateFilterTab(CriticalBlueprint.Filter.Ballistic, smallYellow, filterGrid, null, TextAnchor.MiddleCenter);
                    CreateFilterTab(CriticalBlueprint.Filter.Missile, smallYellow, filterGrid, null, TextAnchor.MiddleCenter);
                    CreateFilterTab(CriticalBlueprint.Filter.Plasma, smallYellow, filterGrid, null, TextAnchor.MiddleRight);
                    CreateFilterTab(CriticalBlueprint.Filter.Engine, smallYellow, filterGrid, null, TextAnchor.MiddleLeft);
                    CreateFilterTab(CriticalBlueprint.Filter.BallisticAmmo, smallYellow, filterGrid, ammoLabel, TextAnchor.MiddleCenter);
                    CreateFilterTab(CriticalBlueprint.Filter.MissileAmmo, smallYellow, filterGrid, ammoLabel, TextAnchor.MiddleCenter);
                    CreateFilterTab(CriticalBlueprint.Filter.PlasmaAmmo, smallYellow, filterGrid, ammoLabel, TextAnchor.MiddleRight);
                    CreateFilterTab(CriticalBlueprint.Filter.Gyro, smallYellow, filterGrid, null, TextAnchor.MiddleLeft);
                    CreateFilterTab(CriticalBlueprint.Filter.Equipment, smallYellow, filterGrid, null, TextAnchor.MiddleCenter);
                    CreateFilterTab(CriticalBlueprint.Filter.Structural, smallYellow, filterGrid, null, TextAnchor.MiddleCenter);
                    CreateFilterTab(CriticalBlueprint.Filter.Armor, smallYellow, filterGrid, null, TextAnchor.MiddleRight);

                    listColumnLabels = MechLab.ColumnLabels(main, "wepstring_green");

                    Transform itemLabel = Main.FindByName(listColumnLabels.transform, "Item");
                    if (itemLabel != null)
                    {
                        // Sorts by name. Items are grouped under their componentName in a
                        // SortedList, then each group is moved to the end of the sibling list in
                        // key order. The list ends in ascending name order, with same-named items
                        // kept in their items order.
                        itemLabel.gameObject.AddComponent<Button>().onClick.AddListener(() =>
                        {
                            SortedList<string, List<CriticalLabItem>> sorted = new SortedList<string, List<CriticalLabItem>>();
                            foreach (CriticalLabItem item in items)
                            {
                                List<CriticalLabItem> group = null;
                                // A group is created only for a name not seen yet; the ContainsKey
                                // check below stores it once, and later items with that name
                                // append to the stored list.
                                if (!sorted.TryGetValue(item.componentName, out group))
                                {
                                    group = new List<CriticalLabItem>();
                                }
                                group.Add(item);
                                if (!sorted.ContainsKey(item.componentName))
                                {
                                    sorted.Add(item.componentName, group);
                                }
                            }
                            foreach (KeyValuePair<string, List<CriticalLabItem>> entry in sorted)
                            {
                                foreach (CriticalLabItem item in entry.Value)
                                {
                                    item.main.rectTransform.SetAsLastSibling();
                                }
                            }
                            UISoundPlayback(UIaudio, mechlab_move.clip, 1f);
                        });
                    }

                    Transform techLabel = Main.FindByName(listColumnLabels.transform, "Tech");
                    if (techLabel != null)
                    {
                        techLabel.gameObject.AddComponent<Button>().onClick.AddListener(() =>
                        {
                            // Each click advances the tech sort through Both, Sphere and Clan in
                            // turn, then moves items whose tech equals the new value to the top.
                            switch (lastTekSort)
                            {
                            case CriticalBlueprint.Tech.Both:
                                lastTekSort = CriticalBlueprint.Tech.Sphere;
                                break;
                            case CriticalBlueprint.Tech.Sphere:
                                lastTekSort = CriticalBlueprint.Tech.Clan;
                                break;
                            case CriticalBlueprint.Tech.Clan:
                                lastTekSort = CriticalBlueprint.Tech.Both;
                                break;
                            }
                            // Moving each match to the first sibling in turn reverses the matches'
                            // relative order: matches A then B end up as B, A above the rest.
                            // While lastTekSort is Both, only items whose own tech is Both move.
                            foreach (CriticalLabItem item in items)
                            {
                                if (item.blueprint.tech == lastTekSort)
                                {
                                    item.main.rectTransform.SetAsFirstSibling();
                                }
                            }
                            UISoundPlayback(UIaudio, mechlab_move.clip, 1f);
                        });
                    }

                    // Scroll list that holds the stockpile items; flexibleHeight 1 makes it take
                    // the panel's remaining height in the vertical layout.
                    vanilla = mainUI.NewScrollRect();
                    vanilla.transform.SetParent(main.rectTransform, false);
                    ((RectTransform)vanilla.transform).pivot = new Vector2(0f, 0.5f);
                    SetRectSize(vanilla.transform as RectTransform, uiWidth / 3f * 0.9f, uiHeight * 0.7f);
                    vanilla.gameObject.GetComponent<RectTransform>().pivot = new Vector2(1f, 0.5f);
                    vanilla.transform.localPosition = Vector3.zero;
                    vanilla.gameObject.GetComponent<Image>().color = Color.clear;
                    vanilla.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
                    vanilla.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
                    vanilla.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;

                    vanContent = CreateImageRect(vanilla.content);
                    vanilla.content.gameObject.AddComponent<VerticalLayoutGroup>();
                    // Content height follows its children's preferred height, so the scroll rect
                    // can reach every item; width is left to the anchors.
                    ContentSizeFitter fitter = vanilla.content.gameObject.AddComponent<ContentSizeFitter>();
                    fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                    fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    vanContent.color = Color.clear;
                    vanContent.raycastTarget = false;
                    VerticalLayoutGroup contentLayout = vanContent.gameObject.AddComponent<VerticalLayoutGroup>();
                    contentLayout.padding.right = 24;
                    contentLayout.padding.left = 24;
                    contentLayout.spacing = 2f;
                    // Each item keeps the height given by its tab sizes instead of being resized
                    // by the layout. Tabs sit 2 units apart inside 24-unit side padding.
                    contentLayout.childControlHeight = false;

                    foreach (KeyValuePair<int, CriticalBlueprint> entry in Main.vault.stockpile)
                    {
                        // Tab height grows with the slot count: with crits 3, 16 + 16*2 + 2*2 =
                        // 52. A crits value of 1 or less keeps 16, and the last constructor
                        // argument marks multi-slot items.
                        float tabHeight = itemSize;
                        int crits = entry.Value.critsTotal;
                        if (crits > 1)
                        {
                            tabHeight += itemSize * (crits - 1) + itemSpacing * (crits - 1);
                        }
                        CriticalLabItem labItem = new CriticalLabItem(entry.Value, vanContent.rectTransform, new CriticalLabItem.ItemTabSizes(itemSize, tabHeight, itemSpacing), CriticalLabItem.Storage.Stockpile, crits > 1);
                        items.Add(labItem);
                    }
                }
            }

            /// <summary>
            /// Adds one text tab to the filter grid. Its click handler computes a new set from the
            /// current filters and the clicked flag, assigns it through filters, and recolors tabs:
            /// active tabs turn white and inactive tabs use the font's color.
            /// </summary>
            private void CreateFilterTab(CriticalBlueprint.Filter clickedFilter, ZFont smallYellow, RectTransform grid, string specificName = null, TextAnchor allignment = TextAnchor.MiddleCenter)
            {
                Text tab = CreateTextRect(smallYellow, grid);
                tab.text = clickedFilter.ToString();
                tab.gameObject.AddComponent<Button>().onClick.AddListener(() =>
                {
                    // Holding left Ctrl or left Shift makes a click add or remove the flag instead
                    // of replacing the whole set.
                    bool additive = Keyboard.current[Key.LeftCtrl].isPressed || Keyboard.current[Key.LeftShift].isPressed;

                    // The filters setter keeps Armor exclusive, so turning Armor on first clears
                    // the highlight of every other tab.
                    if (clickedFilter == CriticalBlueprint.Filter.Armor && (filters & clickedFilter) == 0)
                    {
                        ResetTabColors(grid, smallYellow);
                    }

                    if (clickedFilter != CriticalBlueprint.Filter.Armor)
                    {
                        // Clicking an active flag that is not the only active one removes it, but
                        // only in additive mode; a plain click there just plays the sound.
                        // Clicking an inactive flag, or the sole active one, takes the else
                        // branch.
                        if ((filters & clickedFilter) != 0 && filters != clickedFilter)
                        {
                            if (additive)
                            {
                                filters = filters & ~clickedFilter;
                                tab.color = smallYellow.color;
                            }
                        }
                        else
                        {
                            CriticalBlueprint.Filter newFilters = filters;
                            // An Armor-only set is cleared first because Armor cannot combine with
                            // other flags. Ctrl-clicking Energy while Armor is active therefore
                            // yields Energy alone.
                            if (newFilters == CriticalBlueprint.Filter.Armor)
                            {
                                ResetTabColors(grid, smallYellow);
                                newFilters = CriticalBlueprint.Filter.None;
                            }
                            if (additive)
                            {
                                newFilters |= clickedFilter;
                            }
                            else
                            {
                                // A plain click selects only the clicked flag. Re-clicking the
                                // sole active flag produces the same value, so the setter does no
                                // work and the tab stays white.
                                ResetTabColors(grid, smallYellow);
                                newFilters = clickedFilter;
                            }
                            tab.color = Color.white;
                            filters = newFilters;
                        }
                    }
                    else if ((filters & clickedFilter) == 0)
                    {
                        // Armor reacts only while inactive. An additive click ORs it in, and the
                        // setter then reduces the set to Armor alone whenever an item has a
                        // blueprint.
                        if (additive)
                        {
                            filters |= clickedFilter;
                        }
                        else
                        {
                            ResetTabColors(grid, smallYellow);
                            filters = clickedFilter;
                        }
                        tab.color = Color.white;
                    }

                    UISoundPlayback(UIaudio, mechlab_move.clip, 1f);
                });

                // The override is applied after the enum name, so it changes only the displayed
                // text, not the flag the handler filters on.
                if (specificName != null)
                {
                    tab.text = specificName;
                }
                tab.alignment = allignment;
            }

            /// <summary>
            /// Marks every tab inactive by setting each Text child of the grid back to the font's
            /// color; children without a Text component are skipped.
            /// </summary>
            private static void ResetTabColors(RectTransform grid, ZFont font)
            {
                foreach (Transform child in grid)
                {
                    Text label = child.gameObject.GetComponent<Text>();
                    if (label != null)
                    {
                        label.color = font.color;
                    }
                }
            }

            /// <summary>
            /// Shows the panel and updates its items unless the mech lab is on the Overview page.
            /// With no mech lab, the panel counts as visible.
            /// </summary>
            public void Update()
            {
                bool visible = true;
                if (mainUI.mechLab != null)
                {
                    visible = mainUI.mechLab.page != Page.Overview;
                }
                if (visible)
                {
                    main.gameObject.SetActive(true);
                    foreach (CriticalLabItem item in items)
                    {
                        item.Update();
                    }
                }
                else
                {
                    main.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Category the filters setter assigns: Armor when the Armor filter is active, Weapon
        /// otherwise.
        /// </summary>
        public enum ItemDisplayType
        {
            Weapon,
            Ammo,
            Equipment,
            Armor,
            Generic
        }

        public delegate void MultiDelegate();

        /// <summary>
        /// Mech lab page. Overview hides both the stockpile panel and the installed item diagram.
        /// </summary>
        public enum Page
        {
            Overview,
            Weapons,
            Ammo,
            Equipment,
            Armor,
            Groups
        }
    }

    /// <summary>
    /// Installed item diagram for one variant: a fixed-size container plus a scroll list of
    /// MLDiagramPart containers, one per body part. Those containers are filled with
    /// CriticalLabItems built from the variant's criticals.
    /// </summary>
    public class MechlabLayoutDiagram
    {
        /// <summary>
        /// Read by the constructor to choose between five part columns (HD) and a single column
        /// (Classic).
        /// </summary>
        public DiagramMode diagramMode;
        public MLDiagramPart head;
        public MLDiagramPart torsoC;
        public MLDiagramPart torsoL;
        public MLDiagramPart torsoR;
        public MLDiagramPart armL;
        public MLDiagramPart armR;
        public MLDiagramPart legL;
        public MLDiagramPart legR;
        public MLDiagramPart Unassigned;
        public Image main;
        public Image vanContent;
        public Image vanMainContainer;
        public ScrollRect vanilla;
        public Variant variant;
        private RectTransform col_left;
        private RectTransform col_torLeft;
        private RectTransform col_center;
        private RectTransform col_torRight;
        private RectTransform col_right;
        private HorizontalLayoutGroup hlg;
        /// <summary>
        /// Set by Destroy so that Update no longer touches the destroyed parts and items.
        /// </summary>
        private bool _destroyed;
        /// <summary>
        /// Every lab item the diagram has created, in creation order; the list is created on first
        /// access through items.
        /// </summary>
        private LinkedList<CriticalLabItem> _items;
        internal bool hsinkHint;

        public bool fatCriticalDisplay = true;
        private Critical.MechPart _mechPart = Critical.MechPart.Head;
        public float itemSize = 16f;
        public float itemSpacing = 2f;

        public Critical.MechPart mechPart
        {
            get { return _mechPart; }
            set { _mechPart = value; }
        }

        /// <summary>
        /// Parent for the main container: the mech lab's main object when a mech lab exists,
        /// otherwise the MainUI object.
        /// </summary>
        private Transform topParent
        {
            get
            {
                if (mainUI.mechLab != null)
                {
                    return mainUI.mechLab.main.transform;
                }
                return mainUI.transform;
            }
        }

        public LinkedList<CriticalLabItem> items
        {
            get
            {
                if (_items == null)
                {
                    _items = new LinkedList<CriticalLabItem>();
                }
                return _items;
            }
        }

        /// <summary>
        /// Tears the diagram down. It clears the mech lab's diagram reference only if that still
        /// points here, destroys the armor UI's object and both containers, and flags the diagram
        /// as destroyed for Update.
        /// </summary>
        public void Destroy()
        {
            if (mainUI.mechLab != null)
            {
                if (mainUI.mechLab.diagram == this)
                {
                    mainUI.mechLab.diagram = null;
                }
                if (mainUI.mechLab.armorUI != null)
                {
                    UnityEngine.Object.Destroy(mainUI.mechLab.armorUI.main.gameObject);
                }
            }
            UnityEngine.Object.Destroy(main.gameObject);
            UnityEngine.Object.Destroy(vanMainContainer.gameObject);
            _destroyed = true;
        }

        /// <summary>
        /// Builds the containers for variant m and creates lab items for its installed criticals.
        /// mainUI.mechLab must be set, because the scroll container is parented to its left panel.
        /// </summary>
        public MechlabLayoutDiagram(Variant m)
        {
            variant = m;
            main = CreateImageRect(topParent);
            main.gameObject.name = "InstalledItems";
            // The main container is 905 wide and as tall as the mech lab's tallest panel. It is
            // transparent and ignores raycasts, so it never blocks clicks.
            float width = 905f;
            SetRectSize(main.rectTransform, width, MechLab.panelAverageTallest);
            main.color = Color.clear;
            main.raycastTarget = false;

            vanMainContainer = CreateImageRect(mainUI.mechLab.left.transform);
            SetRectSize(vanMainContainer.rectTransform, uiWidth / 3f * 0.9f, uiHeight * 0.7f);
            vanMainContainer.rectTransform.pivot = new Vector2(0f, 0.5f);
            vanMainContainer.rectTransform.localPosition = Vector3.zero;
            vanMainContainer.color = Color.clear;
            vanMainContainer.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            // Column labels are added to the container before the scroll list, so the vertical
            // layout places them above it.
            MechLab.ColumnLabels(vanMainContainer, "wepstring_gray");

            vanilla = mainUI.NewScrollRect();
            vanilla.transform.SetParent(vanMainContainer.rectTransform, false);
            vanilla.gameObject.name = "InstalledItems (Vanilla style)";
            vanilla.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
            ((RectTransform)vanilla.transform).pivot = new Vector2(0f, 0.5f);
            SetRectSize(vanilla.transform as RectTransform, uiWidth / 3f * 0.9f, uiHeight * 0.7f);
            vanilla.gameObject.GetComponent<Image>().color = Color.clear;
            vanilla.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
            vanilla.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

            vanContent = CreateImageRect(vanilla.content);
            vanilla.content.gameObject.AddComponent<VerticalLayoutGroup>();
            ContentSizeFitter fitter = vanilla.content.gameObject.AddComponent<ContentSizeFitter>();
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            vanContent.color = Color.clear;
            vanContent.raycastTarget = false;
            vanContent.gameObject.AddComponent<VerticalLayoutGroup>();
            ((RectTransform)vanilla.transform).localPosition = new Vector3(-uiWidth / 2f, 0f, 0f);

            hlg = main.gameObject.AddComponent<HorizontalLayoutGroup>();
            // Negative spacing makes neighbouring children of the main container overlap by 20
            // units.
            hlg.spacing = -20f;

            if (diagramMode == DiagramMode.HD)
            {
                col_left = ColCreate(vanContent.rectTransform);
                col_torLeft = ColCreate(vanContent.rectTransform);
                col_center = ColCreate(vanContent.rectTransform);
                col_torRight = ColCreate(vanContent.rectTransform);
                col_right = ColCreate(vanContent.rectTransform);
            }
            else
            {
                col_center = ColCreate(vanContent.rectTransform);
            }

            // Each slot is itemSize plus spacing above and below: 16 + 2*2 = 20. A 12-slot part is
            // therefore 240 tall and a 6-slot part 120.
            float slotHeight = itemSize + itemSpacing * 2f;
            // HD uses five columns: left arm; left torso with left leg; head with center torso;
            // right torso with right leg; right arm. Classic stacks all eight parts in one column
            // in the order below.
            if (diagramMode == DiagramMode.HD)
            {
                armL = new MLDiagramPart(this, col_left, slotHeight * 12f, "Left arm", Critical.MechPart.ArmL);
                torsoL = new MLDiagramPart(this, col_torLeft, slotHeight * 12f, "Left torso", Critical.MechPart.TorsoL);
                legL = new MLDiagramPart(this, col_torLeft, slotHeight * 6f, "Left leg", Critical.MechPart.LegL);
                head = new MLDiagramPart(this, col_center, slotHeight * 6f, "Head", Critical.MechPart.Head);
                torsoC = new MLDiagramPart(this, col_center, slotHeight * 12f, "Center torso", Critical.MechPart.TorsoC);
                torsoR = new MLDiagramPart(this, col_torRight, slotHeight * 12f, "Right torso", Critical.MechPart.TorsoR);
                legR = new MLDiagramPart(this, col_torRight, slotHeight * 6f, "Right leg", Critical.MechPart.LegR);
                armR = new MLDiagramPart(this, col_right, slotHeight * 12f, "Right arm", Critical.MechPart.ArmR);
            }
            else
            {
                head = new MLDiagramPart(this, col_center, slotHeight * 6f, "Head", Critical.MechPart.Head);
                torsoC = new MLDiagramPart(this, col_center, slotHeight * 12f, "Center torso", Critical.MechPart.TorsoC);
                torsoL = new MLDiagramPart(this, col_center, slotHeight * 12f, "Left torso", Critical.MechPart.TorsoL);
                torsoR = new MLDiagramPart(this, col_center, slotHeight * 12f, "Right torso", Critical.MechPart.TorsoR);
                armL = new MLDiagramPart(this, col_center, slotHeight * 12f, "Left arm", Critical.MechPart.ArmL);
                armR = new MLDiagramPart(this, col_center, slotHeight * 12f, "Right arm", Critical.MechPart.ArmR);
                legL = new MLDiagramPart(this, col_center, slotHeight * 6f, "Left leg", Critical.MechPart.LegL);
                legR = new MLDiagramPart(this, col_center, slotHeight * 6f, "Right leg", Critical.MechPart.LegR);
            }

            // Parts are filled only after all eight exist, because each item is parented to its
            // part through ToDiagramColumn. With a null critical, every critical of the variant is
            // tested against each part.
            ArrangeCriticals(Critical.MechPart.ArmL, null);
            ArrangeCriticals(Critical.MechPart.TorsoL, null);
            ArrangeCriticals(Critical.MechPart.LegL, null);
            ArrangeCriticals(Critical.MechPart.Head, null);
            ArrangeCriticals(Critical.MechPart.TorsoC, null);
            ArrangeCriticals(Critical.MechPart.TorsoR, null);
            ArrangeCriticals(Critical.MechPart.LegR, null);
            ArrangeCriticals(Critical.MechPart.ArmR, null);

            // Zeroes the position, then shifts the container by (width - uiWidth)/2 along its own
            // x axis; a uiWidth of 1920 gives (905 - 1920)/2 = -507.5.
            main.rectTransform.localPosition = Vector3.zero;
            main.rectTransform.Translate(-uiWidth / 2f, 0f, 0f, Space.Self);
            main.rectTransform.Translate(width / 2f, 0f, 0f, Space.Self);
        }

        /// <summary>
        /// Only hides the scroll container when the mech lab is on the Overview page or the diagram
        /// has been destroyed. Otherwise it updates all eight parts, then every lab item.
        /// </summary>
        public void Update()
        {
            bool visible = true;
            if (mainUI.mechLab != null && mainUI.mechLab.page == MechLab.Page.Overview)
            {
                visible = false;
            }
            if (visible && !_destroyed)
            {
                vanMainContainer.gameObject.SetActive(true);
                armL.Update();
                armR.Update();
                torsoC.Update();
                torsoL.Update();
                torsoR.Update();
                head.Update();
                legL.Update();
                legR.Update();
                foreach (CriticalLabItem item in items)
                {
                    item.Update();
                }
            }
            else
            {
                vanMainContainer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Creates a lab item for each critical of the variant that occupies part, or only for
        /// specific when one is given. New items are appended to items and existing ones are kept,
        /// so every call adds items.
        /// </summary>
        public void ArrangeCriticals(Critical.MechPart part, Critical specific = null)
        {
            foreach (Critical critical in variant.criticals)
            {
                bool matches = false;
                if (specific == null)
                {
                    matches = true;
                }
                else if (critical == specific)
                {
                    matches = true;
                }
                if (matches)
                {
                    Critical.MechPart location = critical.mechPart;
                    // A critical with no location, or with AutoFixed, logs an error but is still
                    // tested against part below.
                    if (location == Critical.MechPart.None || location == Critical.MechPart.AutoFixed)
                    {
                        Debug.LogError("A mechlab item panel is trying to be created without first assigning its location!");
                    }
                    // Location is tested as a flag set. A critical whose location contains this
                    // part's bit gets an item here, so one spanning several parts gets an item
                    // from the call for each of those parts.
                    if ((critical.mechPart & part) != 0)
                    {
                        float tabHeight = itemSize;
                        // The slot count may depend on the part and the owning variant. A 2-slot
                        // item is 16 + 16 + 2 = 34 tall.
                        int crits = critical.blueprint.CriticalsNeeded(part, critical.ownerVariant);
                        if (crits > 1)
                        {
                            tabHeight += itemSize * (crits - 1) + itemSpacing * (crits - 1);
                        }
                        CriticalLabItem labItem = new CriticalLabItem(critical, ToDiagramColumn(part), new CriticalLabItem.ItemTabSizes(itemSize, tabHeight, itemSpacing), CriticalLabItem.Storage.Installed, crits > 1);
                        items.AddLast(labItem);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a part to its container. Any value not listed, including combined flags, falls back
        /// to the center torso.
        /// </summary>
        private MLDiagramPart ToDiagramColumn(Critical.MechPart part)
        {
            MLDiagramPart column = torsoC;
            switch (part)
            {
            case Critical.MechPart.Head:
                column = head;
                break;
            case Critical.MechPart.TorsoC:
                column = torsoC;
                break;
            case Critical.MechPart.ArmL:
                column = armL;
                break;
            case Critical.MechPart.TorsoL:
                column = torsoL;
                break;
            case Critical.MechPart.LegL:
                column = legL;
                break;
            case Critical.MechPart.TorsoR:
                column = torsoR;
                break;
            case Critical.MechPart.LegR:
                column = legR;
                break;
            case Critical.MechPart.ArmR:
                column = armR;
                break;
            }
            return column;
        }

        /// <summary>
        /// Transparent column that ignores raycasts and stacks its children vertically without
        /// stretching them to fill its height.
        /// </summary>
        private static RectTransform ColCreate(RectTransform parent)
        {
            Image column = CreateImageRect(parent);
            column.gameObject.name = "Column";
            column.color = Color.clear;
            column.raycastTarget = false;
            column.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            return column.rectTransform;
        }

        public enum DiagramMode
        {
            Classic,
            HD
        }
    }
}
