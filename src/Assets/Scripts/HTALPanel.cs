/*
 * Shows a mech's armor and damage on a paper-doll UI panel by writing per-part ratios into cloned
 * shader materials each frame, and slides the panel on or off screen according to the player
 * mech's power. Start clones each assigned Image's material and records both positions, Update
 * refreshes materials, the distance label and the position, and OnDestroy frees the clones. The
 * subject setter fills the extra labels, and the shader property IDs are looked up once and cached
 * in static fields.
 */
using UnityEngine;
using UnityEngine.UI;
using Mech3DotNet;

public class HTALPanel : MonoBehaviour
{
    Vector3 curPosition;
    public static HTALPanel Create()
    {
        // Loads the prefab from a Resources folder, instantiates it and returns its HTALPanel
        // component, so the prefab must carry one.
        return (Instantiate(Resources.Load("UIPrefabs/HTALPanelPrefab") as GameObject).GetComponent<HTALPanel>()) as HTALPanel;
    }

    public Image head;
    public Image torsoL, torsoC, torsoR;
    public Image torsoL_R, torsoC_R, torsoR_R;
    public Image armL, armR;
    public Image legL, legR;

    Material headM;
    Material torsoLM, torsoCM, torsoRM,
        torsoL_RM, torsoC_RM, torsoR_RM;
    Material armLM, armRM;
    Material legLM, legRM;

    public RectTransform rectTransform { get { return transform as RectTransform; } }
    Vector3 powerUpPosition, shutDownPosition;

    Variant _subject;
    public Variant subject
    {
        get
        {
            return _subject;
        }
        set
        {
            // Labels are rewritten only when the subject actually changes; a non-null variant
            // without a mech user leaves them as they were.
            if(value != _subject)
            {
                if (value != null)
                {
                    if (value.mechUser != null)
                    {
                        switch (value.mechUser.controlMode)
                        {
                            //Cockpit or Remote Piloting where we are willing to give more info
                            case Mech.ControlMode.Player:
                            case Mech.ControlMode.AI:

                                // Player- and AI-controlled mechs get faction and chassis in
                                // extras2, and the client name in extras1 only when the game is
                                // networked.
                                if (extras2 != null)
                                {
                                    extras2.text = value.mechUser.iff.demonym + " " + value.mechUser.chassis.ToString();
                                }

                                if (extras1 != null && reader.networked)
                                {
                                    extras1.text = value.mechUser.myNetworkController.myClientData.clientName;
                                }
                                break;

                            //Eyes off for Inactive and 0xFF Dereferenced Mech
                            default:
                                // Other control modes show only the variant's chassis, with no
                                // faction or name.
                                extras2.text = value.chassis.ToString();
                                break;
                        }
                    }
                }
                else
                {
                    // Clearing the subject empties extras1 and extras2; extras3 is handled in
                    // Update.
                    ExtrasClear();
                }
            }

            _subject = value;
        }
    }

    void ExtrasClear()
    {
        if (extras1 != null) extras1.text = "";
        if(extras2 != null) extras2.text = "";
    }

    [Space(10)]
    public Text extras1, extras2, extras3;

    public static int shaderParam_float_damage
    {
        get
        {
            // -1 marks the ID as not yet fetched, so Shader.PropertyToID runs once and later reads
            // return the cached value; the other three getters work the same way.
            if(_shaderParam_float_damage == -1)
            {
                _shaderParam_float_damage = Shader.PropertyToID("_Damage");
            }

            return _shaderParam_float_damage;
        }
    }

    public static int shaderParam_float_armor
    {
        get
        {
            if (_shaderParam_float_armor == -1)
            {
                _shaderParam_float_armor = Shader.PropertyToID("_Armor");
            }

            return _shaderParam_float_armor;
        }
    }

    public static int shaderParam_float_damageR
    {
        get
        {
            if (_shaderParam_float_damageR == -1)
            {
                _shaderParam_float_damageR = Shader.PropertyToID("_DamageRear");
            }

            return _shaderParam_float_damageR;
        }
    }

    public static int shaderParam_float_armorR
    {
        get
        {
            if (_shaderParam_float_armorR == -1)
            {
                _shaderParam_float_armorR = Shader.PropertyToID("_ArmorRear");
            }

            return _shaderParam_float_armorR;
        }
    }

    static int _shaderParam_float_damage = -1;
    static int _shaderParam_float_armor = -1;

    static int _shaderParam_float_damageR = -1;
    static int _shaderParam_float_armorR = -1;

