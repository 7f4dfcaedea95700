/*
 * Drives the mech lab's per-item rows. Each frame, Update moves a row's height toward a target
 * chosen from its storage, the lab page and the display type, then refreshes its labels and
 * colours, and once the height settles it shows either the group checkboxes or the stat labels.
 * ShowInfo places and fills the popup owned by the mech lab, adding a grid of ammo rows built by
 * WeaponAmmoInfoRow, and HideInfo removes that grid by name and restores the popup's width, so the
 * two calls must be paired. GroupToggle binds one checkbox to one bit of the critical's group
 * flags, RelocateCritical moves an installed critical to another part, and EngineJJRemoval
 * detaches the variant's jump jets. CachedSprites keeps sprites keyed by texture name and border
 * vector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
    public partial class CriticalLabItem
    {
        /// <summary>
        /// Works in two passes: it first gathers every jump jet critical in the variant, then
        /// clears each one's owner. The list is created only when a jump jet is found, so a variant
        /// without jump jets allocates nothing and shows no message. When v is true, the message
        /// box appears once after detaching, however many jump jets were found.
        /// </summary>
        private void EngineJJRemoval(bool v)
        {
            List<Critical> jumpjetsToRemove = null;
            foreach (Critical crit in mechLab.diagram.variant.criticals)
            {
                if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet)
                {
                    if (jumpjetsToRemove == null)
                    {
                        jumpjetsToRemove = new List<Critical>();
                    }
                    jumpjetsToRemove.Add(crit);
                }
            }

            if (jumpjetsToRemove != null)
            {
                foreach (Critical j in jumpjetsToRemove)
                {
                    j.owner = null;
                }
                if (v)
                {
                    MessageBox.QuickMessageBox("Engine changes require jumpjet re-install.");
                }
            }
        }

        /// <summary>
        /// Both accessors forward to the mech lab, so every item shares one popup image and one
        /// text object. ShowInfo and HideInfo change that shared object rather than anything stored
        /// on the item.
        /// </summary>
        internal Image info
        {
            get
            {
                return this.mechLab.info;
            }
        }

        internal Text infoText
        {
            get
            {
                return this.mechLab.infoText;
            }
        }

        /// <summary>
        /// Making the popup the last sibling draws it above the other items. Installed items put
        /// the popup's top-left corner 12 units right of the item's right edge, and stockpile items
        /// put its top-right corner 12 units left of the left edge, both level with the item's top.
        /// The offset is built in the item's local units and passed through TransformVector, so the
        /// item's scale is respected; for a 100×20 installed item the local offset is (62, 10, 0).
        /// </summary>
        void ShowInfo()
        {
            info.gameObject.SetActive(true);
            info.rectTransform.SetAsLastSibling();
            if (storage == Storage.Installed)
            {
                info.rectTransform.pivot = new Vector2(0, 1);
                info.rectTransform.position = main.rectTransform.position + main.rectTransform.TransformVector(new Vector3(main.rectTransform.rect.width / 2 + 12, main.rectTransform.rect.height / 2, 0));
            }
            else
            {
                info.rectTransform.pivot = new Vector2(1, 1);
                info.rectTransform.position = main.rectTransform.position + main.rectTransform.TransformVector(new Vector3(-(main.rectTransform.rect.width / 2 + 12), main.rectTransform.rect.height / 2, 0));
            }
            info.color = main.color;

            // With no blueprint the popup is still shown and placed, but its text keeps whatever
            // it held before.
            if (blueprint != null)
            {
                var linebreak = "\n";
                var tab = "\t";
                string text = blueprint.specificType.ToString() + " " + blueprint.criticalType.ToString();
                bool doweaponammotable = false;
                LinkedList<CriticalBlueprint> weaponAmmoList = null;

                // The ammo table is chosen only when the blueprint can use ammo and has a non-null
                // ammo list. An empty list still sets doweaponammotable, which hides the damage
                // and range lines below even though no grid is built.
                if (blueprint.canSometimesUseAmmo)
                {
                    if (blueprint.ammoTypesUsed != null)
                    {
                        doweaponammotable = true;
                        weaponAmmoList = blueprint.ammoTypesUsed;
                    }
                }

                if (weaponAmmoList != null && weaponAmmoList.Count > 0)
                {
                    // Widens the popup to 288 for the grid; HideInfo sets it back to 192.
                    info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 288);
                    var layout = CreateImageRect(info.rectTransform);
                    // HideInfo looks for this exact name to destroy the grid, so the two strings
                    // must match.
                    layout.gameObject.name = "DRHHiGrid";
                    // Multiplying a Color by 0.5 halves all four channels, so the grid is also
                    // half as opaque as the popup.
                    layout.color = (info.color * 0.5f);
                    layout.raycastTarget = false;
                    VerticalLayoutGroup vertLay = layout.gameObject.AddComponent<VerticalLayoutGroup>();
                    vertLay.childControlWidth = true;
                    vertLay.childControlHeight = true;
                    vertLay.childForceExpandHeight = false;
                    vertLay.childForceExpandWidth = false;

                    var fontGreen = ZFont.GetByName(mainUI.fonts, "wepstring_green");
                    var fontYellow = ZFont.GetByName(mainUI.fonts, "wepstring_yellow");

                    // Stockpile items list every ammo type the blueprint accepts. Installed items
                    // list only the critical's bins, and RefetchAmmo is called first, before
                    // usingAmmo and ammoBins are read.
                    if (storage == Storage.Stockpile)
                    {
                        WeaponAmmoInfoRow("Compatible Ammo:", "Damage", "Range", "Heat inflicted", fontYellow, layout.rectTransform);
                        foreach (var amm in weaponAmmoList)
                        {
                            // A row is added only when the weapon has a definition. Missile
                            // launchers take range from the ammo and other weapons take it from
                            // the weapon definition. The " Ammo" suffix is stripped from names, so
                            // "X Ammo" shows as "X".
                            if (blueprint.weaponDfn != null)
                            {
                                float rangeUsed = blueprint.weaponDfn.range;
                                if (blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                {
                                    rangeUsed = amm.ammoRange;
                                }
                                else
                                {
                                    rangeUsed = blueprint.weaponDfn.range;
                                }
                                WeaponAmmoInfoRow(amm.name.Replace(" Ammo", ""), amm.ammoDamage.ToString(), rangeUsed.ToString(), amm.heatInflict.ToString(), fontGreen, layout.rectTransform);
                            }
                        }
                    }
                    else if (storage == Storage.Installed && critical != null)
                    {
                        critical.RefetchAmmo();
                        WeaponAmmoInfoRow("Using Ammo:", "Damage", "Range", "Heat inflicted", fontYellow, layout.rectTransform);
                        // The header row is added even when no ammo is in use or no bins exist,
                        // which leaves a table holding only its heading.
                        if (critical.usingAmmo != null)
                        {
                            if (critical.ammoBins != null)
                            {
                                if (critical.ammoBins.Count > 0)
                                {
                                    foreach (var crt in critical.ammoBins)
                                    {
                                        var am = crt.blueprint;
                                        // Same range rule as the stockpile branch, applied to each
                                        // bin's blueprint.
                                        if (blueprint.weaponDfn != null)
                                        {
                                            float rangeUsed = blueprint.weaponDfn.range;
                                            if (blueprint.specificType == CriticalBlueprint.SpecificType.MissileLauncher)
                                            {
                                                rangeUsed = am.ammoRange;
                                            }
                                            else
                                            {
                                                rangeUsed = blueprint.weaponDfn.range;
                                            }
                                            WeaponAmmoInfoRow(am.name.Replace(" Ammo", ""), am.ammoDamage.ToString(), rangeUsed.ToString(), am.heatInflict.ToString(), fontGreen, layout.rectTransform);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Heat is always shown for weapons. Damage and range are left out whenever the
                // ammo table was chosen, because its rows carry those values per ammo type.
                if (blueprint.criticalType == CriticalBlueprint.CriticalType.Weapon)
                {
                    if (doweaponammotable == false)
                    {
                        text += linebreak + "Damage:" + tab + blueprint.damage.ToString();
                    }
                    text += linebreak + "Heat:  " + tab + tab + blueprint.heat.ToString();
                    if (doweaponammotable == false)
                    {
                        text += linebreak + "Range: " + tab + blueprint.weaponDfn.range.ToString();
                    }
                }
                // Worth and date are shown only for stockpile items. A worth that is null or empty
                // adds no line.
                if (storage == Storage.Stockpile)
                {
                    if (blueprint.complexInt5 != null)
                    {
                        if (blueprint.complexInt5 != "")
                        {
                            text += linebreak + "Worth: " + tab + tab + blueprint.complexInt5;
                        }
                    }

                    text += linebreak + "Date:  " + tab + tab + blueprint.date.ToString();
                }

                // Notes are set off from the stats by a blank line. Null or empty notes add
                // nothing.
                if (blueprint.ingameNotes != null)
                {
                    if (blueprint.ingameNotes != "")
                    {
                        text += linebreak + linebreak + blueprint.ingameNotes;
                    }
                }


                infoText.text = text;
            }
        }

        /// <summary>
        /// Adds one transparent row under parent that ignores raycasts, holding four text cells
        /// laid out horizontally 8 units apart. The name cell takes all spare width (flexibleWidth
        /// 1), damage and range prefer 48 each, and heat prefers 60. If the row spans the 288-wide
        /// popup, the name gets about 288 − 48 − 48 − 60 − 3×8 = 108.
        /// </summary>
        void WeaponAmmoInfoRow(string name, string dmg, string range, string heatInf, ZFont font, RectTransform parent)
        {
            Image layoutRow = CreateImageRect(parent);
            layoutRow.color = Color.clear;
            layoutRow.raycastTarget = false;

            HorizontalLayoutGroup horLay = layoutRow.gameObject.AddComponent<HorizontalLayoutGroup>();
            horLay.childControlWidth = true;
            horLay.childControlHeight = true;
            horLay.childForceExpandHeight = false;
            horLay.childForceExpandWidth = false;
            horLay.spacing = 8f;

            var t1 = CreateTextRect(font, layoutRow.rectTransform);
            t1.text = name;
            var l1 = t1.gameObject.AddComponent<LayoutElement>();
            l1.flexibleWidth = 1;

            var t2 = CreateTextRect(font, layoutRow.rectTransform);
            t2.text = dmg;
            var l2 = t2.gameObject.AddComponent<LayoutElement>();
            l2.flexibleWidth = 0;
            l2.preferredWidth = 48;

            var t3 = CreateTextRect(font, layoutRow.rectTransform);
            t3.text = range;
            var l3 = t3.gameObject.AddComponent<LayoutElement>();
            l3.flexibleWidth = 0;
            l3.preferredWidth = 48;

            var t4 = CreateTextRect(font, layoutRow.rectTransform);
            t4.text = heatInf;
            var l4 = t4.gameObject.AddComponent<LayoutElement>();
            l4.flexibleWidth = 0;
            l4.preferredWidth = 60;
        }

        /// <summary>
        /// Destroys the ammo grid if ShowInfo created one, then restores the default 192 width and
        /// hides the popup. Calling it when no grid exists just resets and hides the popup.
        /// </summary>
        void HideInfo()
        {
            var dg = Main.FindByName(info.rectTransform, "DRHHiGrid");
            if (dg != null)
            {
                Destroy(dg.gameObject);
            }
            info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 192);
            info.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the checkbox for a single Critical.Group flag. Its starting state tests that bit
        /// in critical.group, so a critical must be set. The number is drawn over the toggle with
        /// raycasts off, so clicks reach the toggle underneath. Group.None gets an empty label.
        /// </summary>
        Toggle GroupToggle(Critical.Group forGroup, RectTransform parent)
        {
            bool isOn = (critical.group & forGroup) != 0;

            Toggle group = mainUI.CreateWeapGroupToggle();
            group.transform.SetParent(parent, false);

            Text number = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), group.transform as RectTransform);
            number.raycastTarget = false;
            switch (forGroup)
            {
                case Critical.Group.None:
                    number.text = "";
                    break;
                case Critical.Group.Group1:
                    number.text = "1";
                    break;
                case Critical.Group.Group2:
                    number.text = "2";
                    break;
                case Critical.Group.Group3:
                    number.text = "3";
                    break;
                case Critical.Group.Group4:
                    number.text = "4";
                    break;
                case Critical.Group.Group5:
                    number.text = "5";
                    break;
                case Critical.Group.Group6:
                    number.text = "6";
                    break;
            }
            // Off is drawn as green dimmed halfway toward black, on as black. The listener below
            // uses the same scheme.
            if (isOn == false)
            {
                number.color = Color.Lerp(Color.green, Color.black, 0.5f);
            }
            else
            {
                number.color = Color.black;
            }
            number.alignment = TextAnchor.MiddleCenter;

            // Each change sets or clears only this group's bit. For example, a critical in
            // Group1|Group3 that has box 3 unchecked is left in Group1.
            group.onValueChanged.AddListener((a) =>
            {
                if (group.isOn)
                {
                    critical.group |= forGroup;
                    number.color = Color.black;
                }
                else
                {
                    //unsetting it...
                    critical.group &= ~forGroup;
                    number.color = Color.Lerp(Color.green, Color.black, 0.5f);
                }
            });

            LayoutElement lay = group.gameObject.AddComponent<LayoutElement>();
            lay.preferredWidth = 16;
            lay.flexibleWidth = 0;

            // Setting the state without notify stops the listener from firing here and rewriting
            // critical.group during setup.
            group.SetIsOnWithoutNotify(isOn);

            // Returned inactive. GroupCheckboxes_DisplayToggle switches the group1 to group6
            // objects on and off later.
            group.gameObject.SetActive(false);

            return group;
        }

        /// <summary>
        /// A drop on MechPart.None only plays the error sound. Otherwise the part is changed first,
        /// then this item is removed from the diagram's item list and its object gets a
        /// MechlabItemRemoval component, and only then is the target part rearranged with the moved
        /// critical passed in.
        /// </summary>
        void RelocateCritical(Critical.MechPart movedTo)
        {
            if (movedTo != Critical.MechPart.None)
            {
                critical.mechPart = movedTo;

                mainUI.mechLab.diagram.items.Remove(this);
                main.gameObject.AddComponent<MechlabItemRemoval>();

                //update all items one their new location
                mechLab.diagram.ArrangeCriticals(critical.mechPart, critical);

                UISoundPlayback(MainUI.UIaudio, mechlab_move.clip, 0.75f);
            }
            else
            {
                UISoundPlayback(UIaudio, mechlab_error.clip, 1f);
            }
        }

        /// <summary>
        /// Write-only. Sets the label, crit count, quantity and tonnage texts to one colour; the
        /// tek label is not included.
        /// </summary>
        public Color allLabelsColor
        {
            set
            {
                label.color = value;
                crt.color = value;
                qty.color = value;
                ton.color = value;
            }
        }

        /// <summary>
        /// Height moves toward the target by 4 × maxSize per second, so a full open or close takes
        /// about a quarter second while maxSize holds steady. At 60 fps with maxSize 20, each step
        /// is about 1.33. A target of 0 hides an installed row. Group checkboxes or stat labels
        /// appear only once height equals target.
        /// </summary>
        public void Update()
        {
            float speed = 4;
            float target = 0;

            if (mechLab != null)
            {
                switch (storage)
                {
                    case Storage.Installed:
                        // On the groups page, only ammo and weapon types stay visible at minSize.
                        // Every other installed item collapses to 0 and is then deactivated.
                        if (mechLab.page == MechLab.Page.Groups)
                        {
                            switch (blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.BallisticAmmo:
                                case CriticalBlueprint.SpecificType.MissileAmmo:
                                case CriticalBlueprint.SpecificType.PlasmaAmmo:
                                case CriticalBlueprint.SpecificType.AMSAmmo:
                                case CriticalBlueprint.SpecificType.MissilePolyAmmo:
                                case CriticalBlueprint.SpecificType.MissileLauncher:
                                case CriticalBlueprint.SpecificType.Laser:
                                case CriticalBlueprint.SpecificType.ParticleCannon:
                                case CriticalBlueprint.SpecificType.GaussCannon:
                                case CriticalBlueprint.SpecificType.PlasmaCannon:
                                case CriticalBlueprint.SpecificType.BulletCannon:
                                    target = minMaxHeight.minSize;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // In armor display, only modular armor stays visible at minSize. Other
                            // installed items collapse to 0, and any other display type opens them
                            // to maxSize.
                            if (mechLab.displayType == MechLab.ItemDisplayType.Armor)
                            {
                                if (blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
                                {
                                    target = minMaxHeight.minSize;
                                }
                            }
                            else
                            {
                                target = minMaxHeight.maxSize;
                            }
                        }
                        height = Mathf.MoveTowards(height, target, Time.deltaTime * speed * minMaxHeight.maxSize);

                        // The object stays active while any height remains, so a closing row
                        // animates before it is disabled.
                        if (height > 0)
                        {
                            main.gameObject.SetActive(true);

                            //section of calculating minimum size. for critical's *_Factory criticals value, or critical's allocation, whichever is higher
                            float minimumSize = minMaxHeight.minSize;
                            // Uses the larger of the factory and allocated crit counts. With
                            // minSize 20 and spacing 2, three crits give 20 + 2×20 + 2×2 = 64. An
                            // engine with three crits is lifted to six: 20 + 5×20 + 5×2 = 130. The
                            // test on the next line uses the unlifted count, so an engine with one
                            // crit stays at minSize.
                            int factoryOrAllocatedCrits = Math.Max(factoryCrits, crits);
                            int modifyFactoryOrAllocatedCrits = (factoryOrAllocatedCrits);
                            if (critical.blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
                            {
                                modifyFactoryOrAllocatedCrits = Mathf.Max((modifyFactoryOrAllocatedCrits), 6);//Ultra Engine always gets pushed down
                            }
                            if ((factoryOrAllocatedCrits) > 1)
                            {
                                minimumSize += (minMaxHeight.minSize * (modifyFactoryOrAllocatedCrits - 1)) + (minMaxHeight.itemSpacing * (modifyFactoryOrAllocatedCrits-1));
                            }
                            // Writing the result into maxSize makes the next frame's open target
                            // and animation speed follow the crit count. minSize itself is not
                            // changed.
                            minMaxHeight.maxSize = minimumSize;

                            // Engines and heat sinks show an empty tonnage.
                            if (critical.blueprint.specificType != CriticalBlueprint.SpecificType.Engine && critical.blueprint.specificType != CriticalBlueprint.SpecificType.HeatSink)
                            {
                                ton.text = critical.weight.ToString();
                            }
                            else
                            {
                                ton.text = "";
                            }

                            string rec = factoryOrAllocatedCrits.ToString();

                            // Heat sinks tied to the engine show an empty crit count. Engines show
                            // only the crits they use on this part, and blank when they use none
                            // there.
                            switch (critical.blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.HeatSink:

                                    if (critical.engineHeatsink == true || critical.engineStoredHeatsink == true || critical.extraEngineHeatsink == true)
                                    {
                                        rec = "";
                                    }
                                    break;

                                case CriticalBlueprint.SpecificType.Engine:
                                    int tot = critical.CriticalsUsedOnPart(critical.mechPart);//how many crits does the engine use on this part?
                                    if (tot > 0)
                                    {
                                        rec = tot.ToString();
                                    }
                                    else
                                    {
                                        rec = "";
                                    }
                                    break;
                            }

                            crt.text = rec;

                            // Laser and cannon types turn green when using ammo and yellow
                            // otherwise. Engines are green only in the centre torso panel and grey
                            // elsewhere. Engine heat sinks are green when foulEngineHeatSink is
                            // set and grey otherwise. Other heat sinks and all other types keep
                            // their current colours.
                            switch (blueprint.specificType)
                            {
                                case CriticalBlueprint.SpecificType.Laser:
                                case CriticalBlueprint.SpecificType.ParticleCannon:
                                case CriticalBlueprint.SpecificType.GaussCannon:
                                case CriticalBlueprint.SpecificType.PlasmaCannon:
                                case CriticalBlueprint.SpecificType.BulletCannon:
                                    if (critical.usingAmmo != null)
                                    {
                                        allLabelsColor = textColorGreen;
                                    }
                                    else
                                    {
                                        allLabelsColor = textColorYellow;
                                    }
                                    break;
                                case CriticalBlueprint.SpecificType.Engine:
                                    if (panel.part == Critical.MechPart.TorsoC)
                                    {
                                        allLabelsColor = textColorGreen;
                                    }
                                    else
                                    {
                                        allLabelsColor = textColorGray;
                                    }
                                        break;
                                case CriticalBlueprint.SpecificType.HeatSink:
                                    if (critical.engineHeatsink)
                                    {
                                        if (critical.foulEngineHeatSink)
                                        {
                                            allLabelsColor = textColorGreen;
                                        }
                                        else
                                        {
                                            allLabelsColor = textColorGray;
                                        }
                                    }
                                    
                                    break;
                            }

                        }
                        else
                        {
                            main.gameObject.SetActive(false);
                        }
                        break;
                    // Stockpile rows shrink to minSize in armor display and otherwise open to
                    // maxSize. That maxSize is not recomputed here.
                    case Storage.Stockpile:
                        if (mechLab.displayType == MechLab.ItemDisplayType.Armor)
                        {
                            target = minMaxHeight.minSize;
                        }
                        else
                        {
                            target = minMaxHeight.maxSize;
                        }

                        height = Mathf.MoveTowards(height, target, Time.deltaTime * speed * minMaxHeight.maxSize);

                        if (blueprint != null)
                        {
                            bool allowed = false;

                            // Green means the blueprint may go into the part selected in the
                            // diagram. Jump jets also need the variant's weight within customInt1
                            // to customInt2 inclusive: limits 20 and 55 accept 20 and 55 but
                            // reject 60.
                            if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.variant))
                            {
                                allowed = true;

                                switch (blueprint.specificType)
                                {
                                    case CriticalBlueprint.SpecificType.JumpJet:
                                        if (!(mechLab.diagram.variant.mechWeight >= blueprint.customInt1))
                                        {
                                            allowed = false;//underweight for jump jet
                                        }
                                        if (!(mechLab.diagram.variant.mechWeight <= blueprint.customInt2))
                                        {
                                            allowed = false;//overweight for jump jet
                                        }
                                        break;
                                }
                            }

                            if (allowed == true)
                            {
                                label.color = textColorGreen;
                            }
                            else
                            {
                                label.color = textColorGray;
                            }
                        }
                        break;
                }
            }

            // Applied on every branch, including stockpile items with no blueprint, so the
            // animated height always reaches the rect.
            main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            if (height == target)
            {
                GroupCheckboxes_DisplayToggle((mechLab.page == MechLab.Page.Groups));
                StatsLabels_DisplayToggle((mechLab.page != MechLab.Page.Groups));
            }
            else
            {
                GroupCheckboxes_DisplayToggle(false);
                StatsLabels_DisplayToggle(false);
            }
        }

        /// <summary>
        /// The cached _groupsDisplay skips repeat SetActive calls from Update every frame, and
        /// forced bypasses that check. With no critical nothing changes and the flag stays as it
        /// was, so a later call tries again.
        /// </summary>
        internal void GroupCheckboxes_DisplayToggle(bool t, bool forced = false)
        {
            if (_groupsDisplay != t || forced == true)
            {
                if (critical != null)
                {
                    group1.gameObject.SetActive(t);
                    group2.gameObject.SetActive(t);
                    group3.gameObject.SetActive(t);
                    group4.gameObject.SetActive(t);
                    group5.gameObject.SetActive(t);
                    group6.gameObject.SetActive(t);
                    _groupsDisplay = t;
                }
            }
        }

        /// <summary>
        /// Uses the same caching with _statLabelDisplay, but applies whether or not a critical
        /// exists, and includes the tek label.
        /// </summary>
        internal void StatsLabels_DisplayToggle(bool t, bool forced = false)
        {
            if (_statLabelDisplay != t || forced == true)
            {
                crt.gameObject.SetActive(t);
                tek.gameObject.SetActive(t);
                qty.gameObject.SetActive(t);
                ton.gameObject.SetActive(t);
                _statLabelDisplay = t;
            }
        }

        /// <summary>
        /// Row heights: minSize is both the collapsed height and the per-slot step, maxSize is the
        /// open height (Update overwrites it for installed items), and itemSpacing is added between
        /// slots.
        /// </summary>
        public struct ItemTabSizes
        {
            public float minSize;
            public float maxSize;
            public float itemSpacing;

            public ItemTabSizes(float sizeMin, float sizeMax, float spacing)
            {
                minSize = sizeMin;
                maxSize = sizeMax;
                itemSpacing = spacing;
            }
        }

        /// <summary>
        /// Selects the Update branch, the popup's side, and where the ammo table gets its entries.
        /// </summary>
        public enum Storage
        {
            Installed,
            Stockpile,
        }
    }

    /// <summary>
    /// Keyed first by texture name, then by border vector, so one texture with different borders
    /// yields separate sprites.
    /// </summary>
    public class CachedSprites
    {
        public Dictionary<string, Dictionary<Vector4, CachedSprite>> sprites = new Dictionary<string, Dictionary<Vector4, CachedSprite>>();

        public Sprite GetByName(string n)
        {
            // Zero borders, meaning the sprite has no slicing.
            return GetByName(n, Vector4.zero);
        }

        /// <summary>
        /// On a miss the texture is loaded from the manifest, set to repeat wrapping, and made into
        /// a full-texture sprite with a centred pivot, 100 pixels per unit and the given borders.
        /// The inner dictionary for a name is created on its first use. Unknown names return null
        /// and are not cached, so each later call tries the load again.
        /// </summary>
        public Sprite GetByName(string n, Vector4 borders)
        {
            if (sprites.TryGetValue(n, out var spriteBorders))
            {
                if (spriteBorders.TryGetValue(borders, out var s))
                {
                    return s.sprite;
                }
            }

            var tex = ZTexture.GetTexture(mainUI.manifestTextures, n);

            if (tex != null)
            {
                CachedSprite csprite = new CachedSprite();
                tex.wrapModeU = TextureWrapMode.Repeat;
                tex.wrapModeV = TextureWrapMode.Repeat;

                csprite.sprite = Sprite.Create(tex, new Rect(Vector2.zero, new Vector2(tex.width, tex.height)), new Vector2(0.5f, 0.5f), 100, 0, SpriteMeshType.Tight, borders);
                csprite.name = n;

                Dictionary<Vector4, CachedSprite> d = null;
                if (sprites.TryGetValue(n, out d) == false)
                {
                    d = new Dictionary<Vector4, CachedSprite>();
                    sprites.Add(n, d);
                }
                d.Add(borders, csprite);

                return csprite.sprite;
            }
            return null;
        }

        public class CachedSprite
        {
            public Sprite sprite;
            public string name;
        }
    }
}
