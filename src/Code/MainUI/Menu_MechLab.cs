/*
 * Builds the whole mech lab screen in one constructor. The right side holds a chassis list and a
 * variants list with New, Clone, Save and Delete buttons. The left side holds the chassis data and
 * a description editor, the center shows a rendered mech view with stats, and a bottom bar
 * switches pages or closes the screen. Button handlers are closures that read the shared fields
 * diagram, workingChassis, allVariants and editingIndex only when clicked, so they can be wired
 * before diagram and stockpileUI exist. New, Clone and Save write a variant as VariantMini JSON
 * under persistentDataPath/variants/<chassis>/<name>.json and keep allVariants in step. The panels
 * and the pose stage with its lights and camera all hang under main, so destroying main on Done
 * removes them together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Mech;

public partial class MainUI : MonoBehaviour
{
    public partial class MechLab
    {
        /// <summary>
        /// m is the variant to open; when it is null, a fresh variant of the quick-settings chassis
        /// is built. preselMech becomes editingIndex, the slot in Main.variantSelection that a
        /// chassis click overwrites.
        /// </summary>
        public MechLab(Variant m, int preselMech = 0)
        {
            _allVariants = null;

            // When no variant is passed in, one is built for Main.reader.quickSettings.chassis, so
            // m is non-null for the rest of the constructor, where m.chassis is read again for the
            // variants list and the mech view and m goes to the diagram.
            if (m == null)
            {
                m = new Variant(Main.reader.quickSettings.chassis, true);
            }
            if (m != null)
            {
                // workingChassis is the chassis the variants buttons act on; New, Clone, Save and
                // Delete all build their folder path and dictionary lookup from it.
                workingChassis = m.chassis;
            }

            // main is the black full-screen root, sized uiWidth by uiHeight. Every panel below is
            // parented to it, directly or through right, mid or left, so Done can remove the
            // screen by destroying this one object.
            main = CreateImageRect(MainUI.mainUI.transform);
            main.color = Color.black;
            SetRectSize(main.rectTransform, uiWidth, uiHeight);

            // Right third: the pivot on its right edge and x = uiWidth/2 put that edge on main's
            // right edge. Its children measure their localPosition from that right-edge center
            // point.
            right = CreateImageRect(main.rectTransform);
            right.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
            // Clamp stops the panel texture from wrapping, so edge pixels are not sampled from the
            // opposite side.
            right.sprite.texture.wrapMode = TextureWrapMode.Clamp;
            right.gameObject.name = "Right";
            SetRectSize(right.rectTransform, uiWidth / 3, uiHeight);
            right.rectTransform.pivot = new Vector2(1f, 0.5f);
            right.rectTransform.localPosition = new Vector3(uiWidth / 2, 0, 0);

            ZFont largeWhiteFont = ZFont.GetByName(MainUI.mainUI.fonts, "lab_large_white");
            ZFont largeGreenFont = ZFont.GetByName(MainUI.mainUI.fonts, "lab_large_green");
            ZFont stringGreenFont = ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_green");

            chassisPanel = CreateEmptyRect(right.rectTransform);
            
            // Read after SetRectSize, so the offsets below use the right panel's final size.
            float rightWidth = right.rectTransform.rect.width;
            float rightHeight = right.rectTransform.rect.height;
            // Height is (uiHeight/2 - uiHeight/4) * 1.2 = 0.3 * uiHeight; with uiHeight 1080 that
            // is 324. Width is 0.85 of a third of uiWidth.
            SetRectSize(chassisPanel, uiWidth / 3 * 0.85f, (uiHeight / 2 - uiHeight / 4) * 1.2f);
            // The offset is from right's right-edge pivot. x = -0.4625 * rightWidth lands just
            // right of the panel's middle, which is at -0.5. y = 0.19 * rightHeight puts it above
            // center; the variants panel uses the same y negated.
            chassisPanel.localPosition = new Vector3(-(rightWidth / 2) * 0.925f, (rightHeight / 2) * 0.38f, 0);
            // The vertical group stacks the title over the scroll list. childControlHeight lets
            // the list's flexibleHeight take whatever height the title leaves.
            VerticalLayoutGroup cpVLG = chassisPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            cpVLG.childForceExpandHeight = false;
            cpVLG.childForceExpandWidth = true;
            cpVLG.childControlHeight = true;
            cpVLG.spacing = 8;

            Text cpText = CreateTextRect(largeWhiteFont, chassisPanel);
            cpText.raycastTarget = false;
            LayoutElement cpLE = cpText.gameObject.AddComponent<LayoutElement>();
            cpText.text = "Mech name";

            // The list's own background and scrollbar track are made clear; the scrollbar's target
            // image gets the mLabContainer3 sprite.
            ScrollRect cpList = MainUI.mainUI.NewScrollRect();
            cpList.transform.SetParent(chassisPanel, false);
            LayoutElement cpLayout = cpList.gameObject.AddComponent<LayoutElement>();
            cpLayout.flexibleHeight = 1f;
            cpList.gameObject.GetComponent<Image>().color = Color.clear;
            cpList.verticalScrollbar.image.sprite = MainUI.mainUI.mLabContainer3;
            cpList.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;

            cpLayout = cpList.gameObject.AddComponent<LayoutElement>();
            cpLayout.flexibleHeight = 1f;

            // Rows go into mechListBottom inside content. The content's ContentSizeFitter grows it
            // to the rows' preferred height, which is what gives the ScrollRect something to
            // scroll.
            Image mechListBottom = CreateImageRect(cpList.content);
            cpList.content.gameObject.AddComponent<VerticalLayoutGroup>();
            ContentSizeFitter csf = cpList.content.gameObject.AddComponent<ContentSizeFitter>();
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

            mechListBottom.color = Color.clear;
            mechListBottom.raycastTarget = false;
            VerticalLayoutGroup mechListLayout = mechListBottom.gameObject.AddComponent<VerticalLayoutGroup>();
            mechListLayout.padding.right = mechListLayout.padding.left = 4;
            mechListLayout.spacing = 2;
            mechListLayout.childControlHeight = true;

            // Casts each integer 0 through 18 to Chassis and builds one row per value, except
            // Elemental.
            for (int i = 0; i < 19; ++i)
            {
                // enumChas is declared inside the loop, so each row's click closure captures its
                // own chassis value rather than the last one.
                Chassis enumChas = (Chassis)i;

                if (enumChas != Chassis.Elemental)
                {
                    Image mechPanel = CreateImageRect(mechListBottom.rectTransform);
                    mechPanel.sprite = MainUI.mainUI.mLabContainer4;
                    mechPanel.type = Image.Type.Simple;
                    mechPanel.color = Color.clear;
                    MechLabLitItem mlli = mechPanel.gameObject.AddComponent<MechLabLitItem>();
                    mlli.litItemType = MechLabLitItem.LitItemType.Chassis;
                    mlli.myRef = enumChas;
                    RectTransform mechPanelRect = mechPanel.rectTransform;
                    // Row layout, left to right: name, a spacer with flexibleWidth 1 that pushes
                    // the rest to the right end, the tonnage, and a fixed 20-unit gap. Each row
                    // asks for 32 units of height.
                    HorizontalLayoutGroup listItemLayout = mechPanelRect.gameObject.AddComponent<HorizontalLayoutGroup>();
                    listItemLayout.childForceExpandHeight = false;
                    listItemLayout.childForceExpandWidth = false;
                    listItemLayout.childControlHeight = true;
                    listItemLayout.childControlWidth = true;
                    listItemLayout.childAlignment = TextAnchor.MiddleCenter;
                    listItemLayout.padding.left = 12;
                    LayoutElement listItemLE = mechPanelRect.gameObject.AddComponent<LayoutElement>();
                    listItemLE.preferredHeight = 32;

                    Text mechItemName = CreateTextRect(largeGreenFont, mechPanelRect);
                    LayoutElement itemNameLayout = mechItemName.gameObject.AddComponent<LayoutElement>();
                    mechItemName.text = enumChas.ToString();
                    mechItemName.raycastTarget = false;

                    // Clicking a row shows that chassis's mech and refills the variants list. It
                    // then loads the first variant allVariants holds for that chassis into the
                    // diagram and stores diagram.variant in Main.variantSelection at editingIndex.
                    mechPanel.gameObject.AddComponent<Button>().onClick.AddListener(() => {

                        MechVisualUpdate(enumChas);

                        VarlistRefill(enumChas);

                        // The foreach with break reads only the first entry the dictionary
                        // enumerates. If the chassis has no variants, nothing is reset and the
                        // next line stores whatever the diagram already holds.
                        foreach (KeyValuePair<string, Variant> key in allVariants[enumChas])
                        {
                            ResetVariantDiagram(key.Value);
                            break;
                        }

                        // editingIndex is assigned at the end of the constructor; this handler
                        // reads it only at click time.
                        Main.variantSelection[editingIndex] = diagram.variant;
                        return;
                    });

                    Image portraitPlaceholder = CreateImageRect(mechPanelRect);
                    LayoutElement phLayout = portraitPlaceholder.gameObject.AddComponent<LayoutElement>();
                    phLayout.flexibleWidth = 1;
                    portraitPlaceholder.raycastTarget = false;

                    Text mechItemTonnage = CreateTextRect(largeGreenFont, mechPanelRect);
                    LayoutElement itemTonnageLayout = mechItemTonnage.gameObject.AddComponent<LayoutElement>();
                    // Tonnage is derived from the chassis's DFN data through GetMechDFN and
                    // TonnageFromDFN, then shown with default float formatting.
                    float itemTonnageFloat = TonnageFromDFN(enumChas, GetMechDFN(enumChas));
                    mechItemTonnage.text = itemTonnageFloat.ToString();
                    mechItemTonnage.raycastTarget = false;

                    GameObject rightEdgeSpace = CreateEmptyRect(mechPanelRect).gameObject;
                    LayoutElement rightEdgeSpaceLayout = rightEdgeSpace.AddComponent<LayoutElement>();
                    rightEdgeSpaceLayout.preferredWidth = 20;
                }
            }

            // The variants panel mirrors the chassis panel: same size and x, but y is -0.19 of the
            // right panel's height, below center instead of above.
            variantsPanel = CreateEmptyRect(right.rectTransform);
            float vaWidth = right.rectTransform.rect.width;
            float vaHeight = right.rectTransform.rect.height;
            SetRectSize(variantsPanel, uiWidth / 3 * 0.85f, (uiHeight / 2 - uiHeight / 4) * 1.2f);
            variantsPanel.localPosition = new Vector3(-(vaWidth / 2) * 0.925f, -(vaHeight / 2) * 0.38f, 0);
            VerticalLayoutGroup vaVLG = variantsPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            vaVLG.childForceExpandHeight = false;
            vaVLG.childForceExpandWidth = true;
            vaVLG.childControlHeight = true;
            vaVLG.spacing = 8;

            Text vaText = CreateTextRect(largeWhiteFont, variantsPanel);
            vaText.raycastTarget = false;
            LayoutElement vaLE = vaText.gameObject.AddComponent<LayoutElement>();
            vaText.text = "VARIANTS";

            {
                ScrollRect variantsList = MainUI.mainUI.NewScrollRect();
                variantsList.transform.SetParent(variantsPanel, false);
                // Unlike the chassis list, this list keeps a half-transparent black background
                // (alpha 0.5).
                variantsList.gameObject.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
                variantsList.verticalScrollbar.image.sprite = MainUI.mainUI.mLabContainer3;
                variantsList.verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
                variantsList.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;

                // varContent is the row container inside the variants list; New and Clone insert
                // their name fields into it.
                varContent = CreateImageRect(variantsList.content);
                variantsList.content.gameObject.AddComponent<VerticalLayoutGroup>();
                ContentSizeFitter csf2 = variantsList.content.gameObject.AddComponent<ContentSizeFitter>();
                csf2.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                csf2.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

                varContent.color = Color.clear;
                varContent.raycastTarget = false;
                VerticalLayoutGroup listLayout = varContent.gameObject.AddComponent<VerticalLayoutGroup>();
                listLayout.padding.right = listLayout.padding.left = 4;
                listLayout.spacing = 2;
                listLayout.childControlHeight = true;

                variantsList.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;

                // Lists the variants of the chassis the lab opened with.
                VarlistRefill(m.chassis);

                // The button bar is created after the list in variantsPanel's vertical group, so
                // it sits below the list. Its four text buttons are New, Clone, Save and Delete,
                // in that order, 24 units apart.
                RectTransform seshButtonsBar = CreateEmptyRect(variantsPanel);
                HorizontalLayoutGroup sbbLayout = seshButtonsBar.gameObject.AddComponent<HorizontalLayoutGroup>();
                sbbLayout.childControlHeight = true;
                sbbLayout.childForceExpandHeight = false;
                sbbLayout.childControlWidth = true;
                sbbLayout.childForceExpandWidth = false;
                sbbLayout.spacing = 24;
                LayoutElement sbbLE = seshButtonsBar.gameObject.AddComponent<LayoutElement>();

                Text new_Txt = CreateTextRect(stringGreenFont, seshButtonsBar);
                new_Txt.text = "New";

                // New adds an editable name field at the top of the list, scrolls to the top and
                // selects the field. The variant itself is built only when editing ends.
                new_Txt.gameObject.AddComponent<Button>().onClick.AddListener(() => {
                    InputField iField = MainUI.mainUI.NewInputField();
                    iField.transform.SetParent(varContent.transform);
                    iField.text = workingChassis.ToString() + " variant";
                    iField.ForceLabelUpdate();
                    iField.characterLimit = 24;
                    // onEndEdit fires on submit or when the field loses focus. If that name is
                    // already saved for workingChassis, the handler returns early and the field
                    // stays in the list.
                    iField.onEndEdit.AddListener(delegate (string a) {
                        if (VariantNameTaken(iField.text)) return;
                        // The new variant is built from workingChassis with the same true flag the
                        // constructor uses for its default variant.
                        Variant cloned = new Variant(workingChassis, true);
                        cloned.name = iField.text;
                        // Files go to persistentDataPath/variants/<chassis>/<name>.json, and the
                        // folder is created on the first save. A name such as "My build" is
                        // written to .../variants/<chassis>/My build.json.
                        string dirPath = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
                        if (!Directory.Exists(dirPath))
                        {
                            Directory.CreateDirectory(dirPath);
                        }
                        // Assigning the Variant to VariantMini runs a conversion. The VariantMini
                        // is what JsonUtility serializes, pretty-printed because of the true
                        // argument.
                        VariantMini vMini = cloned;
                        File.WriteAllText(dirPath + "/" + iField.text + ".json", JsonUtility.ToJson(vMini, true));

                        // Creates this chassis's dictionary on first use. The VariantNameTaken
                        // check above is what keeps d.Add from throwing on a duplicate key.
                        Dictionary<string, Variant> d = null;
                        allVariants.TryGetValue(workingChassis, out d);
                        if (d == null)
                        {
                            d = new Dictionary<string, Variant>();
                            allVariants.Add(workingChassis, d);
                        }

                        d.Add(iField.text, cloned);

                        // Hands the new variant to ResetVariantDiagram, then refills the list for
                        // workingChassis.
                        ResetVariantDiagram(cloned);

                        VarlistRefill(workingChassis);
                    });
                    // The field gets the same 32-unit height as a row. Selecting it through the
                    // EventSystem activates it, so the user can type at once.
                    iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32;
                    EventSystem.current.SetSelectedGameObject(iField.gameObject);
                    variantsList.verticalNormalizedPosition = 1;
                    iField.transform.SetAsFirstSibling();
                });

                Text clone_Txt = CreateTextRect(stringGreenFont, seshButtonsBar);
                clone_Txt.text = "Clone";

                // Clone works like New, but only while the diagram shows a variant, and its
                // starting name ends in "cloned variant".
                clone_Txt.gameObject.AddComponent<Button>().onClick.AddListener(() => {
                    if (diagram != null && diagram.variant != null)
                    {
                        InputField iField = MainUI.mainUI.NewInputField();
                        iField.transform.SetParent(varContent.transform);
                        iField.text = workingChassis.ToString() + " cloned variant";
                        iField.ForceLabelUpdate();
                        iField.characterLimit = 24;
                        iField.onEndEdit.AddListener(delegate (string a) {
                            if (VariantNameTaken(iField.text)) return;
                            // The double cast runs the Variant-to-VariantMini and
                            // VariantMini-to-Variant conversions. The result takes the typed name
                            // and is saved and listed exactly as in New.
                            Variant cloned = (Variant)(VariantMini)diagram.variant;
                            cloned.name = iField.text;
                            string dirPath = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
                            if (!Directory.Exists(dirPath))
                            {
                                Directory.CreateDirectory(dirPath);
                            }
                            VariantMini vMini = cloned;
                            File.WriteAllText(dirPath + "/" + iField.text + ".json", JsonUtility.ToJson(vMini, true));

                            Dictionary<string, Variant> d = null;
                            allVariants.TryGetValue(workingChassis, out d);
                            if (d == null)
                            {
                                d = new Dictionary<string, Variant>();
                                allVariants.Add(workingChassis, d);
                            }

                            d.Add(iField.text, cloned);

                            ResetVariantDiagram(cloned);

                            VarlistRefill(workingChassis);
                        });
                        iField.gameObject.AddComponent<LayoutElement>().preferredHeight = 32;
                        EventSystem.current.SetSelectedGameObject(iField.gameObject);
                        variantsList.verticalNormalizedPosition = 1;
                        iField.transform.SetAsFirstSibling();
                    }
                });

                Text save_Txt = CreateTextRect(stringGreenFont, seshButtonsBar);
                save_Txt.text = "Save";

                // Save writes the shown variant to its JSON file, using the dictionary key that
                // maps to diagram.variant as the file name. Read-only variants are refused with a
                // message telling the user to clone them.
                save_Txt.gameObject.AddComponent<Button>().onClick.AddListener(() => {
                    if (diagram != null)
                    {
                        if (!diagram.variant.readOnly)
                        {
                            Dictionary<string, Variant> d = null;
                            allVariants.TryGetValue(workingChassis, out d);
                            if (d != null)
                            {
                                // Finds the key by comparing each value to diagram.variant with
                                // ==. If no key maps to the shown variant, nothing is written and
                                // no message is shown.
                                foreach (KeyValuePair<string, Variant> kvp in d)
                                {
                                    if (kvp.Value == diagram.variant)
                                    {
                                        string dirPath = Application.persistentDataPath + "/variants/" + workingChassis.ToString();
                                        if (!Directory.Exists(dirPath))
                                        {
                                            Directory.CreateDirectory(dirPath);
                                        }
                                        VariantMini vMini = diagram.variant;
                                        File.WriteAllText(dirPath + "/" + kvp.Key + ".json", JsonUtility.ToJson(vMini, true));
                                        // GetFileNameWithoutExtension only trims text after a
                                        // final dot in the key, so a plain name such as "My build"
                                        // is shown unchanged.
                                        MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(kvp.Key) + " saved");
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageBox.QuickMessageBox("Stock variants must be cloned before\ndoing any changes to them.");
                        }
                    }
                });

                Text delete_Txt = CreateTextRect(stringGreenFont, seshButtonsBar);
                delete_Txt.text = "Delete";

                // Delete removes the shown variant's file and its dictionary entry, then shows the
                // first remaining variant of the chassis and refills the list. Read-only variants
                // are refused with a message.
                delete_Txt.gameObject.AddComponent<Button>().onClick.AddListener(() => { 
                    if (diagram != null && diagram.variant != null)
                    {
                        if (!diagram.variant.readOnly)
                        {
                            Dictionary<string, Variant> d = null;
                            allVariants.TryGetValue(workingChassis, out d);

                            // The key is collected here and removed after the loop, so the
                            // dictionary is not changed while it is being enumerated.
                            string pendingRemoval = null;
                            if (d != null)
                            {
                                foreach (KeyValuePair<string, Variant> kvp in d)
                                {
                                    if (kvp.Value == diagram.variant)
                                    {
                                        string itemPath = Application.persistentDataPath + "/variants/" + workingChassis.ToString() + "/" + kvp.Key + ".json";
                                        // If the file is missing, the loop stops with
                                        // pendingRemoval still null. The entry then stays in
                                        // memory, and no message is shown.
                                        if (!File.Exists(itemPath))
                                        {
                                            break;
                                        }
                                        File.Delete(itemPath);
                                        pendingRemoval = kvp.Key;
                                        MessageBox.QuickMessageBox("Variant " + Path.GetFileNameWithoutExtension(kvp.Key) + " deleted.");
                                        break;
                                    }
                                }
                            }

                            if (pendingRemoval != null)
                            {
                                d.Remove(pendingRemoval);

                                // Shows the first variant the dictionary enumerates. With none
                                // left, ResetVariantDiagram is not called.
                                foreach (Variant item in d.Values)
                                {
                                    ResetVariantDiagram(item);
                                    break;
                                }
                                VarlistRefill(workingChassis);
                            }
                        }
                        else
                        {
                            MessageBox.QuickMessageBox(diagram.variant.name + " is a stock variant\nand cannot be removed.");
                        }
                    }
                });
            }

            // The mid third is centered on main. Its vertical group places the children it
            // controls, while the mech image opts out through ignoreLayout.
            mid = CreateImageRect(main.rectTransform);
            mid.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_center");
            mid.sprite.texture.wrapMode = TextureWrapMode.Clamp;
            mid.gameObject.name = "Mid";
            SetRectSize(mid.rectTransform, uiWidth / 3, uiHeight);
            mid.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            mid.rectTransform.localPosition = new Vector3(0, 0, 0);
            VerticalLayoutGroup vgIn = mid.gameObject.AddComponent<VerticalLayoutGroup>();
            vgIn.childForceExpandWidth = true;
            vgIn.childForceExpandHeight = false;
            vgIn.childControlHeight = false;
            vgIn.childAlignment = TextAnchor.MiddleLeft;

            // The stats block is parented to main, mid's parent, so mid's layout group does not
            // place it. Its bottom pivot and y = -uiHeight/2 + uiHeight*0.125 set its bottom edge
            // on top of the bottom bar, which is uiHeight*0.125 tall. With uiHeight 1080 that is y
            // -405, above a bar spanning -540 to -405.
            RectTransform panelOvrInfo = CreateEmptyRect(mid.rectTransform.parent);
            panelOvrInfo.pivot = new Vector2(0.5f, 0f);
            panelOvrInfo.localPosition = new Vector3(0, -uiHeight / 2 + uiHeight * 0.125f, 0);
            // Height is 0.76 of a quarter of uiHeight (0.19 * uiHeight), with 32 units of padding
            // on every side.
            SetRectSize(panelOvrInfo, uiWidth / 3, (uiHeight / 4) * 0.76f);
            VerticalLayoutGroup ovrInfoVLG = panelOvrInfo.gameObject.AddComponent<VerticalLayoutGroup>();
            ovrInfoVLG.childControlHeight = true;
            ovrInfoVLG.childControlWidth = true;
            ovrInfoVLG.childForceExpandHeight = false;
            ovrInfoVLG.childForceExpandWidth = true;
            ovrInfoVLG.padding.left = 32;
            ovrInfoVLG.padding.right = ovrInfoVLG.padding.left;
            ovrInfoVLG.padding.top = ovrInfoVLG.padding.left;
            ovrInfoVLG.padding.bottom = ovrInfoVLG.padding.left;

            Text dataLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "lab_large_white"), panelOvrInfo);
            dataLabel.text = "'MECH DATA";
            dataLabel.alignment = TextAnchor.UpperLeft;
            dataLabel.raycastTarget = false;

            // Overflow lets extra lines draw past the rect instead of being cut off. errorStats
            // starts empty and uses the red font.
            mainStats = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "mech_string"), panelOvrInfo);
            mainStats.text = "Tons used:";
            mainStats.alignment = TextAnchor.UpperRight;
            mainStats.raycastTarget = false;
            mainStats.gameObject.AddComponent<Shadow>();
            mainStats.verticalOverflow = VerticalWrapMode.Overflow;
            errorStats = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_red"), panelOvrInfo);
            errorStats.text = "";
            errorStats.alignment = TextAnchor.UpperRight;
            errorStats.raycastTarget = false;
            errorStats.gameObject.AddComponent<Shadow>();
            errorStats.verticalOverflow = VerticalWrapMode.Overflow;

            // The left third is created under mid, then moved to main. localPosition is set after
            // SetParent, so the move keeps no old offset. The pivot on its left edge and x =
            // -uiWidth/2 put that edge on main's left edge.
            left = CreateImageRect(mid.rectTransform);
            left.sprite = MainUI.mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
            left.sprite.texture.wrapMode = TextureWrapMode.Clamp;
            left.gameObject.name = "Left";
            SetRectSize(left.rectTransform, uiWidth / 3, uiHeight);
            left.rectTransform.pivot = new Vector2(0f, 0.5f);
            left.rectTransform.SetParent(main.rectTransform);
            left.rectTransform.localPosition = new Vector3(-(uiWidth / 2), 0, 0);

            // The header prefabs at indices 5 and 6 are attached with worldPositionStays false.
            // They are placed at the top edge (y = uiHeight/2) of the left and right panels.
            topLeftInfo = UnityEngine.Object.Instantiate(MainUI.mainUI.prefabs[5]).GetComponent<RectTransform>();
            topLeftInfo.SetParent(left.rectTransform, false);
            topLeftInfo.localPosition = new Vector3(0, uiHeight / 2, 0);

            topRightInfo = UnityEngine.Object.Instantiate(MainUI.mainUI.prefabs[6]).GetComponent<RectTransform>();
            topRightInfo.SetParent(right.rectTransform, false);
            topRightInfo.localPosition = new Vector3(0, uiHeight / 2, 0);

            LanceIconsCreate();

            loadoutPanel = CreateEmptyRect(left.rectTransform);
            float lpWidth = left.rectTransform.rect.width;
            float lpHeight = left.rectTransform.rect.height;
            // loadoutPanel spans the left third's width and 0.675 of uiHeight. x = lpWidth/2 from
            // left's left-edge pivot centers it horizontally, and y 0 centers it vertically.
            SetRectSize(loadoutPanel, uiWidth / 3, uiHeight * 0.675f);
            loadoutPanel.localPosition = new Vector3((lpWidth / 2), 0, 0);
            VerticalLayoutGroup lpVLG = loadoutPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            lpVLG.childForceExpandHeight = false;
            lpVLG.childForceExpandWidth = true;
            lpVLG.childControlHeight = true;
            lpVLG.padding = new RectOffset(10, 10, 10, 10);

            Text loadoutIdentifier = CreateTextRect(largeWhiteFont, loadoutPanel);
            loadoutIdentifier.text = "CHASSIS DATA";

            loadoutStats = CreateTextRect(stringGreenFont, loadoutPanel);

            loadoutDescription = CreateInputField(stringGreenFont, loadoutPanel);
            loadoutDescription.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1f;
            loadoutDescription.textComponent.alignment = TextAnchor.UpperLeft;
            // Description edits are stored in diagram.variant only when it is not read-only. They
            // reach the JSON file when Save runs.
            loadoutDescription.onEndEdit.AddListener(delegate (string a) {
                if (diagram.variant != null && !diagram.variant.readOnly)
                {
                    diagram.variant.description = loadoutDescription.text;
                }
            });
            loadoutDescription.lineType = InputField.LineType.MultiLineNewline;

            // Bottom bar: 0.9 of uiWidth wide and 0.125 of uiHeight tall, with its bottom edge on
            // main's bottom edge. Children are bottom-aligned, 96 units apart.
            bottom = CreateImageRect(main.rectTransform);
            SetRectSize(bottom.rectTransform, uiWidth * 0.9f, uiHeight * 0.125f);
            bottom.rectTransform.pivot = new Vector2(0.5f, 0f);
            bottom.rectTransform.localPosition = new Vector3(0, -(uiHeight / 2), 0);
            bottom.color = Color.clear;
            HorizontalLayoutGroup menuButtons = bottom.gameObject.AddComponent<HorizontalLayoutGroup>();
            menuButtons.childControlHeight = false;
            menuButtons.childForceExpandHeight = false;
            menuButtons.childForceExpandWidth = false;
            menuButtons.childAlignment = TextAnchor.LowerCenter;
            menuButtons.spacing = 96;

            // menuEdgeLeft is an invisible spacer with flexibleWidth 1 and preferred width 0.
            // After the sibling moves below, it is the fourth child and pushes Done to the right
            // end.
            Image menuEdgeLeft = CreateImageRect(bottom.rectTransform);
            menuEdgeLeft.color = Color.clear;
            LayoutElement mebLE = menuEdgeLeft.gameObject.AddComponent<LayoutElement>();
            mebLE.flexibleWidth = 1;
            mebLE.preferredWidth = 0;
            // Computed once: 64 units up in bottom's local space, turned into a world vector. Each
            // hover label is shifted by it from its icon's origin.
            Vector3 iconAssetOffset = bottom.rectTransform.TransformVector(new Vector3(0, 64, 0));

            {
                // All four glows are declared before any is built, so each click handler can clear
                // the others, including those assigned later. The closures read these variables
                // only when clicked.
                Image glow1 = null;
                Image glow2 = null;
                Image glow3 = null;
                Image glow4 = null;
                Image glowInstance = null;
                Sprite iconSprite = null;
                Image newButton = null;
                // nBInstance reads glowInstance and iconSprite and writes newButton. Each block
                // therefore sets the first two before calling it and uses newButton right after,
                // before the next block overwrites it. The icon is sized to its sprite, pivoted at
                // its bottom and placed 16 units below the glow's pivot.
                void nBInstance()
                {
                    newButton = CreateImageRect(glowInstance.rectTransform);
                    newButton.color = Color.white;
                    newButton.sprite = iconSprite;
                    SetRectSize(newButton.rectTransform, newButton.sprite.rect.width, newButton.sprite.rect.height);
                    newButton.rectTransform.pivot = new Vector2(0.5f, 0f);
                    newButton.rectTransform.localPosition = new Vector3(0f, -16, 0f);
                }
                {
                    // glow3 belongs to the Weapon grouping button. Its glow starts clear and turns
                    // white while its page is active.
                    glow3 = CreateImageRect(bottom.rectTransform);
                    glow3.color = Color.clear;
                    glow3.sprite = MainUI.mainUI.sprite_Mechlab_glow;
                    MainUI.SetRectSizeToSprite(glow3);
                    glowInstance = glow3;
                    iconSprite = MainUI.mainUI.sprite_Mechlab_Groups_green;
                    nBInstance();

                    Text tLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "mech_string"), newButton.transform);
                    tLabel.rectTransform.localPosition = Vector3.zero;
                    tLabel.text = "Weapon grouping";
                    tLabel.alignment = TextAnchor.MiddleCenter;
                    tLabel.rectTransform.Translate(iconAssetOffset);
                    tLabel.raycastTarget = false;
                    // The label starts hidden; UIHoverTool shows it only while the pointer is over
                    // the icon, and plays the rollover sound.
                    tLabel.gameObject.SetActive(false);
                    LayoutElement glow3Layout = glow3.gameObject.AddComponent<LayoutElement>();
                    glow3Layout.flexibleWidth = 0;
                    // flexibleWidth 0 with preferredWidth equal to the glow sprite's width keeps
                    // each button at the sprite's width in the bar.
                    glow3Layout.preferredWidth = glow3.sprite.rect.width;

                    Button btn = newButton.gameObject.AddComponent<Button>();
                    // Switching to Groups hides the stockpile items and leaves only glow3 lit.
                    btn.onClick.AddListener(() => {
                        page = MechLab.Page.Groups;
                        HideAllStockpileItems();
                        glow2.color = Color.clear;
                        glow1.color = Color.clear;
                        glow3.color = Color.white;
                        Sound_Select();
                    });
                    // SpriteSwap uses the red sprite for the pressed, selected and highlighted
                    // states, so the green icon turns red on hover, on click and while selected.
                    btn.transition = Selectable.Transition.SpriteSwap;
                    SpriteState glowState = new SpriteState();
                    glowState.pressedSprite = MainUI.mainUI.sprite_Mechlab_Groups_red;
                    glowState.selectedSprite = glowState.pressedSprite;
                    glowState.highlightedSprite = glowState.pressedSprite;
                    btn.spriteState = glowState;
                    UIHoverTool hoverTool = btn.gameObject.AddComponent<UIHoverTool>();
                    hoverTool.HoverCommands += () =>
                    {
                        Sound_Rollover();
                        tLabel.gameObject.SetActive(true);
                    };
                    hoverTool.ExitCommands += () =>
                    {
                        tLabel.gameObject.SetActive(false);
                    };
                }
                // Sibling order, step by step. glow3 moving first gives [glow3, spacer]. glow2 and
                // then glow1 are each moved first after being added, giving [glow1, glow2, glow3,
                // spacer]. glow4 is set last, so the three page buttons sit on the left and Done
                // sits alone at the right.
                glow3.rectTransform.SetAsFirstSibling();
                {
                    // glow2 belongs to the Customize button, which opens the Weapons page.
                    glow2 = CreateImageRect(bottom.rectTransform);
                    glow2.color = Color.clear;
                    glow2.sprite = MainUI.mainUI.sprite_Mechlab_glow;
                    MainUI.SetRectSizeToSprite(glow2);
                    glowInstance = glow2;
                    iconSprite = MainUI.mainUI.sprite_Mechlab_mainEdit_green;
                    nBInstance();

                    Text tLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "mech_string"), newButton.transform);
                    tLabel.rectTransform.localPosition = Vector3.zero;
                    tLabel.text = "Customize";
                    tLabel.alignment = TextAnchor.MiddleCenter;
                    tLabel.rectTransform.Translate(iconAssetOffset);
                    tLabel.raycastTarget = false;
                    tLabel.gameObject.SetActive(false);
                    LayoutElement glow2Layout = glow2.gameObject.AddComponent<LayoutElement>();
                    glow2Layout.flexibleWidth = 0;
                    glow2Layout.preferredWidth = glow2.sprite.rect.width;

                    Button btn = newButton.gameObject.AddComponent<Button>();
                    btn.onClick.AddListener(() => {
                        // Entering the Weapons page resets stockpileUI.filters to None before
                        // lighting only glow2.
                        page = MechLab.Page.Weapons;
                        stockpileUI.filters = CriticalBlueprint.Filter.None;
                        weaponTypeDisplay = weaponTypeDisplay;
                        glow1.color = Color.clear;
                        glow3.color = Color.clear;
                        glow2.color = Color.white;
                        Sound_Select();
                    });
                    btn.transition = Selectable.Transition.SpriteSwap;
                    SpriteState glowState = new SpriteState();
                    glowState.pressedSprite = MainUI.mainUI.sprite_Mechlab_mainEdit_red;
                    glowState.selectedSprite = glowState.pressedSprite;
                    glowState.highlightedSprite = glowState.pressedSprite;
                    btn.spriteState = glowState;
                    UIHoverTool hoverTool = btn.gameObject.AddComponent<UIHoverTool>();
                    hoverTool.HoverCommands += () =>
                    {
                        Sound_Rollover();
                        tLabel.gameObject.SetActive(true);
                    };
                    hoverTool.ExitCommands += () =>
                    {
                        tLabel.gameObject.SetActive(false);
                    };
                }
                glow2.rectTransform.SetAsFirstSibling();
                {
                    // glow1 belongs to the Overview button. Unlike the other three, its color is
                    // not set to clear, so it keeps the color CreateImageRect gives it.
                    glow1 = CreateImageRect(bottom.rectTransform);
                    glow1.sprite = MainUI.mainUI.sprite_Mechlab_glow;
                    MainUI.SetRectSizeToSprite(glow1);
                    glowInstance = glow1;
                    iconSprite = MainUI.mainUI.sprite_Mechlab_overview_green;
                    nBInstance();

                    Text tLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "mech_string"), newButton.transform);
                    tLabel.rectTransform.localPosition = Vector3.zero;
                    tLabel.text = "Chassis and overview";
                    tLabel.alignment = TextAnchor.MiddleCenter;
                    tLabel.rectTransform.Translate(iconAssetOffset);
                    tLabel.raycastTarget = false;
                    tLabel.gameObject.SetActive(false);
                    LayoutElement glow1Layout = glow1.gameObject.AddComponent<LayoutElement>();
                    glow1Layout.flexibleWidth = 0;
                    glow1Layout.preferredWidth = glow1.sprite.rect.width;

                    Button btn = newButton.gameObject.AddComponent<Button>();
                    btn.onClick.AddListener(() => {
                        // Besides lighting only glow1, Overview calls OverviewText.
                        page = MechLab.Page.Overview;
                        glow2.color = Color.clear;
                        glow3.color = Color.clear;
                        glow1.color = Color.white;
                        Sound_Select();
                        OverviewText();
                    });
                    btn.transition = Selectable.Transition.SpriteSwap;
                    SpriteState glowState = new SpriteState();
                    glowState.pressedSprite = MainUI.mainUI.sprite_Mechlab_overview_red;
                    glowState.selectedSprite = glowState.pressedSprite;
                    glowState.highlightedSprite = glowState.pressedSprite;
                    btn.spriteState = glowState;
                    UIHoverTool hoverTool = btn.gameObject.AddComponent<UIHoverTool>();
                    hoverTool.HoverCommands += () =>
                    {
                        Sound_Rollover();
                        tLabel.gameObject.SetActive(true);
                    };
                    hoverTool.ExitCommands += () =>
                    {
                        tLabel.gameObject.SetActive(false);
                    };
                }
                glow1.rectTransform.SetAsFirstSibling();
                {
                    // glow4 belongs to the Done button. No handler ever changes its color.
                    glow4 = CreateImageRect(bottom.rectTransform);
                    glow4.color = Color.clear;
                    glow4.sprite = MainUI.mainUI.sprite_Mechlab_glow;
                    MainUI.SetRectSizeToSprite(glow4);
                    glowInstance = glow4;
                    iconSprite = MainUI.mainUI.sprite_Mechlab_AcceptGreen;
                    nBInstance();

                    Text tLabel = CreateTextRect(ZFont.GetByName(MainUI.mainUI.fonts, "mech_string"), newButton.transform);
                    tLabel.rectTransform.localPosition = Vector3.zero;
                    tLabel.text = "Done";
                    tLabel.alignment = TextAnchor.MiddleCenter;
                    tLabel.rectTransform.Translate(iconAssetOffset);
                    tLabel.raycastTarget = false;
                    tLabel.gameObject.SetActive(false);

                    LayoutElement glow4Layout = glow4.gameObject.AddComponent<LayoutElement>();
                    glow4Layout.flexibleWidth = 0;
                    glow4Layout.preferredWidth = glow4.sprite.rect.width;

                    Button btn = newButton.gameObject.AddComponent<Button>();
                    btn.onClick.AddListener(() => {
                        // Destroying main takes every child with it, including mechPoseStage and
                        // its lights and camera; Unity completes the destruction at the end of the
                        // frame. CloseDelegate runs only when it is set, and MainUI.mainUI.mechLab
                        // is cleared.
                        UnityEngine.Object.Destroy(main.gameObject);
                        if (CloseDelegate != null)
                        {
                            CloseDelegate.Invoke();
                        }
                        MainUI.mainUI.mechLab = null;
                    });
                    btn.transition = Selectable.Transition.SpriteSwap;
                    SpriteState glowState = new SpriteState();
                    glowState.pressedSprite = MainUI.mainUI.sprite_Mechlab_AcceptRed;
                    glowState.selectedSprite = glowState.pressedSprite;
                    glowState.highlightedSprite = glowState.pressedSprite;
                    btn.spriteState = glowState;
                    UIHoverTool hoverTool = btn.gameObject.AddComponent<UIHoverTool>();
                    hoverTool.HoverCommands += () =>
                    {
                        Sound_Rollover();
                        tLabel.gameObject.SetActive(true);
                    };
                    hoverTool.ExitCommands += () =>
                    {
                        tLabel.gameObject.SetActive(false);
                    };
                }
                glow4.rectTransform.SetAsLastSibling();
            }

            MainUI.mainUI.mechLab = this;
            // The button handlers above use diagram and stockpileUI, which are created only now.
            // This works because the handlers read the fields at click time.
            diagram = new MechlabLayoutDiagram(m);
            stockpileUI = new ItemStockpileUI(this);
            TopLeftInfoUpdate();

            // mechPoseStage holds the lights and the camera that render the mech. Parenting it to
            // main.transform ties its lifetime to the screen.
            mechPoseStage = new GameObject();
            mechPoseStage.transform.SetParent(main.transform);
            Light mainLight = new GameObject().AddComponent<Light>();
            mainLight.transform.SetParent(mechPoseStage.transform);
            // Main light: a point light moved 13 up and 5 toward -z in world space, with range 28
            // and intensity 2. The fill light is moved 2 toward -z and keeps the default
            // intensity.
            mainLight.transform.Translate(0, 13f, -5f, Space.World);
            mainLight.type = LightType.Point;
            mainLight.range = 28f;
            mainLight.intensity = 2f;
            Light fillLight = new GameObject().AddComponent<Light>();
            fillLight.transform.SetParent(mechPoseStage.transform);
            fillLight.transform.Translate(0, 0, -2f, Space.World);
            fillLight.type = LightType.Point;
            fillLight.range = 28f;

            // Material data is set up before the first MechVisualUpdate draws the opening chassis.
            Main.reader.MechMaterialDataSetup();

            MechVisualUpdate(m.chassis);

            mechImg = CreateRawImageRect(mid.rectTransform);
            // The square render size scales 768 by uiWidth over 1920. The cast applies to uiWidth
            // before the integer math, so uiWidth 1280 gives 1280*768/1920 = 512 and 1920 gives
            // 768, with any remainder truncated.
            int w = (int)MainUI.uiWidth * 768 / 1920;
            int h = w;
            // ignoreLayout keeps mid's vertical group from placing the image, so it stays at mid's
            // center.
            mechImg.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            mechImg.rectTransform.localPosition = Vector3.zero;
            mechImg.raycastTarget = false;
            MainUI.SetRectSize(mechImg.rectTransform, w, h);

            // The camera renders into this texture, which has a 16-bit depth buffer, and the
            // RawImage displays it, so the 3D mech appears inside the UI.
            RenderTexture renderTexture = new RenderTexture(w, h, 16);
            mechImg.texture = renderTexture;

            Camera cam = new GameObject().AddComponent<Camera>();
            cam.rect = new Rect()
            {
                width = w,
                height = h
            };
            cam.forceIntoRenderTexture = true;
            cam.targetTexture = renderTexture;
            cam.gameObject.transform.SetParent(mechPoseStage.transform);
            cam.gameObject.transform.localRotation = Quaternion.identity;
            // The camera sits 5 up and 15 back along local -z in the stage, with identity
            // rotation, looking along +z.
            cam.gameObject.transform.localPosition = new Vector3(0, 5, -15);

            // info is a 192-wide box pivoted at its top-left corner. Its ContentSizeFitter makes
            // its height follow the text, and it starts inactive.
            info = CreateImageRect(main.rectTransform);
            info.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 192);
            info.rectTransform.pivot = new Vector2(0f, 1f);
            info.raycastTarget = false;


            VerticalLayoutGroup infoLayout = info.gameObject.AddComponent<VerticalLayoutGroup>();

            infoText = CreateTextRect(stringGreenFont, info.rectTransform);
            // Wrap breaks long text within the 192-unit width less 4 units of padding per side,
            // leaving 184 for the text.
            infoText.horizontalOverflow = HorizontalWrapMode.Wrap;

            infoLayout.childControlWidth = true;
            infoLayout.childForceExpandWidth = false;
            infoLayout.childControlHeight = true;
            infoLayout.childForceExpandHeight = false;
            infoLayout.padding.left = 4;
            infoLayout.padding.right = infoLayout.padding.left;
            infoLayout.padding.top = infoLayout.padding.left;
            infoLayout.padding.bottom = infoLayout.padding.left;
            infoLayout.spacing = 4;

            ContentSizeFitter infoLayoutCSF = info.gameObject.AddComponent<ContentSizeFitter>();
            infoLayoutCSF.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            info.gameObject.SetActive(false);

            // Default fills
            ArmorUI_Reset();

            // Default settings
            displayType = ItemDisplayType.Weapon;
            weaponTypeDisplay = CriticalBlueprint.WeaponType.Energy;
            // editingIndex chooses which Main.variantSelection slot the chassis buttons write; it
            // defaults to 0.
            editingIndex = preselMech;
        }

        // a variant of that name is already saved for the working chassis: the user is told so
        bool VariantNameTaken(string name)
        {
            // Only the working chassis's dictionary is checked. With no dictionary yet any name
            // passes, and the same name on another chassis is allowed, matching the per-chassis
            // folders. The message is shown here, so callers simply return.
            Dictionary<string, Variant> existing = null;
            if (allVariants.TryGetValue(workingChassis, out existing) && existing != null && existing.ContainsKey(name))
            {
                MessageBox.QuickMessageBox("Variant " + name + " already exists.");
                return true;
            }
            return false;
        }
    }
}