    void Start()
    {
        if(head != null)
        {
            // Each part gets its own copy of its material so SetFloat in MaterialUpdate changes
            // only this panel and not the shared asset; unassigned parts keep a null material and
            // are skipped later.
            headM = Instantiate(head.material);
            head.material = headM;
        }

        if(torsoC != null)
        {
            torsoCM = Instantiate(torsoC.material);
            torsoC.material = torsoCM;
        }

        if (torsoL != null)
        {
            torsoLM = Instantiate(torsoL.material);
            torsoL.material = torsoLM;
        }

        if (torsoR != null)
        {
            torsoRM = Instantiate(torsoR.material);
            torsoR.material = torsoRM;
        }

        if (torsoC_R != null)
        {
            torsoC_RM = Instantiate(torsoC_R.material);
            torsoC_R.material = torsoC_RM;
        }

        if (torsoL_R != null)
        {
            torsoL_RM = Instantiate(torsoL_R.material);
            torsoL_R.material = torsoL_RM;
        }

        if (torsoR_R != null)
        {
            torsoR_RM = Instantiate(torsoR_R.material);
            torsoR_R.material = torsoR_RM;
        }

        if (legL != null)
        {
            legLM = Instantiate(legL.material);
            legL.material = legLM;
        }

        if (legR != null)
        {
            legRM = Instantiate(legR.material);
            legR.material = legRM;
        }

        if (armL != null)
        {
            armLM = Instantiate(armL.material);
            armL.material = armLM;
        }

        if (armR != null)
        {
            armRM = Instantiate(armR.material);
            armR.material = armRM;
        }

        //Needed to position for power off/on
        powerUpPosition = rectTransform.localPosition;
        // Pushes the panel sideways away from center: y is dropped and x of the normalized
        // position is scaled by 256, so a local position of (300, 0, 0) gives (256, 0, 0) and
        // (300, -400, 0) gives (153.6, 0, 0). The panel then starts from this shut-down spot.
        Vector3 powerDownVector = rectTransform.localPosition.normalized;
        powerDownVector.y = 0;
        powerDownVector.x *= 256f;
        rectTransform.Translate(rectTransform.TransformVector(powerDownVector), Space.Self);
        shutDownPosition = rectTransform.localPosition;
        curPosition = shutDownPosition;
    }

    private void OnDestroy()
    {
        // Frees the material clones made in Start; DestroyBarMaterial skips parts that never got
        // one.
        DestroyBarMaterial(headM);
        DestroyBarMaterial(torsoCM);
        DestroyBarMaterial(torsoC_RM);
        DestroyBarMaterial(torsoLM);
        DestroyBarMaterial(torsoL_RM);
        DestroyBarMaterial(torsoRM);
        DestroyBarMaterial(torsoR_RM);
        DestroyBarMaterial(armLM);
        DestroyBarMaterial(legLM);
        DestroyBarMaterial(armRM);
        DestroyBarMaterial(legRM);
    }

    static void DestroyBarMaterial(Material m)
    {
        if (m != null) Destroy(m);
    }

    void Update()
    {
        // With no subject the panel adopts the player's own variant, which also fills the labels
        // through the setter, and the distance label is blanked.
        if (subject == null)
        {
            if (reader != null && reader.playerMech != null)
            {
                subject = reader.playerMech.variant;
            }

            extras3.text = null;
        }
        else
        {
            // Rear torso locations write the rear armor and damage properties onto the same
            // material as their front location, so one torso material carries both sides.
            MaterialUpdate(Critical.ArmorPointLocation.Head, headM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.TorsoC, torsoCM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.TorsoC_B, torsoCM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.TorsoL, torsoLM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.TorsoL_B, torsoLM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.TorsoR, torsoRM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.TorsoR_B, torsoRM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.ArmL, armLM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.ArmR, armRM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.LegL, legLM, subject);
            MaterialUpdate(Critical.ArmorPointLocation.LegR, legRM, subject);

            bool powerIsActive = false;

            // Without a mech user for the subject or without a player mech, power stays false, the
            // panel slides away and the distance label keeps its last text.
            if (subject.mechUser != null && reader != null && reader.playerMech != null)
            {
                extras3.text = Mathf.RoundToInt(Vector3.Distance(subject.mechUser.transform.position, Camera.main.gameObject.transform.position)).ToString() + "m";

                // Visibility follows the player's own mech, not the subject: it needs power on and
                // the mech not destroyed.
                powerIsActive = reader.playerMech.power && reader.playerMech.state != Mech.State.Destroyed;
            }

            if (powerIsActive)
            {
                // Moves at 1024 units per second, so a 512-unit gap closes in half a second in
                // either direction.
                curPosition = Vector3.MoveTowards(curPosition, powerUpPosition, Time.deltaTime * 1024f);
            }
            else
            {
                curPosition = Vector3.MoveTowards(curPosition, shutDownPosition, Time.deltaTime * 1024f);
            }

            rectTransform.localPosition = curPosition;
        }
    }

    /// <summary>
    /// Armor is remaining armor over the maximum allowed, scaled by the surviving fraction of the
    /// matching part's internals; damage is total damage over the same maximum. Example: armor 20
    /// of 40 with internals 5 damaged of 10 gives 0.5 × 0.5 = 0.25, and damage 10 of 40 gives 0.25.
    /// </summary>
    static void MaterialUpdate(Critical.ArmorPointLocation part, Material mat, Variant subject)
    {
        int shaderArmorParam = shaderParam_float_armor;
        int shaderDamageParam = shaderParam_float_damage;

        switch(part)
        {
            case Critical.ArmorPointLocation.TorsoL_B:
            case Critical.ArmorPointLocation.TorsoC_B:
            case Critical.ArmorPointLocation.TorsoR_B:
                shaderArmorParam = shaderParam_float_armorR;
                shaderDamageParam = shaderParam_float_damageR;
                break;

            default:
                break;
        }

        if (mat != null)
        {
            var internalFactor = 1 - (((float)subject.GetInternals_Damage(Variant.ArmorPointToMechpart(part))) / ((float)subject.GetInternals_Total(Variant.ArmorPointToMechpart(part))));
            mat.SetFloat(shaderArmorParam, (((float)subject.GetArmor_Total(part)) / ((float)subject.MaxAllowedArmorPoints(part))) * internalFactor);
            mat.SetFloat(shaderDamageParam, (((float)subject.GetDamage_Total(part)) / ((float)subject.MaxAllowedArmorPoints(part))));
        }
    }

    #region References

    public MainUI mainUI
    {
        get { return MainUI.mainUI; }
    }

    public Main reader { get { return Main.reader; } }

    #endregion
}
