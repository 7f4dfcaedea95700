/*
 * Drives three pieces of the in-game UI. HeatBar.Update runs each frame: it fades the bar in or
 * out with the owning mech's power, fills the heat and frame materials, and rewrites the label
 * only when heat has changed. When the owner is gone, it removes the bar. ZFont.GetAllFonts parses
 * the "fonts" block from Main.reader into a name-keyed dictionary, and GetByName reads from that
 * dictionary with a fallback. MechLab holds the lab's panels and view state. Its page setter swaps
 * the side-panel sprites, and its filter setters show or hide stockpile items.
 */
using Mech3DotNet;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
	public partial class HeatBar
	{
		public void Update()
		{
			// The bool cast uses Unity's destroyed-object check, so a destroyed owner takes the
			// else branch below.
			if ((bool)mechOwner)
			{
				if (mechOwner.power)
				{
					// show moves at 2 units per second, so a full fade between 0 and 1 takes half
					// a second.
					show = Mathf.MoveTowards(show, 1f, Time.deltaTime * 2f);
					if (!heatLabel.gameObject.activeInHierarchy)
					{
						heatLabel.gameObject.SetActive(value: true);
					}
				}
				else
				{
					show = Mathf.MoveTowards(show, 0f, Time.deltaTime * 2f);
					if (heatLabel.gameObject.activeInHierarchy)
					{
						heatLabel.gameObject.SetActive(value: false);
					}
				}
				// Heat is scaled so that 55 times the multiplier fills the bar, capped by show
				// while fading. With a multiplier of 1 and heat 27.5, the fill is 0.5 once fully
				// shown.
				juiceMat.SetFloat(fill, Math.Min(mechOwner.heat / (55f * Main.heatMultiplier), show));
				// The frame only starts filling once show passes 0.5, and it is full by 0.75.
				frameMat.SetFloat(fill, Mathf.Clamp01(Main.Remap(show, 0.5f, 0.75f, 0f, 1f)));
				// Caching the last heat in _heat skips rebuilding the string on frames where heat
				// is unchanged. While power is off the label is not refreshed.
				if (_heat != mechOwner.heat && mechOwner.power)
				{
					Color color = Color.green;
					string text = "Heat: ";
					if (mechOwner.shutdownOverride)
					{
						color = Color.red;
						text = "(OVERRIDDEN) " + text;
					}
					heatLabel.color = color;
					// Heat is rounded to tenths, divided by the multiplier, then rounded up. For
					// heat 37.46 with multiplier 2: 374.6 rounds to 375, giving 37.5, then 18.75,
					// then 19.
					heatLabel.text = text + Mathf.CeilToInt((float)Mathf.RoundToInt(mechOwner.heat * 10f) / 10f / Main.heatMultiplier);
					_heat = mechOwner.heat;
				}
			}
			else
			{
				// Clearing mainUI's reference first means nothing else reaches this bar after its
				// object is destroyed.
				mainUI.heatBar = null;
				UnityEngine.Object.Destroy(mainBar.gameObject);
			}
		}
	}

	public class ZFont
	{
		public string name;

		public Font typeFace;

		public int height;

		public Color color;

		public bool shadow;

		public static Dictionary<string, ZFont> GetAllFonts()
		{
			Dictionary<string, ZFont> dictionary = null;
			if ((bool)Main.reader)
			{
				SimpleJSON.JSONNode jSONNode = SimpleJSON.JSONNode.Parse(Mech3AxInterop.Wrapper.GetBlockEntry(Main.reader.rawMainReaderData, "fonts").dataAsText);
				if (jSONNode != null)
				{
					// This node holds alternating name/value entries, so the loop advances by two
					// and reads each name at the even index.
					jSONNode = jSONNode[0][3];
					for (int i = 0; i < jSONNode.Count; i += 2)
					{
						ZFont zFont = new ZFont();
						zFont.name = jSONNode[i];
						_ = jSONNode[i + 1];
						string text = (string)ZMechDFN.ZRDnode(jSONNode, zFont.name + "/face")[0];
						// Quote characters are stripped so the face name can form a path under
						// Resources/Fonts.
						text = text.Replace("\"", "");
						zFont.typeFace = Resources.Load("Fonts/" + text) as Font;
						// Abs keeps the height positive even if the stored value is negative.
						zFont.height = Mathf.Abs((int)ZMechDFN.ZRDnode(jSONNode, zFont.name + "/height")[0]);
						// Components are read on a 0 to 255 scale with alpha 255. The division
						// below brings all four into 0 to 1, so alpha becomes 1.
						zFont.color = new Color((float)ZMechDFN.ZRDnode(jSONNode, zFont.name + "/color")[0], (float)ZMechDFN.ZRDnode(jSONNode, zFont.name + "/color")[1], (float)ZMechDFN.ZRDnode(jSONNode, zFont.name + "/color")[2], 255f);
						zFont.color /= 255f;
						// A font without a readable shadow entry keeps shadow false.
						try
						{
							zFont.shadow = (bool)ZMechDFN.ZRDnode(jSONNode, zFont.name + "/shadow")[0];
						}
						catch
						{
						}
						// The dictionary is created lazily, so the method returns null when there
						// is no reader, the parse yields nothing, or there are no entries. A
						// repeated font name makes Add throw.
						if (dictionary == null)
						{
							dictionary = new Dictionary<string, ZFont>();
						}
						dictionary.Add(zFont.name, zFont);
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// A null list returns null. An unknown name falls back to whatever entry enumerates first,
		/// and an empty list returns null.
		/// </summary>
		public static ZFont GetByName(Dictionary<string, ZFont> fontList, string name)
		{
			ZFont result = null;
			if (fontList != null)
			{
				if (fontList.ContainsKey(name))
				{
					result = fontList[name];
				}
				else
				{
					foreach (KeyValuePair<string, ZFont> font in fontList)
					{
						result = font.Value;
						break;
					}
				}
			}
			return result;
		}
	}

	public partial class MechLab
	{
		public MultiDelegate CloseDelegate = null;

		private GameObject mechPoseStage;

		private GameObject mechVisual;

		private RawImage mechImg;

		private MechlabLayoutDiagram _diagram;

		public ItemStockpileUI stockpileUI;

		public MechlabArmorUI armorUI;

		public bool armorChangeWarning;

		public RectTransform variantsPanel;

		public RectTransform chassisPanel;

		public RectTransform loadoutPanel;

		private Image varContent;

		public UnityEngine.UI.Image main;

		public UnityEngine.UI.Image right;

		public UnityEngine.UI.Image mid;

		public UnityEngine.UI.Image left;

		public UnityEngine.UI.Image bottom;

		public UnityEngine.UI.Image top;

		public UnityEngine.UI.Text mainStats;

		public UnityEngine.UI.Text loadoutStats;

		public UnityEngine.UI.Text errorStats;

		public InputField loadoutDescription;

		private Page _page = Page.Overview;

		private CriticalBlueprint.EquipmentType _equipmentDisplay;

		private CriticalBlueprint.WeaponType _weaponTypeDisplay;

		private ItemDisplayType _displayType;

		/// <summary>
		/// Static, so it is shared by every MechLab instance. It is keyed by chassis, then by
		/// string.
		/// </summary>
		private static Dictionary<Mech.Chassis, Dictionary<string, Variant>> _allVariants;

		private Mech.Chassis _workingVoidChassis;

		private bool _updatingLanceIcons;

		private Dictionary<CriticalBlueprint, int> _tempAmmoDisplayDict;

		internal Image info;

		internal UnityEngine.UI.Text infoText;

		private RectTransform topLeftInfo;

		private RectTransform topRightInfo;

		private RectTransform partySel;

		private int editingIndex;

		/// <summary>
		/// OverviewText is called only when a different, non-null diagram is assigned.
		/// </summary>
		public MainUI.MechlabLayoutDiagram diagram
		{
			get
			{
				return _diagram;
			}
			set
			{
				if (_diagram != value)
				{
					_diagram = value;
					if (_diagram != null)
					{
						OverviewText();
					}
				}
			}
		}

		/// <summary>
		/// The Overview page uses the double right panel, while the listed item pages use single
		/// panels. Sprites change only when the page actually changes, and any other page value
		/// keeps the current sprites.
		/// </summary>
		public Page page
		{
			get
			{
				return _page;
			}
			set
			{
				if (value != _page)
				{
					switch (value)
					{
					case Page.Overview:
						right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightdouble");
						right.sprite.texture.wrapMode = TextureWrapMode.Repeat;
						left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
						left.sprite.texture.wrapMode = TextureWrapMode.Repeat;
						break;
					case Page.Weapons:
					case Page.Ammo:
					case Page.Equipment:
					case Page.Groups:
						right.sprite = mainUI.cachedSprites.GetByName("lab_panel_rightsingle");
						right.sprite.texture.wrapMode = TextureWrapMode.Repeat;
						left.sprite = mainUI.cachedSprites.GetByName("lab_panel_leftsingle");
						left.sprite.texture.wrapMode = TextureWrapMode.Repeat;
						break;
					}
				}
				_page = value;
			}
		}

		/// <summary>
		/// Only stockpile items whose blueprint has this equipment type stay active. Items without
		/// a blueprint are left as they are. The value is stored even when there is no stockpile.
		/// </summary>
		public CriticalBlueprint.EquipmentType equipmentDisplay
		{
			get
			{
				return _equipmentDisplay;
			}
			set
			{
				if (stockpileUI != null)
				{
					List<CriticalLabItem> array = stockpileUI.items;
					foreach (CriticalLabItem criticalLabItem in array)
					{
						CriticalBlueprint blueprint = criticalLabItem.blueprint;
						if (blueprint != null)
						{
							if (blueprint.equipmentType == value)
							{
								criticalLabItem.main.gameObject.SetActive(value: true);
							}
							else
							{
								criticalLabItem.main.gameObject.SetActive(value: false);
							}
						}
					}
				}
				_equipmentDisplay = value;
			}
		}

		/// <summary>
		/// This mirrors equipmentDisplay, but filters stockpile items by weapon type instead of
		/// equipment type.
		/// </summary>
		public CriticalBlueprint.WeaponType weaponTypeDisplay
		{
			get
			{
				return _weaponTypeDisplay;
			}
			set
			{
				if (stockpileUI != null)
				{
					List<CriticalLabItem> array = stockpileUI.items;
					foreach (CriticalLabItem criticalLabItem in array)
					{
						CriticalBlueprint blueprint = criticalLabItem.blueprint;
						if (blueprint != null)
						{
							if (blueprint.weaponType == value)
							{
								criticalLabItem.main.gameObject.SetActive(value: true);
							}
							else
							{
								criticalLabItem.main.gameObject.SetActive(value: false);
							}
						}
					}
				}
				_weaponTypeDisplay = value;
			}
		}

		public ItemDisplayType displayType
		{
			get
			{
				return _displayType;
			}
			set
			{
				_displayType = value;
			}
		}
	}
}
