/*
 * Highlights a mech lab list entry in half-transparent white while its stored reference matches
 * what the mech lab is editing, and makes it clear otherwise. The entry type decides whether the
 * reference is compared with the lab's working chassis or with the variant on the lab's diagram;
 * with no mech lab or no diagram the entry stays clear.
 */
using UnityEngine;
using UnityEngine.UI;
using Mech3DotNet;


public class MechLabLitItem : MonoBehaviour
{
    public enum LitItemType
    {
        Chassis, Variant
    }

    public object myRef;

    public Image myImage;

    public LitItemType litItemType;

    public Variant refVariant
    {
        get
        {
            // Gives myRef as a Variant only for Variant entries whose reference really is a
            // Variant; anything else yields null.
            return litItemType == LitItemType.Variant ? (myRef == null ? null : myRef is Variant ? myRef as Variant : null) : null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        myImage = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (myImage != null)
        {
            var isOn = false;

            if (mechLab != null)
            {
                switch (litItemType)
                {
                    case LitItemType.Chassis:
                        if (mechLab != null)
                        {
                            // The cast requires myRef to hold a Mech.Chassis for Chassis entries.
                            isOn = (mechLab.workingChassis == (Mech.Chassis)myRef) ? true : false;
                        }
                        break;
                    case LitItemType.Variant:
                        if (mechLab.diagram != null)
                        {
                            isOn = mechLab.diagram.variant == refVariant;
                        }
                        break;
                }
            }

            if (isOn)
            {
                myImage.color = new Color(1, 1, 1, 0.5f);
            }
            else
            {
                myImage.color = Color.clear;
            }
        }
    }

    #region References

    public MainUI.MechLab mechLab { get { return ui == null ? null : ui.mechLab; } }

    public MainUI ui
    {
        get { return MainUI.mainUI; }
    }

    public Main reader { get { return Main.reader; } }

    #endregion
}
