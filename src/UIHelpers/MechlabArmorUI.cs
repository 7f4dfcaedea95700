/*
 * Drives the mechlab armor panel. It turns a layout holding one simple-part row and one front/rear
 * torso row into eleven sliders: the head, the front and rear of three torsos, and four limbs.
 * These sliders stay in step with the armor data of the Variant behind labVariant. SetUp builds
 * the rows once and wires each slider to PointsChanged, which moves points between a location and
 * the unassigned pool stored under ArmorPointLocation.None. Assigning labVariant after setup
 * pushes the stored totals and caps into the sliders. Update rewrites the tons and points labels
 * every frame, and tonnage changes in half-ton steps through the two button methods.
 */
using Mech3DotNet;
using UnityEngine;
using UnityEngine.UI;
using static Critical;
using static MainUI;

public class MechlabArmorUI : MonoBehaviour
{
    #region Variable and UI stuff
    /// <summary>
    /// Backing field for labVariant; the setter decides whether the sliders are refreshed on
    /// assignment.
    /// </summary>
    private MechlabLayoutDiagram _labVariant;

    public Button decreaseArmor;
    public Button increaseArmor;

    public Text armorTonsLabel;
    public Text armorPointsLabel;
    public Text unassignedPoints;

    public RectTransform main;

    public RectTransform largeLabel;
    public RectTransform doubleLabel;

    public RectTransform partLabels;
    /// <summary>
    /// Template row with one slider. It serves as the head row itself and is cloned for each arm
    /// and leg.
    /// </summary>
    public RectTransform partSimple;
    /// <summary>
    /// Template row with front and rear sliders. It serves as the left torso row and is cloned for
    /// the center and right torsos.
    /// </summary>
    public RectTransform partTorso;
    /// <summary>
    /// SetUp does not look up head, torsoLeft or torsoLeftB, so they must already point at the
    /// sliders inside the template rows before it runs.
    /// </summary>
    public NumericSlider head;

    public NumericSlider torsoLeft;
    public NumericSlider torsoCenter;
    public NumericSlider torsoRight;
    public NumericSlider torsoLeftB;
    public NumericSlider torsoCenterB;
    public NumericSlider torsoRightB;

    public NumericSlider armLeft;
    public NumericSlider armRight;
    public NumericSlider legLeft;
    public NumericSlider legRight;

    /// <summary>
    /// Labels that show the cap from MaxAllowedArmorPoints. Rear torso sliders have none and share
    /// their row's label.
    /// </summary>
    private Text headMax;

    private Text torsoLeftMax;
    private Text torsoCenterMax;
    private Text torsoRightMax;

    private Text armLeftMax;
    private Text armRightMax;
    private Text legLeftMax;
    private Text legRightMax;

    /// <summary>
    /// Set at the end of SetUp. It stops the rows from being built twice and keeps labVariant from
    /// touching sliders that do not exist yet.
    /// </summary>
    private bool _began;

    public MechlabLayoutDiagram labVariant
    {
        get { return _labVariant; }
        set
        {
            // Refreshes only after SetUp, and only for a new non-null diagram. Reassigning the
            // same diagram or null just stores the value.
            if (_began && value != _labVariant && value != null)
            {
                if (head != null)
                {
                    // Stored totals are floats and are rounded up for the slider, so 12.5 shows as
                    // 13.
                    head.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.Head].total);
                    if (head.valueLabel != null)
                        head.valueLabel.text = head.numValueRaw.ToString();
                    headMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.Head).ToString();
                }

