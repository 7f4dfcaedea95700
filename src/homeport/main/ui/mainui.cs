/*
 * Builds and animates a mech's HUD: a reticle that follows the mouse, a speed readout, and two
 * racks that list weapons and equipment and slide on screen while the mech has power. Each widget
 * takes its owner mech in its constructor, creates its UI objects under MainUI.mainUI or its HUD,
 * and expects Update to be called every frame. Destroy removes the widget's root object and clears
 * the matching MainUI field. The two racks build their rows from Wepstring, which draws a name
 * twice under two side-by-side masks so that the green part shows progress. The equipment rack
 * reads the weapons rack's current height each frame so that it sits below it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using System;
using System.Collections.Generic;

public partial class MainUI : MonoBehaviour
{
	public partial class Reticle
	{
		/// <summary>
		/// Update chooses Green when no weapon is locking, Yellow while at least one is locking,
		/// and Red once one has finished locking.
		/// </summary>
		public enum Mode
		{
			Blue,
			Green,
			Yellow,
			Red,
		}

		/// <summary>
		/// The reticle starts as a radial-filled image at fill 0, so it sweeps in as Update raises
		/// the fill while the mech has power. It is sized to its sprite's pixel rect and ignores
		/// raycasts so it never blocks clicks under the cursor.
		/// </summary>
		public Reticle(Mech ownr)
		{
			owner = ownr;
			main = MainUI.CreateImageRect (MainUI.mainUI.transform);
			main.sprite = MainUI.mainUI.sprite_HUD_reticleGreen;
			main.raycastTarget = false;
			MainUI.SetRectSize (main.rectTransform, main.sprite.rect.width, main.sprite.rect.height);
			main.type = Image.Type.Filled;
			main.fillMethod = Image.FillMethod.Radial360;
			main.fillAmount = 0.0f;
		}
		/// <summary>
		/// Lock state comes from the weapons: a weapon counts as locking when lockOn is above 0,
		/// and as locked when lockOn has reached its blueprint's customFloat9. With customFloat9 =
		/// 3, a lockOn of 1.5 gives Yellow and a lockOn of 3 gives Red.
		/// </summary>
		public void Update()
		{
			if (owner != null)
			{
				Vector3 mpos = main.transform.localPosition;
				// While the torso twist lock is on, mpos keeps the current local position and
				// savedMousePosition is not refreshed, so the reticle stays where it was.
				if (!owner.torsoTwistLock)
				{
					savedMousePosition = new Vector2 (Main.mousePosition.x, Main.mousePosition.y);
					// The mouse point is converted into the UI root's local space, because
					// localPosition is relative to that transform.
					mpos = MainUI.mainUI.transform.InverseTransformPoint (new Vector3 (Main.mousePosition.x, Main.mousePosition.y, 0.0f));
				}
				main.transform.localPosition = mpos;
				// Moving the reticle to the last sibling draws it above the other HUD elements
				// created under the same parent.
				main.transform.SetAsLastSibling ();

				if (owner.power)
				{
					// The fill changes at 2 units per second, so a full sweep from 0 to 1 takes
					// half a second.
					main.fillAmount = Mathf.MoveTowards (main.fillAmount, 1.0f, Time.deltaTime * 2.0f);
					bool lockedOn = false;
					bool locking = false;
					foreach(Weapon wep in owner.weapons.Values)
					{
						if (wep.lockOn > 0.0f)
						{
							locking = true;
							if (wep.crit.blueprint.customFloat9 <= wep.lockOn)
							{
								lockedOn = true;
								// The first fully locked weapon settles the result. locking is
								// already true at this point, so the loop can stop.
								break;
							}
						}
					}

					if (locking)
					{
						if (lockedOn)
						{
							mode = Mode.Red;
						}
						else
						{
							mode = Mode.Yellow;
						}
					}
					else
					{
						mode = Mode.Green;
					}
				}
				else
				{
					// Without power the reticle only fades its fill. The mode keeps its last
					// value.
					main.fillAmount = Mathf.MoveTowards (main.fillAmount, 0.0f, Time.deltaTime * 2.0f);
				}
			}
			else
			{
				// The check keeps an orphaned reticle from destroying or clearing a different
				// reticle that MainUI now holds.
				if (MainUI.mainUI.reticle == this)
				{
					Destroy ();
				}
			}
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy (main.gameObject);
			MainUI.mainUI.reticle = null;
		}

		/// <summary>
		/// Recentres the reticle and stores the screen centre in pixels as the saved mouse point,
		/// for example (960, 540) on a 1920x1080 camera. With forceMouse the cursor is also warped
		/// there.
		/// </summary>
		internal void ToCenter(bool forceMouse = false)
		{
			savedMousePosition = new Vector2 (Camera.main.pixelWidth / 2.0f, Camera.main.pixelHeight / 2.0f);
			main.transform.localPosition = Vector3.zero;
			if (forceMouse)
			{
				MouseWrapper.SetMouse (savedMousePosition);
			}
		}
	}

	/// <summary>
	/// Shows the owner mech's ground speed as text near the right edge of the HUD.
	/// </summary>
	public class ThrottleBar
	{
		public Mech owner;
		private Image main;
		private Text title;
		private Text speed;

		/// <summary>
		/// The container image is fully transparent, so only the right-aligned speed text shows.
		/// The container sits 64 units in from the right edge of the UI width.
		/// </summary>
		public ThrottleBar(Mech m)
		{
			owner = m;
			main = MainUI.CreateImageRect (MainUI.mainUI.HUD.transform);
			main.rectTransform.localPosition = new Vector3 (MainUI.uiWidth / 2.0f - 64.0f, 0, 0);
			main.color = new Color (0f, 0f, 0f, 0f);
			speed = MainUI.CreateTextRect (MainUI.ZFont.GetByName(MainUI.mainUI.fonts, "wepstring_green"), main.rectTransform);
			speed.alignment = TextAnchor.MiddleRight;
		}
		/// <summary>
		/// Speed is multiplied by 3.6, the factor from metres per second to kilometres per hour,
		/// and then rounded to one decimal. For example, 4.13 becomes 14.868, then 148.68, which
		/// rounds to 149 and gives "14.9 Kph".
		/// </summary>
		public void Update()
		{
			if (owner != null)
			{
				float ms = owner.mNode.absoluteSpeed;
				ms = ms * 60.0f * 60.0f / 1000.0f;
				ms *= 10.0f;
				ms = Mathf.Round (ms) / 10.0f;

				float ms_fract = ms % 1.0f;

				string msStr = ms.ToString ();
				// float.ToString writes whole numbers without a decimal, so 18 would show as "18".
				// Appending ".0" keeps the one-decimal format, giving "18.0 Kph".
				if (ms_fract == 0.0f)
				{
					msStr = msStr + ".0";
				}
				speed.text = msStr + " Kph";
			}
		}

		/// <summary>
		/// MainUI.mainUI is checked for null because this can run after the main UI is gone. The
		/// field is cleared only if it still points to this bar.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy (main.gameObject);
			if (MainUI.mainUI != null)
				if (MainUI.mainUI.speedMeter == this)
				{
					MainUI.mainUI.speedMeter = null;
				}
		}
	}
	/// <summary>
	/// Lists selected equipment criticals in a panel that slides in from the right while the mech
	/// is powered and stacks below the weapons rack.
	/// </summary>
	public class EquipmentRackUI
	{
		public Mech owner;
		/// <summary>
		/// A null owner counts as unpowered, so the rack slides off screen instead of failing.
		/// </summary>
		private bool enable
		{
			get
			{
				if (owner != null)
				{
					return owner.power;
				}
				else
				{
					return false;
				}
			}
		}

		public Image rack;
		/// <summary>
		/// The list is created on first access through equipments, so code that uses the property
		/// never sees null.
		/// </summary>
		public List<EquipmentInfTab> _equipments;
		public List<EquipmentInfTab> equipments
		{
			get
			{
				if (_equipments == null)
				{
					_equipments = new List<EquipmentInfTab> ();
				}
				return _equipments;
			}
		}

		Vector3 onPosition;
		Vector3 offPosition;

		float rackWidth = 229f;

		float verticalOffset = 0f;

		/// <summary>
		/// The pivot is the top-left corner. The vertical layout stacks rows 2 units apart, and the
		/// ContentSizeFitter replaces the starting height of 110 with the rows' preferred height.
		/// Only the seven listed equipment types get a row, and each row's name goes into both the
		/// green and red text.
		/// </summary>
		public EquipmentRackUI(Mech owner)
		{
			this.owner = owner;
			rack = MainUI.CreateImageRect (MainUI.mainUI.HUD.transform);
			rack.color = new Color (0f, 0.25f, 0f, 0.5f);
			rack.rectTransform.pivot = new Vector2 (0f, 1.0f);
			MainUI.SetRectSize (rack.rectTransform, rackWidth, 110.0f);

			rack.gameObject.AddComponent<VerticalLayoutGroup> ().spacing = 2.0f;
			rack.gameObject.AddComponent<ContentSizeFitter> ().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			foreach (Critical c in owner.criticals)
			{
				switch (c.blueprint.specificType)
				{
					case CriticalBlueprint.SpecificType.TargetingComputer:
					case CriticalBlueprint.SpecificType.BAP:
					case CriticalBlueprint.SpecificType.ECM:
					case CriticalBlueprint.SpecificType.C3Master:
					case CriticalBlueprint.SpecificType.C3Slave:
					case CriticalBlueprint.SpecificType.MASC:
					case CriticalBlueprint.SpecificType.AMS:
						equipments.Add (new EquipmentInfTab (c, rack.rectTransform));
						string name = c.blueprint.displayName;
						equipments [equipments.Count - 1].nameTab.greenText.text = name;
						equipments [equipments.Count - 1].nameTab.redText.text = name;
					break;
				}
			}
			
			// Because the pivot is on the left, onPosition puts the rack's right edge at the right
			// edge of the UI, 30 units below the top. With uiWidth 1280, on x is 640 - 229 = 411.
			// Off x is 411 + 261 = 672, which is 32 units past the edge.
			onPosition = new Vector3(MainUI.uiWidth / 2.0f - rackWidth, MainUI.uiHeight / 2.0f - 30.0f, 0.0f);
			offPosition = onPosition;
			offPosition.x += rackWidth + 32.0f;
			rack.transform.localPosition = offPosition;
		}
		/// <summary>
		/// The offset is worked out again every frame from the weapons rack's current height plus a
		/// 16-unit gap, so the panel follows that rack as it grows or disappears. Without a weapons
		/// rack the offset is 0.
		/// </summary>
		public void Update()
		{
			verticalOffset = 0f;
			if (MainUI.mainUI.weaponsRack != null)
			{
				verticalOffset = MainUI.mainUI.weaponsRack.rack.rectTransform.rect.height + 16f;
			}
			Vector3 verticalOffsetVector = Vector3.down * verticalOffset;
			if (enable)
			{
				// The slide speed is meanDiagScreenSize units per second, so the rack crosses the
				// screen at the same rate on any resolution.
				rack.transform.localPosition = Vector3.MoveTowards (rack.transform.localPosition, onPosition + verticalOffsetVector, Time.deltaTime * MainUI.meanDiagScreenSize);
			}
			else
			{
				rack.transform.localPosition = Vector3.MoveTowards (rack.transform.localPosition, offPosition + verticalOffsetVector, Time.deltaTime * MainUI.meanDiagScreenSize);
			}

			foreach (EquipmentInfTab eq in equipments)
			{
				eq.Update ();
			}
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy (rack.gameObject);
			if (MainUI.mainUI != null)
				if (MainUI.mainUI.equipmentRack == this)
				{
					MainUI.mainUI.equipmentRack = null;
				}
		}
	}

	/// <summary>
	/// One equipment row: a Wepstring in Equipment style, which has no group tiles.
	/// </summary>
	public class EquipmentInfTab
	{
		public Wepstring nameTab;
		public Critical crit;

		public EquipmentInfTab(Critical w, Transform rackUi)
		{
			crit = w;
			if (crit != null)
			{
				ZFont font = MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_green");
				nameTab = new Wepstring (rackUi, font, MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_red"), Wepstring.Style.Equipment);
			}
		}
		/// <summary>
		/// The bar stays full (progress 1). For MASC the green or yellow colour shows whether MASC
		/// is engaged; for other equipment it shows whether the critical is functional. The ammo
		/// count is shown only when the critical uses ammo.
		/// </summary>
		public void Update()
		{
			var li = crit.usingAmmo;
			if (li != null)
			{
				nameTab.ammo.text = li.ammoRounds.ToString ();
			}
			if (crit.blueprint.specificType == CriticalBlueprint.SpecificType.MASC)
			{
				nameTab.Update (1f, crit.mascEngaged);
			}
			else
			{
				nameTab.Update (1f, crit.functional);
			}
		}

		private void WeapArrowPlace (RawImage arrow)
		{
			arrow.transform.localRotation = Quaternion.identity;
			arrow.transform.localScale = Vector3.one;
			arrow.gameObject.SetActive (true);
			arrow.transform.position = nameTab.main.transform.position - new Vector3 (63f, 0f, 0f);
			arrow.transform.Translate (-nameTab.main.rectTransform.sizeDelta.x / 2.0f - 5.5f, 0f, 0f, Space.Self);
		}
	}

	/// <summary>
	/// Lists all of the mech's weapons in a panel that slides in from the right edge while the mech
	/// is powered.
	/// </summary>
	public class WeaponRackUI
	{
		public Mech owner;
		private bool enable
		{
			get
			{
				if (owner != null)
				{
					return owner.power;
				}
				else
				{
					return false;
				}
			}
		}

		public Image rack;
		public List<WeaponInfTab> _weapons;
		public List<WeaponInfTab> weapons
		{
			get
			{
				if (_weapons == null)
				{
					_weapons = new List<WeaponInfTab> ();
				}
				return _weapons;
			}
		}

		Vector3 onPosition;
		Vector3 offPosition;

		float rackWidth = 245f;

		/// <summary>
		/// This uses the same layout and off-screen start as the equipment rack, with a width of
		/// 245. With uiWidth 1280, on x is 395 and off x is 672. Every weapon gets a row, in the
		/// order of owner.weapons.Values.
		/// </summary>
		public WeaponRackUI(Mech owner)
		{
			this.owner = owner;
			rack = MainUI.CreateImageRect (MainUI.mainUI.HUD.transform);
			rack.color = new Color (0f, 0.25f, 0f, 0.5f);
			rack.rectTransform.pivot = new Vector2 (0f, 1.0f);
			MainUI.SetRectSize (rack.rectTransform, rackWidth, 110.0f);

			rack.gameObject.AddComponent<VerticalLayoutGroup> ().spacing = 2.0f;
			rack.gameObject.AddComponent<ContentSizeFitter> ().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			foreach (Weapon w in owner.weapons.Values)
			{
				weapons.Add (new WeaponInfTab (w, rack.rectTransform));
				string name = w.crit.blueprint.displayName;
				weapons [weapons.Count - 1].nameTab.greenText.text = name;
				weapons [weapons.Count - 1].nameTab.redText.text = name;
			}

			onPosition = new Vector3(MainUI.uiWidth / 2.0f - rackWidth, MainUI.uiHeight / 2.0f - 30.0f, 0.0f);
			offPosition = onPosition;
			offPosition.x += rackWidth + 32.0f;
			rack.transform.localPosition = offPosition;
		}
		/// <summary>
		/// The rack's height, which the equipment rack reads, changes only through the
		/// ContentSizeFitter as rows are added.
		/// </summary>
		public void Update()
		{
			if (enable)
			{
				rack.transform.localPosition = Vector3.MoveTowards (rack.transform.localPosition, onPosition, Time.deltaTime * MainUI.meanDiagScreenSize);
			}
			else
			{
				rack.transform.localPosition = Vector3.MoveTowards (rack.transform.localPosition, offPosition, Time.deltaTime * MainUI.meanDiagScreenSize);
			}

			foreach (WeaponInfTab w in weapons)
			{
				w.Update ();
			}
		}

		public void Destroy()
		{
			UnityEngine.Object.Destroy (rack.gameObject);
			if (MainUI.mainUI != null)
				if (MainUI.mainUI.weaponsRack == this)
				{
					MainUI.mainUI.weaponsRack = null;
				}
		}
	}

	/// <summary>
	/// One weapon row, plus two arrows that mark the selected weapon or the weapons that fire in a
	/// chain.
	/// </summary>
	public class WeaponInfTab
	{
		public Wepstring nameTab;
		public Weapon wep;
		public RawImage redArrow;
		public RawImage chainArrow;

		/// <summary>
		/// Both arrows are created under the rack but ignore its layout, so they take no row space
		/// and are placed by hand through WeapArrowPlace. The group labels are filled once here and
		/// refreshed each frame in group mode.
		/// </summary>
		public WeaponInfTab(Weapon w, Transform rackUi)
		{
			wep = w;
			if (wep != null)
			{
				ZFont font = MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_green");
				nameTab = new Wepstring (rackUi, font, MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_red"), Wepstring.Style.Weapon);

				redArrow = MainUI.CreateRawImageRect (rackUi);
				redArrow.texture = ZTexture.GetTexture(MainUI.mainUI.manifestTextures, "hud_weapon_select");
				MainUI.SetRectSize (redArrow.rectTransform, redArrow.texture.width, redArrow.texture.height);
				redArrow.gameObject.AddComponent<LayoutElement> ().ignoreLayout = true;

				chainArrow = MainUI.CreateRawImageRect (rackUi);
				chainArrow.texture = ZTexture.GetTexture (MainUI.mainUI.manifestTextures, "hud_weapon_chain");
				MainUI.SetRectSize (chainArrow.rectTransform, chainArrow.texture.width, chainArrow.texture.height);
				chainArrow.gameObject.AddComponent<LayoutElement> ().ignoreLayout = true;

				nameTab.NumerizeLabel (wep, Critical.Group.Group1);
				nameTab.NumerizeLabel (wep, Critical.Group.Group2);
				nameTab.NumerizeLabel (wep, Critical.Group.Group3);
				nameTab.NumerizeLabel (wep, Critical.Group.Group4);
				nameTab.NumerizeLabel (wep, Critical.Group.Group5);
				nameTab.NumerizeLabel (wep, Critical.Group.Group6);
			}
		}
		public void Update()
		{
			if (wep.ownerMech != null)
			{
				// In group mode the red arrow marks weapons whose group bitmask overlaps the
				// selected groups. For example, with crit.group = Group1|Group3 and weaponGroup =
				// Group3, the AND is non-zero, so the arrow shows. In other modes the red arrow
				// marks the current weapon, and the chain arrow marks the others only in Linked
				// mode.
				switch (wep.ownerMech.fireMode)
				{
					case Mech.FireMode.Group:
						chainArrow.gameObject.SetActive (false);
						if ((wep.crit.group & wep.ownerMech.weaponGroup) != 0)
						{
							redArrow.gameObject.SetActive (true);
							WeapArrowPlace (redArrow);
						}
						else
						{
							redArrow.gameObject.SetActive (false);
						}
						nameTab.NumerizeLabel (wep, Critical.Group.Group1);
						nameTab.NumerizeLabel (wep, Critical.Group.Group2);
						nameTab.NumerizeLabel (wep, Critical.Group.Group3);
						nameTab.NumerizeLabel (wep, Critical.Group.Group4);
						nameTab.NumerizeLabel (wep, Critical.Group.Group5);
						nameTab.NumerizeLabel (wep, Critical.Group.Group6);
						nameTab.HighlightGroup (wep.ownerMech.weaponGroup);
					break;
					default:
						if (wep.ownerMech.currentWeapon == wep)
						{
							redArrow.gameObject.SetActive (true);
							chainArrow.gameObject.SetActive (false);
							WeapArrowPlace (redArrow);
						}
						else
						{
							redArrow.gameObject.SetActive (false);
							// WeapArrowPlace always activates the arrow, so the SetActive calls
							// after it decide whether the chain arrow stays visible.
							WeapArrowPlace (chainArrow);
							if (wep.ownerMech.fireMode == Mech.FireMode.Linked)
							{
								chainArrow.gameObject.SetActive (true);
							}
							else
							{
								chainArrow.gameObject.SetActive (false);
							}
						}
					break;
				}
			}
			else
			{
				chainArrow.gameObject.SetActive (false);
				redArrow.gameObject.SetActive (false);
			}

			if (wep.ammoDef != null)
			{
				nameTab.ammo.text = wep.crit.totalAmmo.ToString ();
				nameTab.ammoType.text = wep.ammoDef.blueprint.displayName;
			}

			// Beam weapons show the first burst task's timer as a fraction of laserFireTime. The
			// loop breaks after one task. If there is no task, the bar keeps its size from the
			// last frame. Other weapons use recharge as the progress.
			if (wep.soloBeam != null)
			{
				foreach (Weapon.BurstFireTask bf in wep.burstFireTasks)
				{
					nameTab.Update (bf.timer / wep.laserFireTime, wep.crit.functional);
					break;
				}
			}
			else
			{
				nameTab.Update (wep.recharge, wep.crit.functional);
			}
		}

		/// <summary>
		/// Places the arrow to the left of the name container by a local offset of 63 + width/2 +
		/// 13.5. Both parts go through the container's transform, so they scale with it. For a
		/// width of 100 the arrow sits 126.5 local units left of the container's centre.
		/// </summary>
		private void WeapArrowPlace (RawImage arrow)
		{
			arrow.transform.localRotation = Quaternion.identity;
			arrow.transform.localScale = Vector3.one;
			arrow.gameObject.SetActive (true);

			var diff = nameTab.main.transform.position - nameTab.main.transform.TransformVector (new Vector3 (63f, 0f, 0f));
			var add = new Vector3 (-nameTab.main.rectTransform.sizeDelta.x / 2.0f - 5.5f - 8f, 0f, 0f);

			add = nameTab.main.rectTransform.TransformVector (add);

			arrow.transform.position = diff + add;
		}
	}

	public partial class Wepstring
	{
		/// <summary>
		/// Weapon rows get six group-number tiles and a blank tile before the name. Equipment rows
		/// have none, so their group fields stay null.
		/// </summary>
		public enum Style
		{
			Weapon,
			Equipment,
		}

		public Style style;

		/// <summary>
		/// superMain is the row's root. Its horizontal layout orders the group tiles, name
		/// container, flexible spacer, ammo count, a 16-wide filler and the 48-wide ammo type.
		/// </summary>
		public RectTransform superMain;

		/// <summary>
		/// The name container is transparent. Update sizes it to the green text's preferred size.
		/// </summary>
		public Image main;
		public Image greenMaskImg;
		public Image redMaskImg;

		public Text greenText;
		public Text redText;

		public Text ammo;
		public Text ammoType;

		/// <summary>
		/// progress is the fraction of the name drawn in the green font and is set by Update.
		/// </summary>
		public float progress;

		Color enabledColor;
		Color disabledColor;

		// Numerized group display
		public Text group1;
		public Text group2;
		public Text group3;
		public Text group4;
		public Text group5;
		public Text group6;
		/// <summary>
		/// Each frame is the transparent tile Image that GroupNumberTile creates as the parent of
		/// its label.
		/// </summary>
		public Image group1_frame;
		public Image group2_frame;
		public Image group3_frame;
		public Image group4_frame;
		public Image group5_frame;
		public Image group6_frame;

		/// <summary>
		/// Maps exactly one group flag to its label. A combined or unknown value returns null, and
		/// so does an Equipment-style row.
		/// </summary>
		public Text LabelByGroup(Critical.Group g)
		{
			switch (g)
			{
				case Critical.Group.Group1: return group1;
				case Critical.Group.Group2: return group2;
				case Critical.Group.Group3: return group3;
				case Critical.Group.Group4: return group4;
				case Critical.Group.Group5: return group5;
				case Critical.Group.Group6: return group6;
				default: return null;
			}
		}
		public Image FrameByGroup(Critical.Group g)
		{
			switch (g)
			{
			case Critical.Group.Group1: return group1_frame;
			case Critical.Group.Group2: return group2_frame;
			case Critical.Group.Group3: return group3_frame;
			case Critical.Group.Group4: return group4_frame;
			case Critical.Group.Group5: return group5_frame;
			case Critical.Group.Group6: return group6_frame;
			default: return null;
			}
		}

		/// <summary>
		/// The name is drawn twice, green text under the left mask and red text under the right
		/// one. The masks sit side by side in the container's horizontal layout and hide their own
		/// graphic, so each shows only the part of its text inside its width. The red mask aligns
		/// its child to the upper right, so the tail of the red text stays visible.
		/// </summary>
		public Wepstring(Transform parent, ZFont fontGreen, ZFont fontRed, Style s = Style.Weapon)
		{
			style = s;
			superMain = MainUI.CreateEmptyRect (parent);
			var hl = superMain.gameObject.AddComponent<HorizontalLayoutGroup> ();
			hl.childControlHeight = true;
			hl.childControlWidth = true;
			hl.childForceExpandWidth = false;
			if (style == Style.Weapon)
			{
				// Numerized chainfire group frame
				group1 = GroupNumberTile ("·");
				group2 = GroupNumberTile ("·");
				group3 = GroupNumberTile ("·");
				group4 = GroupNumberTile ("·");
				group5 = GroupNumberTile ("·");
				group6 = GroupNumberTile ("·");
				// The extra blank tile only adds a gap before the name, so its label is not kept.
				GroupNumberTile (" ");

				group1_frame = group1.rectTransform.parent.GetComponent<Image> ();
				group2_frame = group2.rectTransform.parent.GetComponent<Image> ();
				group3_frame = group3.rectTransform.parent.GetComponent<Image> ();
				group4_frame = group4.rectTransform.parent.GetComponent<Image> ();
				group5_frame = group5.rectTransform.parent.GetComponent<Image> ();
				group6_frame = group6.rectTransform.parent.GetComponent<Image> ();
			}

			main = MainUI.CreateImageRect (superMain);
			main.color = Color.clear;
			main.gameObject.name = "wepstringContainer";
			main.gameObject.AddComponent<LayoutElement> ().flexibleWidth = 0.0f;

			var spacer = MainUI.CreateEmptyRect (superMain);
			// The spacer's flexible width of 1 is the only flexible space in the row, so it pushes
			// the ammo columns to the right end.
			spacer.gameObject.AddComponent<LayoutElement> ().flexibleWidth = 1.0f;

			greenMaskImg = MainUI.CreateImageRect (main.transform);
			redMaskImg = MainUI.CreateImageRect (main.transform);
			redMaskImg.rectTransform.anchoredPosition = new Vector2 (1.0f, 0.5f);

			var hmain = main.gameObject.AddComponent<HorizontalLayoutGroup> ();
			hmain.childControlHeight = true;
			hmain.childForceExpandHeight = true;
			hmain.childControlWidth = false;
			hmain.childForceExpandWidth = false;

			var vmainGreen = greenMaskImg.gameObject.AddComponent<VerticalLayoutGroup> ();
			vmainGreen.childControlHeight = true;
			vmainGreen.childForceExpandHeight = true;
			vmainGreen.childControlWidth = false;
			vmainGreen.childForceExpandWidth = false;

			var vmainRed = redMaskImg.gameObject.AddComponent<VerticalLayoutGroup> ();
			vmainRed.childControlHeight = true;
			vmainRed.childForceExpandHeight = true;
			vmainRed.childControlWidth = false;
			vmainRed.childForceExpandWidth = false;
			vmainRed.childAlignment = TextAnchor.UpperRight;

			var greenMaskComp = greenMaskImg.gameObject.AddComponent<Mask> ();
			var redMaskComp = redMaskImg.gameObject.AddComponent<Mask> ();
			greenMaskComp.showMaskGraphic = false;
			redMaskComp.showMaskGraphic = false;

			greenText = MainUI.CreateTextRect (fontGreen, greenMaskImg.transform);
			redText = MainUI.CreateTextRect (fontRed, redMaskImg.transform);

			ammo = MainUI.CreateTextRect (fontGreen, superMain);
			ammo.gameObject.AddComponent<LayoutElement> ().flexibleWidth = 0f;
			ammo.text = "";

			var ammoType_filler = MainUI.CreateEmptyRect (superMain);
			var afc = ammoType_filler.gameObject.AddComponent<LayoutElement> ();
			afc.flexibleWidth = 0f;
			afc.preferredWidth = 16f;

			ammoType = MainUI.CreateTextRect (fontGreen, superMain);
			var ac = ammoType.gameObject.AddComponent<LayoutElement> ();
			ac.flexibleWidth = 0f;
			ac.preferredWidth = 48f;
			ammoType.text = "";

			// "Text line" is a placeholder. The racks overwrite both texts right after
			// construction.
			this.greenText.text = "Text line";
			this.redText.text = this.greenText.text;
			// The colours are looked up by font name, not taken from fontGreen, so a yellow font
			// named "wepstring_yellow" must exist in MainUI.mainUI.fonts.
			this.enabledColor = MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_green").color;
			this.disabledColor = MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_yellow").color;
		}

		/// <summary>
		/// Makes a transparent 10x10 tile that does not flex. Its horizontal layout sizes the label
		/// to the tile, and vertical overflow keeps the glyph from being clipped. It returns the
		/// label; the tile is the label's parent.
		/// </summary>
		private Text GroupNumberTile(string g)
		{
			Image im = MainUI.CreateImageRect (superMain);
			var ile = im.gameObject.AddComponent<LayoutElement> ();
			ile.preferredWidth = 10f;
			ile.preferredHeight = 10f;
			ile.flexibleWidth = 0f;
			var vim = im.gameObject.AddComponent<HorizontalLayoutGroup> ();
			vim.childControlHeight = true;
			vim.childControlWidth = true;
			im.color = Color.clear;
			im.raycastTarget = false;
			Text t = MainUI.CreateTextRect (MainUI.ZFont.GetByName (MainUI.mainUI.fonts, "wepstring_green"), im.rectTransform);
			t.text = g;
			t.verticalOverflow = VerticalWrapMode.Overflow;
			t.raycastTarget = false;
			t.alignment = TextAnchor.MiddleCenter;
			return t;
		}

		/// <summary>
		/// The green mask gets width × progress and the red mask gets width × (1 − progress). For
		/// example, a width of 120 with progress 0.25 gives 30 and 90. The red text is stretched to
		/// the full name width so that its right-aligned tail lines up with where the green part
		/// ends. Only the green text changes colour.
		/// </summary>
		public void Update(float pr, bool enabled)
		{
			progress = pr;

			main.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, greenText.preferredWidth);
			main.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, greenText.preferredHeight);

			greenMaskImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * progress);
			redMaskImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, main.rectTransform.sizeDelta.x * (1-progress));

			redText.rectTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, greenText.preferredWidth);

			if (enabled)
			{
				greenText.color = enabledColor;
			}
			else
			{
				greenText.color = disabledColor;
			}
		}
		/// <summary>
		/// A label shows the group's number from Critical.NumerizedGroup when the weapon belongs to
		/// that group, and a dot otherwise. This needs a Weapon-style row, because LabelByGroup
		/// returns null on Equipment rows.
		/// </summary>
		internal void NumerizeLabel(Weapon wep, Critical.Group g)
		{
		if ((wep.crit.group & g) != 0)
		{
			this.LabelByGroup (g).text = Critical.NumerizedGroup (g).ToString ();
		}
		else
		{
			this.LabelByGroup (g).text = "·";
		}
		}
		/// <summary>
		/// Each of the six groups is passed, together with the selected group mask, to
		/// HighlightSpecific.
		/// </summary>
		internal void HighlightGroup(Critical.Group g)
		{
			HighlightSpecific(Critical.Group.Group1, g);
			HighlightSpecific(Critical.Group.Group2, g);
			HighlightSpecific(Critical.Group.Group3, g);
			HighlightSpecific(Critical.Group.Group4, g);
			HighlightSpecific(Critical.Group.Group5, g);
			HighlightSpecific(Critical.Group.Group6, g);
		}
	}
}