                if (torsoCenter != null)
                {
                    torsoCenter.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.TorsoC].total);
                    if (torsoCenter.valueLabel != null)
                        torsoCenter.valueLabel.text = torsoCenter.numValueRaw.ToString();
                    torsoCenterMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.TorsoC).ToString();
                }
                if (torsoCenterB != null)
                {
                    torsoCenterB.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.TorsoC_B].total);
                    if (torsoCenterB.valueLabel != null)
                        torsoCenterB.valueLabel.text = torsoCenterB.numValueRaw.ToString();
                }

                if (torsoRight != null)
                {
                    torsoRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.TorsoR].total);
                    if (torsoRight.valueLabel != null)
                        torsoRight.valueLabel.text = torsoRight.numValueRaw.ToString();
                    torsoRightMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.TorsoR).ToString();
                }
                if (torsoRightB != null)
                {
                    torsoRightB.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.TorsoR_B].total);
                    if (torsoRightB.valueLabel != null)
                        torsoRightB.valueLabel.text = torsoRightB.numValueRaw.ToString();
                }

                if (torsoLeft != null)
                {
                    torsoLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.TorsoL].total);
                    if (torsoLeft.valueLabel != null)
                        torsoLeft.valueLabel.text = torsoLeft.numValueRaw.ToString();
                    torsoLeftMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.TorsoL).ToString();
                }
                if (torsoLeftB != null)
                {
                    torsoLeftB.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.TorsoL_B].total);
                    if (torsoLeftB.valueLabel != null)
                        torsoLeftB.valueLabel.text = torsoLeftB.numValueRaw.ToString();
                }

                if (armRight != null)
                {
                    armRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.ArmR].total);
                    if (armRight.valueLabel != null)
                        armRight.valueLabel.text = armRight.numValueRaw.ToString();
                    armRightMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.ArmR).ToString();
                }
                if (armLeft != null)
                {
                    armLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.ArmL].total);
                    if (armLeft.valueLabel != null)
                        armLeft.valueLabel.text = armLeft.numValueRaw.ToString();
                    armLeftMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.ArmL).ToString();
                }

                if (legLeft != null)
                {
                    legLeft.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.LegL].total);
                    if (legLeft.valueLabel != null)
                        legLeft.valueLabel.text = legLeft.numValueRaw.ToString();
                    legLeftMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.LegL).ToString();
                }
                if (legRight != null)
                {
                    legRight.numValueRaw = Mathf.CeilToInt(value.variant.armor[ArmorPointLocation.LegR].total);
                    if (legRight.valueLabel != null)
                        legRight.valueLabel.text = legRight.numValueRaw.ToString();
                    legRightMax.text = value.variant.MaxAllowedArmorPoints(ArmorPointLocation.LegR).ToString();
                }
            }

            // Stored last, so during the refresh above _labVariant still holds the previous
            // diagram.
            _labVariant = value;
        }
    }
    #endregion
    #region UNITY METHODS
    private void Start()
    {
        // Does nothing if Create already ran SetUp.
        SetUp();
    }

    private void Update()
    {
        // Runs every frame so the labels follow armor changes made through any path.
        UpdateArmorLabel();
    }
    #endregion

    /// <summary>
    /// Creates the Mechlab's Armor UI
    /// </summary>
    public static MechlabArmorUI Create()
    {
        // Sets up the new panel at once so its sliders exist before the caller assigns labVariant;
        // the later Start call then does nothing.
        MechlabArmorUI output = Instantiate(Resources.Load("UIPrefabs/Mechlab HTAL") as GameObject).GetComponent<MechlabArmorUI>();
        output.SetUp();
        return output;
    }

    public void SetUp()
    {
        if (!_began)
        {
            // The templates' own Max labels belong to the head row and the left torso row.
            headMax = (Main.FindByName(partSimple, "Max")).gameObject.GetComponent<Text>();

            torsoLeftMax = (Main.FindByName(partTorso, "Max")).gameObject.GetComponent<Text>();

            #region Center Torso
            // Each clone sits beside the template under the same parent. It is searched for
            // children named Front, Rear, Location and Max, which the template must contain.
            GameObject t1 = Instantiate(partTorso.gameObject, partTorso.parent);
            torsoCenter = (Main.FindByName(t1.transform, "Front")).gameObject.GetComponent<NumericSlider>();
            torsoCenterB = (Main.FindByName(t1.transform, "Rear")).gameObject.GetComponent<NumericSlider>();
            Text ct1 = (Main.FindByName(t1.transform, "Location")).gameObject.GetComponent<Text>();
            torsoCenterMax = (Main.FindByName(t1.transform, "Max")).gameObject.GetComponent<Text>();
            ct1.text = "Center Torso";
            #endregion
            #region Right Torso
            GameObject t2 = Instantiate(partTorso.gameObject, partTorso.parent);
            torsoRight = (Main.FindByName(t2.transform, "Front")).gameObject.GetComponent<NumericSlider>();
            torsoRightB = (Main.FindByName(t2.transform, "Rear")).gameObject.GetComponent<NumericSlider>();
            Text ct2 = (Main.FindByName(t2.transform, "Location")).gameObject.GetComponent<Text>();
            torsoRightMax = (Main.FindByName(t2.transform, "Max")).gameObject.GetComponent<Text>();
            ct2.text = "Right Torso";
            #endregion

            #region Left Arm
            // Limb rows are cloned from the simple template but placed under the torso rows'
            // parent, and they need children named Slider, Location and Max.
            GameObject arm1 = Instantiate(partSimple.gameObject, partTorso.parent);
            armLeft = (Main.FindByName(arm1.transform, "Slider")).gameObject.GetComponent<NumericSlider>();
            Text ct3 = (Main.FindByName(arm1.transform, "Location")).gameObject.GetComponent<Text>();
            armLeftMax = (Main.FindByName(arm1.transform, "Max")).gameObject.GetComponent<Text>();
            ct3.text = "Left Arm";
            #endregion
            #region Right Arm
            GameObject arm2 = Instantiate(partSimple.gameObject, partTorso.parent);
            armRight = (Main.FindByName(arm2.transform, "Slider")).gameObject.GetComponent<NumericSlider>();
            Text ct4 = (Main.FindByName(arm2.transform, "Location")).gameObject.GetComponent<Text>();
            armRightMax = (Main.FindByName(arm2.transform, "Max")).gameObject.GetComponent<Text>();
            ct4.text = "Right Arm";
            #endregion

            #region Left Leg
            GameObject leg1 = Instantiate(partSimple.gameObject, partTorso.parent);
            legLeft = (Main.FindByName(leg1.transform, "Slider")).gameObject.GetComponent<NumericSlider>();
            Text ct5 = (Main.FindByName(leg1.transform, "Location")).gameObject.GetComponent<Text>();
            legLeftMax = (Main.FindByName(leg1.transform, "Max")).gameObject.GetComponent<Text>();
            ct5.text = "Left Leg";
            #endregion
            #region Right Leg
            GameObject leg2 = Instantiate(partSimple.gameObject, partTorso.parent);
            legRight = (Main.FindByName(leg2.transform, "Slider")).gameObject.GetComponent<NumericSlider>();
            Text ct6 = (Main.FindByName(leg2.transform, "Location")).gameObject.GetComponent<Text>();
            legRightMax = (Main.FindByName(leg2.transform, "Max")).gameObject.GetComponent<Text>();
            ct6.text = "Right Leg";
            #endregion

            // Every slider reports any change to PointsChanged with its own location, so one
            // handler serves all eleven.
            head.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.Head, head); };

            torsoCenter.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.TorsoC, torsoCenter); };

            torsoCenterB.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.TorsoC_B, torsoCenterB); };


            torsoLeft.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.TorsoL, torsoLeft); };

            torsoLeftB.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.TorsoL_B, torsoLeftB); };

            torsoRight.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.TorsoR, torsoRight); };

            torsoRightB.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.TorsoR_B, torsoRightB); };



            armRight.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.ArmR, armRight); };

            armLeft.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.ArmL, armLeft); };


            legRight.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.LegR, legRight); };

            legLeft.EitherChangeDelegate += delegate
            { PointsChanged(ArmorPointLocation.LegL, legLeft); };

            decreaseArmor.GetComponent<Image>().sprite = mainUI.lab_arrow_left;
            increaseArmor.GetComponent<Image>().sprite = mainUI.lab_arrow_right;

            // Restyles all eleven sliders, the clones included.
            ChangeSprites(head);

            ChangeSprites(torsoLeft);
            ChangeSprites(torsoLeftB);

            ChangeSprites(torsoRight);
            ChangeSprites(torsoRightB);

            ChangeSprites(torsoCenter);
            ChangeSprites(torsoCenterB);

            ChangeSprites(armRight);
            ChangeSprites(armLeft);
            ChangeSprites(legLeft);
            ChangeSprites(legRight);

            // With no diagram assigned yet, the tons label shows 0 and the points labels are left
            // as they are.
            UpdateArmorLabel();

            // Set only after every row and listener exists, so any labVariant assignment before
            // this point just stores the diagram.
            _began = true;

        }
    }


    /// <summary>
    /// Fixes each slider to 20 units high and lets its value text overflow vertically so the text
    /// is not cut off at that height.
    /// </summary>
    private static void ChangeSprites(NumericSlider sld)
    {
        (sld.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 20);
        sld.valueLabel.textComponent.verticalOverflow = VerticalWrapMode.Overflow;
        sld.valueLabel.image.sprite = mainUI.sprite_dropDownGraphic1;
    }

    /// <summary>
    /// Reads 0 when no diagram is assigned.
    /// </summary>
    public float armorTons
    {
        get
        {
            if (labVariant != null)
                return (labVariant.variant.armorTons);
            else
                return (0);
        }
        // Ignored without a diagram. A changed value is written to the variant and the labels are
        // refreshed at once, without waiting for Update.
        set
        {
            if (labVariant != null)
            {
                if (value != labVariant.variant.armorTons)
                {
                    labVariant.variant.armorTons = value;
                    UpdateArmorLabel();
                }
            }
        }
    }

    /// <summary>
    /// Null without a diagram. PointsChanged and RefreshPointsSliders use it without checking.
    /// </summary>
    public Variant variant
    {
        get
        {
            if (labVariant != null)
                return (labVariant.variant);

            return (null);
        }
    }

    /// <summary>
    /// Moves points between one location and the unassigned pool kept under
    /// ArmorPointLocation.None. The pool gains the old amount and loses the new one, so the pool
    /// plus the location keeps the same sum.
    /// </summary>
    public void PointsChanged(ArmorPointLocation armorPart, NumericSlider fromSlider)
    {
        int sliderValue = fromSlider.numValueRaw;
        // A slider that already matches the stored total does nothing. So writing the accepted
        // value back to the slider below cannot loop, even if that raises the delegate again.
        if (sliderValue != variant.armor[armorPart].total)
        {
            // First returns the location's current points to the pool; the new amount is then
            // drawn from it.
            variant.armor[ArmorPointLocation.None].total += variant.armor[armorPart].total;

            // Cap for ordinary locations: 0 up to MaxAllowedArmorPoints.
            int setValue = Mathf.Clamp(sliderValue, 0, variant.MaxAllowedArmorPoints(armorPart));
            switch(armorPart)
            {
                case ArmorPointLocation.TorsoC:
                case ArmorPointLocation.TorsoC_B:
                case ArmorPointLocation.TorsoL:
                case ArmorPointLocation.TorsoL_B:
                case ArmorPointLocation.TorsoR:
                case ArmorPointLocation.TorsoR_B:
                    var counter = Variant.WhichRearFrontTorso(armorPart);
                    // For a torso face, the cap is the location's maximum minus the points already
                    // on the location that WhichRearFrontTorso returns. For example, a maximum of
                    // 40 with 15 there and a slider at 30 gives 25.
                    setValue = Mathf.Clamp(sliderValue, 0, (variant.MaxAllowedArmorPoints(armorPart) - Mathf.CeilToInt(variant.armor[counter].total)));
                    break;
                default:
                    break;
            }

            // Cannot take more than the pool holds, rounded up. For example, 10 points on the part
            // and 5 in the pool make a pool of 15. A slider at 20 with a cap of 30 is then cut to
            // 15, leaving the pool at 0.
            setValue = Mathf.Clamp(setValue, 0, Mathf.CeilToInt(variant.armor[ArmorPointLocation.None].total));
            variant.armor[ArmorPointLocation.None].total -= setValue;
            variant.armor[armorPart].total = setValue;
            // Snaps the slider to the accepted value so it never shows more than the variant
            // holds.
            fromSlider.numValueRaw = setValue;

            UpdateUnassignedLabel();
        }
    }

    public void Button_AddArmorTons()
    {
        if (labVariant != null)
        {
            // Half-ton step through the armorTons setter, which refreshes the labels. The mechlab
            // overview text is also redrawn when a mechlab exists.
            armorTons += .5f;
            if (MainUI.mainUI.mechLab != null)
            {
                MainUI.mainUI.mechLab.OverviewText();
            }
        }
    }

    public void Button_RemArmorTons()
    {
        if (labVariant != null)
        {
            armorTons -= .5f;
            if (MainUI.mainUI.mechLab != null)
            {
                MainUI.mainUI.mechLab.OverviewText();
            }
        }
    }

    private void UpdateArmorLabel()
    {
        if (armorTonsLabel != null)
            armorTonsLabel.text = armorTons.ToString() + " Tons";

        if (labVariant != null)
        {
            if (armorPointsLabel != null)
            {
                int pts = 0;

                // Sums every entry of the armor dictionary, including the None pool if present,
                // each rounded up on its own. For example, 10.2 and 5.2 count as 11 and 6.
                foreach (var loc in labVariant.variant.armor)
                {
                    pts += Mathf.CeilToInt(loc.Value.total);
                }

                armorPointsLabel.text = pts.ToString() + " Pts";
            }
        }

        UpdateUnassignedLabel();
    }

    private void UpdateUnassignedLabel()
    {
        if (unassignedPoints != null)
        {
            if (labVariant != null)
            {
                // Shows the pool as its raw float, unlike the rounded slider values. The label is
                // left unchanged if the variant has no None entry.
                if(labVariant.variant.armor.ContainsKey(ArmorPointLocation.None))
                unassignedPoints.text = labVariant.variant.armor[ArmorPointLocation.None].total.ToString() + " Pts";
            }
        }
    }

    /// <summary>
    /// Pushes the stored totals into all sliders, rounded up. Caps and max labels are not touched,
    /// and a diagram must be assigned.
    /// </summary>
    public void RefreshPointsSliders()
    {
        head.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.Head));

        torsoCenter.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.TorsoC));
        torsoCenterB.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.TorsoC_B));

        torsoLeft.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.TorsoL));
        torsoLeftB.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.TorsoL_B));

        torsoRight.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.TorsoR));
        torsoRightB.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.TorsoR_B));

        armLeft.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.ArmL));
        armRight.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.ArmR));

        legRight.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.LegR));
        legLeft.numValueRaw = Mathf.CeilToInt(variant.GetArmor_Total(ArmorPointLocation.LegL));
    }

    public void AutoDistributeArmor()
    {
        if (variant != null)
        {
            // The variant redistributes its own points. The sliders and the pool label are then
            // brought in line, while the total labels catch up on the next Update.
            variant.AutoDistributeArmorPoints();
            RefreshPointsSliders();
            UpdateUnassignedLabel();
        }
    }
}
