/*
 * Supplies the game's Unity UI with resources and widgets that are built only when first needed:
 * sound effects, sprites, materials and HUD helper objects are each created on first read and
 * cached in a field. Widget factories build one styled template per kind and hand out clones of
 * it. Every sprite is cut from a texture looked up in the static mainUI instance's
 * manifestTextures, so that instance and dictionary must be in place before any sprite property is
 * read, or any factory that uses sprites, such as DropDownCopy or SliderCopy. The HUD helpers are
 * tied to Main.reader.playerMech and stay null until a player mech exists. The stage setter
 * records where the options screen should return to, and FillMissionDropDown lists mission reader
 * files from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mech3DotNet;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour
{
	/// <summary>
	/// Values run 0 through 13 and double as indices into prefabs. The factory methods index
	/// prefabs with the literals 0, 3, 4 and 10, which are MainUIButton, Toggle, LabeledToggle and
	/// WeapGroupToggle here, so reordering either the enum or the array breaks those factories.
	/// </summary>
	public enum PrefabTypes
	{
		MainUIButton = 0,
		MultiplayerPanel = 1,
		AxisDebugger = 2,
		Toggle = 3,
		LabeledToggle = 4,
		TopLeftInfo = 5,
		TopRightInfo = 6,
		PartySelector = 7,
		LobbyScreen = 8,
		OpPointNode = 9,
		WeapGroupToggle = 10,
		CommonBackground = 11,
		Swipe = 12,
		VersionLabel = 13
	}

	/// <summary>
	/// Serialized from the Inspector. The factories read entries 0, 3, 4 and 10, so the array needs
	/// at least eleven entries laid out in PrefabTypes order.
	/// </summary>
	public GameObject[] prefabs;

	private CanvasScaler _scalerComponent;

	/// <summary>
	/// Set after the first lookup so the getter never searches again, even when GetComponent found
	/// nothing or the cached component is later destroyed; in both cases scalerComponent keeps
	/// returning a missing component.
	/// </summary>
	private bool _scalerComponentFetch;

	private GUISkin default2DSkin;

	/// <summary>
	/// Static, so one AudioSource is shared by every MainUI and outlives any single instance;
	/// UIaudio creates it on demand.
	/// </summary>
	private static AudioSource _UIaudio;

	/// <summary>
	/// Static caches behind the sound properties below. Each is null until its property is first
	/// read, and then holds whatever Mech.QuickSoundLoad returned.
	/// </summary>
	private static ZSound _mechlab_move;

	private static ZSound _mechlab_select;

	private static ZSound _mechlab_rollover;

	private static ZSound _mechlab_error;

	private static ZSound _mechlab_rolloverTick;

	private static ZSound _mechlab_energy;

	private static ZSound _mechlab_ballistic;

	private static ZSound _ui_sfx_button2;

	private static ZSound _ui_sfx_button6;

	/// <summary>
	/// Created by cachedSprites on first read.
	/// </summary>
	private CachedSprites _cachedSprites;

	/// <summary>
	/// Widget templates, one per factory method. The first call builds and styles the template, and
	/// every call returns a fresh Instantiate of it, so callers never receive the template itself,
	/// which stays as a live object.
	/// </summary>
	private Slider _slider;

	private InputField _inputField1;

	private Toggle _toggle1;

	private Toggle _toggle2;

	private Toggle _toggleLabel1;

	private Dropdown _dropDown1;

	private Button _mainUIButton;

	private ScrollRect _scrollRect;

	private OptionsMenu _optionsMenu;

	public MechLab mechLab;

	/// <summary>
	/// Backing fields for the sprite properties; each is filled the first time its property is
	/// read.
	/// </summary>
	private Sprite _sprite_scoreScreen;

	private Sprite _sprite_ia_bg_lines;

	private Sprite _sprite_messageBox;

	private Sprite _sprite_unchecked;

	private Sprite _sprite_checked;

	private Sprite _sprite_progressFilled;

	private Sprite _sprite_progress;

	private Sprite _sprite_Mechlab_AcceptGreen;

	private Sprite _sprite_Mechlab_AcceptRed;

	private Sprite _lab_arrow_left;

	private Sprite _lab_arrow_right;

	private Sprite _lab_arrow_left_red;

	private Sprite _lab_arrow_right_red;

	private Sprite _sprite_Mechlab_Groups_green;

	private Sprite _sprite_Mechlab_Groups_red;

	private Sprite _sprite_Mechlab_mainEdit_green;

	private Sprite _sprite_Mechlab_mainEdit_red;

	private Sprite _sprite_Mechlab_overview_green;

	private Sprite _sprite_Mechlab_overview_red;

	private Sprite _sprite_Mechlab_glow;

	private Sprite _sprite_HUD_waypointCenter;

	private Sprite _sprite_HUD_enArrowDown;

	private Sprite _sprite_HUD_enArrowUp;

	private Sprite _sprite_HUD_enArrowLeft;

	private Sprite _sprite_HUD_enArrowRight;

	private Sprite _sprite_HUD_allyArrowDown;

	private Sprite _sprite_HUD_allyArrowUp;

	private Sprite _sprite_HUD_allyArrowLeft;

	private Sprite _sprite_HUD_allyArrowRight;

	private Sprite _sprite_HUD_reticleBlue;

	private Sprite _sprite_HUD_reticleGreen;

	private Sprite _sprite_HUD_reticleYellow;

	private Sprite _sprite_HUD_reticleRed;

	private Sprite _sprite_UI_cursorOrange;

	private Sprite _sprite_hud_weapon_chain;

	private Sprite _sprite_lab_togglel_green;

	private Sprite _sprite_lab_toggler_green;

	private Sprite _sprite_arrowdnmp_normal;

	private Sprite _dropDownGraphic1;

	private Sprite _dropDownGraphic2;

	private Sprite _dropDownGraphic3;

	private Sprite _sprite_MainUIButton;

	private Sprite _mLabContainer1;

	private Sprite _mLabContainer2;

	private Sprite _mLabContainer3;

	private Sprite _mLabContainer4;

	private Sprite _main_line1;

	private Sprite _hud_compass;

	private Sprite _hud_compassMask;

	/// <summary>
	/// Backing fields for the shader-built materials, created on first read.
	/// </summary>
	private Material _radarMat;

	private Material _radarMaskMat;

	private Material _targetingTriangleMat;

	private static Texture2D _bogus;

	public float timer;

	private ZSound takeOff;

	private Stage _stage;

	private MessageBox mBox;

	/// <summary>
	/// Texture lookup table read by every sprite property, always through the static mainUI rather
	/// than through this instance.
	/// </summary>
	public Dictionary<string, ZTexture> manifestTextures;

	/// <summary>
	/// Static handle to the active MainUI. uiHeight and uiWidth tolerate it being null, but the
	/// sprite properties dereference it directly.
	/// </summary>
	public static MainUI mainUI;

	public Canvas gameCanvas;

	/// <summary>
	/// Font table exposed through fonts. DropDownCopy looks up "main_darkgreen" in it, so that key
	/// must be present before the first dropdown is built.
	/// </summary>
	private Dictionary<string, ZFont> _fonts;

	public Image HUD;

	public Image rGUI;

	public WeaponRackUI weaponsRack;

	public EquipmentRackUI equipmentRack;

	public RadarUI radarUI;

	public CompassUI compassUI;

	private ReticleZoom _retZoom;

	public Reticle reticle;

	public HTALPanel htalPlayer;

	public HTALPanel htalOther;

	/// <summary>
	/// Public, so it can be assigned directly as well as through targeting, whose getter only
	/// builds a new one while this is null.
	/// </summary>
	public TargetingTriangle _targeting;

	private ThrottleBar _speedMeter;

	private HeatBar _heatBar;

	public Material defaultMaterial;

	public RawImage disclaimerSplash;

	public Image swipe;

	private Image loadingBar1;

	private Image loadingBar1Parent;

	public RawImage commonBG;

	public RawImage bannerBG;

	internal RectTransform page_Main;

	internal RectTransform page_MultiplayerSetup;

	public HDock HUDdock;

	public Image cursorUI;

	private Material swipeMat;

	private int mat_swipeOpen;

	private int mat_swipeClose;

	private int mat_swipeLetterOpen;

	private int mat_swipeColor;

	private bool console;

	private Image consoleScreen;

	private InputField consoleLog;

	private InputField consoleInput;

	private float consoleTransition;

	private Vector2 GUIscrollPos;

	internal Image satMapScreen;

	internal OptionsMenu optionsMenu;

	private Image mpBGBanner;

	/// <summary>
	/// Fetches the CanvasScaler on this GameObject once and caches it; the fetch flag stops
	/// repeated lookups when the component is absent.
	/// </summary>
	public CanvasScaler scalerComponent
	{
		get
		{
			if (_scalerComponent == null && !_scalerComponentFetch)
			{
				_scalerComponent = base.gameObject.GetComponent<CanvasScaler>();
				_scalerComponentFetch = true;
			}
			return _scalerComponent;
		}
	}

	/// <summary>
	/// Under ScaleWithScreenSize this divides the pixel height by the root transform's vertical
	/// scale, giving the height in canvas units: a 1080-pixel screen with a localScale.y of 1.5
	/// yields 720. With no mainUI, or under any other scale mode, it is just Screen.height. The
	/// check reads mainUI.scalerComponent without a null test, so mainUI must carry a CanvasScaler.
	/// </summary>
	internal static float uiHeight
	{
		get
		{
			if (mainUI != null && mainUI.scalerComponent.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
			{
				return (float)Screen.height / mainUI.transform.localScale.y;
			}
			return Screen.height;
		}
	}

	/// <summary>
	/// Under ScaleWithScreenSize this returns the scaler's reference width unchanged rather than
	/// deriving it from the screen, so a reference resolution of 1920 gives 1920 at any window
	/// size. Otherwise it is Screen.width in pixels.
	/// </summary>
	internal static float uiWidth
	{
		get
		{
			if (mainUI != null && mainUI.scalerComponent.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
			{
				return mainUI.scalerComponent.referenceResolution.x;
			}
			return Screen.width;
		}
	}

	/// <summary>
	/// First read adds an AudioSource to the main camera's GameObject. The source is fully 2D
	/// (spatialBlend 0), has no Doppler and bypasses effects, so UI sounds play at the same level
	/// wherever the camera is. Camera.main must exist at that moment. If that camera is destroyed,
	/// the Unity null check makes the next read add a fresh source to whichever camera is then
	/// main.
	/// </summary>
	public static AudioSource UIaudio
	{
		get
		{
			if (_UIaudio == null)
			{
				_UIaudio = Camera.main.gameObject.AddComponent<AudioSource>();
				_UIaudio.bypassEffects = true;
				_UIaudio.dopplerLevel = 0f;
				_UIaudio.spatialBlend = 0f;
			}
			return _UIaudio;
		}
	}

	/// <summary>
	/// On first read, loads the named sound from the given set folder through Mech.QuickSoundLoad
	/// and caches it statically; the sound properties below follow the same pattern.
	/// </summary>
	public static ZSound mechlab_move
	{
		get
		{
			if (_mechlab_move == null)
			{
				_mechlab_move = Mech.QuickSoundLoad("mechlab_move", "SETS/MECHLAB");
			}
			return _mechlab_move;
		}
	}

	public static ZSound mechlab_select
	{
		get
		{
			if (_mechlab_select == null)
			{
				_mechlab_select = Mech.QuickSoundLoad("icon_select", "SETS/MECHLAB");
			}
			return _mechlab_select;
		}
	}

	/// <summary>
	/// Loads the asset "icon_rollover". The asset named "mechlab_rollover" is served by
	/// mechlab_rolloverTick instead, so property names and asset names do not line up one to one.
	/// </summary>
	public static ZSound mechlab_rollover
	{
		get
		{
			if (_mechlab_rollover == null)
			{
				_mechlab_rollover = Mech.QuickSoundLoad("icon_rollover", "SETS/MECHLAB");
			}
			return _mechlab_rollover;
		}
	}

	public static ZSound mechlab_error
	{
		get
		{
			if (_mechlab_error == null)
			{
				_mechlab_error = Mech.QuickSoundLoad("mechlab_error", "SETS/MECHLAB");
			}
			return _mechlab_error;
		}
	}

	public static ZSound mechlab_rolloverTick
	{
		get
		{
			if (_mechlab_rolloverTick == null)
			{
				_mechlab_rolloverTick = Mech.QuickSoundLoad("mechlab_rollover", "SETS/MECHLAB");
			}
			return _mechlab_rolloverTick;
		}
	}

	/// <summary>
	/// Unlike the mechlab sounds above, this one and mechlab_ballistic come from the "SETS/common"
	/// folder.
	/// </summary>
	public static ZSound mechlab_energy
	{
		get
		{
			if (_mechlab_energy == null)
			{
				_mechlab_energy = Mech.QuickSoundLoad("energy_recharge", "SETS/common");
			}
			return _mechlab_energy;
		}
	}

	public static ZSound mechlab_ballistic
	{
		get
		{
			if (_mechlab_ballistic == null)
			{
				_mechlab_ballistic = Mech.QuickSoundLoad("ammo_reload", "SETS/common");
			}
			return _mechlab_ballistic;
		}
	}

	/// <summary>
	/// Both button sounds come from the "SETS/MENU" folder: button2 loads "menu_rollover" and
	/// button6 loads "menu_select".
	/// </summary>
	public static ZSound ui_sfx_button2
	{
		get
		{
			if (_ui_sfx_button2 == null)
			{
				_ui_sfx_button2 = Mech.QuickSoundLoad("menu_rollover", "SETS/MENU");
			}
			return _ui_sfx_button2;
		}
	}

	public static ZSound ui_sfx_button6
	{
		get
		{
			if (_ui_sfx_button6 == null)
			{
				_ui_sfx_button6 = Mech.QuickSoundLoad("menu_select", "SETS/MENU");
			}
			return _ui_sfx_button6;
		}
	}

	public CachedSprites cachedSprites
	{
		get
		{
			if (_cachedSprites == null)
			{
				_cachedSprites = new CachedSprites();
			}
			return _cachedSprites;
		}
	}

	/// <summary>
	/// On first call, builds the slider template from the Resources prefab "UIPrefabs/Slider", then
	/// clones it. The styling assumes the prefab's child order: child 0 is the background, child
	/// 1's first child is the fill and child 2's first child is the handle. Reordering the prefab's
	/// children would put sprites on the wrong parts or throw.
	/// </summary>
	public Slider SliderCopy()
	{
		if (_slider == null)
		{
			_slider = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/Slider")).GetComponent<Slider>();
			Image component = _slider.transform.GetChild(0).gameObject.GetComponent<Image>();
			// Reads sprite_progressUnfilled here and sprite_progressFilled two steps later, so
			// manifestTextures must already hold "sliderunfilled" and "sliderfilled".
			component.sprite = sprite_progressUnfilled;
			component.type = Image.Type.Sliced;
			Image component2 = _slider.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>();
			component2.sprite = sprite_progressFilled;
			// A Filled image with a horizontal fill method crops the fill to its fill amount
			// instead of stretching it.
			component2.type = Image.Type.Filled;
			component2.fillMethod = Image.FillMethod.Horizontal;
			Image component3 = _slider.transform.GetChild(2).GetChild(0).gameObject.GetComponent<Image>();
			// The handle is made invisible by removing its sprite and setting its color fully
			// transparent, while the object itself stays in place.
			component3.sprite = null;
			component3.color = Color.clear;
		}
		return UnityEngine.Object.Instantiate(_slider.gameObject).GetComponent<Slider>();
	}

	/// <summary>
	/// Same template-and-clone pattern over the "UIPrefabs/InputField" prefab. The template is
	/// renamed, so clones come out as "InputField(Clone)".
	/// </summary>
	public InputField NewInputField()
	{
		if (_inputField1 == null)
		{
			_inputField1 = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/InputField")).GetComponent<InputField>();
			_inputField1.gameObject.name = "InputField";
		}
		return UnityEngine.Object.Instantiate(_inputField1.gameObject).GetComponent<InputField>();
	}

	/// <summary>
	/// Clones the prefab at index 3, PrefabTypes.Toggle, with no extra styling.
	/// </summary>
	public Toggle CreateToggle()
	{
		if (_toggle1 == null)
		{
			_toggle1 = UnityEngine.Object.Instantiate(prefabs[3]).GetComponent<Toggle>();
		}
		return UnityEngine.Object.Instantiate(_toggle1.gameObject).GetComponent<Toggle>();
	}

	/// <summary>
	/// Clones the prefab at index 10, PrefabTypes.WeapGroupToggle.
	/// </summary>
	public Toggle CreateWeapGroupToggle()
	{
		if (_toggle2 == null)
		{
			_toggle2 = UnityEngine.Object.Instantiate(prefabs[10]).GetComponent<Toggle>();
		}
		return UnityEngine.Object.Instantiate(_toggle2.gameObject).GetComponent<Toggle>();
	}

	/// <summary>
	/// Clones the prefab at index 4, PrefabTypes.LabeledToggle, through the same cached template.
	/// </summary>
	public Toggle CreateLabeledToggle(ZFont font, string label)
	{
		if (_toggleLabel1 == null)
		{
			_toggleLabel1 = UnityEngine.Object.Instantiate(prefabs[4]).GetComponent<Toggle>();
		}
		return UnityEngine.Object.Instantiate(_toggleLabel1.gameObject).GetComponent<Toggle>();
	}

	/// <summary>
	/// On first call, builds a styled dropdown template from "UIPrefabs/Dropdown"; each call then
	/// clones it. The styling touches the closed box, the popup template, its first item toggle,
	/// the scrollbar, the caption and item text, and the arrow, so manifestTextures and the
	/// "main_darkgreen" font must be loaded beforehand. Later changes to those resources do not
	/// reach a template that already exists.
	/// </summary>
	public Dropdown DropDownCopy()
	{
		if (_dropDown1 == null)
		{
			_dropDown1 = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/Dropdown")).GetComponent<Dropdown>();
			_dropDown1.GetComponent<Image>().sprite = sprite_dropDownGraphic1;
			_dropDown1.template.gameObject.GetComponent<Image>().sprite = sprite_dropDownGraphic1;
			// The first child of the popup's scroll content is the item prototype that Dropdown
			// copies for each option, so styling it styles every option row.
			Toggle component = _dropDown1.template.GetComponent<ScrollRect>().content.gameObject.transform.GetChild(0).GetComponent<Toggle>();
			// Rows show no tint at rest, a green overlay at alpha 62 of 255 (about 24 percent) on
			// hover, and alpha 127 (about 50 percent) while pressed, fading over an eighth of a
			// second. Fields left out of the initializer, such as disabledColor and selectedColor,
			// keep the default Color of all zeros, which is fully transparent.
			component.colors = new ColorBlock
			{
				normalColor = Color.clear,
				highlightedColor = new Color32(119, 180, 125, 62),
				pressedColor = new Color32(119, 180, 125, 127),
				colorMultiplier = 1f,
				fadeDuration = 0.125f
			};
			component.graphic.gameObject.GetComponent<Image>().sprite = sprite_hud_weapon_chain;
			SetRectSizeFull(component.graphic.gameObject.GetComponent<Image>().rectTransform, 1f);
			Scrollbar verticalScrollbar = _dropDown1.template.GetComponent<ScrollRect>().verticalScrollbar;
			// The scrollbar handle uses the mLabContainer3 sprite with its 3-pixel border, while
			// the track behind it is made transparent.
			verticalScrollbar.handleRect.gameObject.GetComponent<Image>().sprite = mLabContainer3;
			verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
			// The font entry is looked up twice, once for the typeface and once for the color. The
			// item text then copies the caption's values so both match.
			_dropDown1.captionText.font = ZFont.GetByName(fonts, "main_darkgreen").typeFace;
			_dropDown1.captionText.color = ZFont.GetByName(fonts, "main_darkgreen").color;
			_dropDown1.itemText.font = _dropDown1.captionText.font;
			_dropDown1.itemText.color = _dropDown1.captionText.color;
			// Assumes the arrow graphic is child 1 of the dropdown root in the prefab.
			_dropDown1.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = sprite_arrowdnmp_normal;
			SetRectSizeFull(_dropDown1.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>().rectTransform, 1f);
			_dropDown1.gameObject.name = "Dropdown";
		}
		return UnityEngine.Object.Instantiate(_dropDown1.gameObject).GetComponent<Dropdown>();
	}

	/// <summary>
	/// Clones prefab index 0, PrefabTypes.MainUIButton, after swapping the template's Image sprite
	/// for sprite_MainUIButton.
	/// </summary>
	public Button UIButtonCopy()
	{
		if (_mainUIButton == null)
		{
			_mainUIButton = UnityEngine.Object.Instantiate(prefabs[0]).GetComponent<Button>();
			_mainUIButton.GetComponent<Image>().sprite = sprite_MainUIButton;
			_mainUIButton.gameObject.name = "MainUIButton";
		}
		return UnityEngine.Object.Instantiate(_mainUIButton.gameObject).GetComponent<Button>();
	}

	/// <summary>
	/// Builds the scroll view template from "UIPrefabs/Scroll View" once and clones it. Movement is
	/// clamped with zero elasticity, so content stops hard at its edges without bouncing, and the
	/// vertical scrollbar is always shown.
	/// </summary>
	public ScrollRect NewScrollRect()
	{
		if (_scrollRect == null)
		{
			_scrollRect = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/Scroll View")).GetComponent<ScrollRect>();
			_scrollRect.gameObject.name = "ScrollView";
			// Wheel sensitivity is 800 in a Linux standalone player and 20 elsewhere, a factor of
			// 40. RuntimePlatform.LinuxPlayer does not match the Linux editor, which gets 20.
			if (Application.platform == RuntimePlatform.LinuxPlayer)
			{
				_scrollRect.scrollSensitivity = 800f;
			}
			else
			{
				_scrollRect.scrollSensitivity = 20f;
			}
			_scrollRect.elasticity = 0f;
			_scrollRect.movementType = ScrollRect.MovementType.Clamped;
			_scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
		}
		return UnityEngine.Object.Instantiate(_scrollRect.gameObject).GetComponent<ScrollRect>();
	}

	/// <summary>
	/// Template-and-clone over the "UIPrefabs/OptionsMenu" prefab; each caller gets its own
	/// OptionsMenu component on a new clone.
	/// </summary>
	public OptionsMenu NewOptionsMenu()
	{
		if (_optionsMenu == null)
		{
			_optionsMenu = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/OptionsMenu")).GetComponent<OptionsMenu>();
			_optionsMenu.gameObject.name = "OptionsMenu";
		}
		return UnityEngine.Object.Instantiate(_optionsMenu.gameObject).GetComponent<OptionsMenu>();
	}

	/// <summary>
	/// Each sprite property follows one pattern. On first read it fetches a texture by key from
	/// mainUI.manifestTextures, sets it to clamp, and wraps the whole texture in a sprite with a
	/// centered pivot at 100 pixels per unit. The result is cached, so later reads cost nothing.
	/// </summary>
	public Sprite sprite_scoreScreen
	{
		get
		{
			if (_sprite_scoreScreen == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "win_background");
				// The wrap mode is set on the shared texture object, so the change applies to
				// every other user of that texture, not only to this sprite.
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_scoreScreen = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_scoreScreen;
		}
	}

	/// <summary>
	/// Passes an all-zero border explicitly, so the sprite has no 9-slice margins even though it
	/// uses the overload that accepts a border.
	/// </summary>
	public Sprite sprite_ia_bg_lines
	{
		get
		{
			if (_sprite_ia_bg_lines == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "ia_bg_lines");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(0f, 0f, 0f, 0f);
				_sprite_ia_bg_lines = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _sprite_ia_bg_lines;
		}
	}

	/// <summary>
	/// A 3-pixel border on each side (the Vector4 is left, bottom, right, top) lets a Sliced Image
	/// keep a 3-pixel frame while only the middle stretches. For example, a 32 by 32 texture drawn
	/// at 200 by 100 keeps its 3 by 3 corners intact.
	/// </summary>
	public Sprite sprite_messageBox
	{
		get
		{
			if (_sprite_messageBox == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "message_box");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_sprite_messageBox = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _sprite_messageBox;
		}
	}

	public Sprite sprite_unchecked
	{
		get
		{
			if (_sprite_unchecked == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "unchecked");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_unchecked = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_unchecked;
		}
	}

	public Sprite sprite_checked
	{
		get
		{
			if (_sprite_checked == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "checked");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_checked = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_checked;
		}
	}

	public Sprite sprite_progressFilled
	{
		get
		{
			if (_sprite_progressFilled == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "sliderfilled");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_progressFilled = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_progressFilled;
		}
	}

	/// <summary>
	/// Backed by _sprite_progress rather than a field named after the property, and loads the
	/// "sliderunfilled" texture.
	/// </summary>
	public Sprite sprite_progressUnfilled
	{
		get
		{
			if (_sprite_progress == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "sliderunfilled");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_progress = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_progress;
		}
	}

	public Sprite sprite_Mechlab_AcceptGreen
	{
		get
		{
			if (_sprite_Mechlab_AcceptGreen == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_accept_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_AcceptGreen = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_AcceptGreen;
		}
	}

	public Sprite sprite_Mechlab_AcceptRed
	{
		get
		{
			if (_sprite_Mechlab_AcceptRed == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_accept_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_AcceptRed = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_AcceptRed;
		}
	}

	public Sprite lab_arrow_left
	{
		get
		{
			if (_lab_arrow_left == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_arrow_left");
				texture.wrapMode = TextureWrapMode.Clamp;
				_lab_arrow_left = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _lab_arrow_left;
		}
	}

	public Sprite lab_arrow_right
	{
		get
		{
			if (_lab_arrow_right == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_arrow_right");
				texture.wrapMode = TextureWrapMode.Clamp;
				_lab_arrow_right = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _lab_arrow_right;
		}
	}

	public Sprite lab_arrow_left_red
	{
		get
		{
			if (_lab_arrow_left_red == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_arrow_left_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_lab_arrow_left_red = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _lab_arrow_left_red;
		}
	}

	public Sprite lab_arrow_right_red
	{
		get
		{
			if (_lab_arrow_right_red == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_arrow_right_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_lab_arrow_right_red = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _lab_arrow_right_red;
		}
	}

	/// <summary>
	/// Texture keys are numbered: Groups uses lab_icon5, mainEdit uses lab_icon2 and overview uses
	/// lab_icon1, each with a green and a red variant.
	/// </summary>
	public Sprite sprite_Mechlab_Groups_green
	{
		get
		{
			if (_sprite_Mechlab_Groups_green == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon5_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_Groups_green = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_Groups_green;
		}
	}

	public Sprite sprite_Mechlab_Groups_red
	{
		get
		{
			if (_sprite_Mechlab_Groups_red == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon5_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_Groups_red = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_Groups_red;
		}
	}

	public Sprite sprite_Mechlab_mainEdit_green
	{
		get
		{
			if (_sprite_Mechlab_mainEdit_green == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon2_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_mainEdit_green = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_mainEdit_green;
		}
	}

	public Sprite sprite_Mechlab_mainEdit_red
	{
		get
		{
			if (_sprite_Mechlab_mainEdit_red == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon2_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_mainEdit_red = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_mainEdit_red;
		}
	}

	public Sprite sprite_Mechlab_overview_green
	{
		get
		{
			if (_sprite_Mechlab_overview_green == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon1_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_overview_green = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_overview_green;
		}
	}

	public Sprite sprite_Mechlab_overview_red
	{
		get
		{
			if (_sprite_Mechlab_overview_red == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon1_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_overview_red = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_overview_red;
		}
	}

	public Sprite sprite_Mechlab_glow
	{
		get
		{
			if (_sprite_Mechlab_glow == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon_glow");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_glow = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_glow;
		}
	}

	public Sprite sprite_HUD_enArrowUp
	{
		get
		{
			if (_sprite_HUD_enArrowUp == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_arrow_enemy_up");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_enArrowUp = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_enArrowUp;
		}
	}

	public Sprite sprite_HUD_enArrowLeft
	{
		get
		{
			if (_sprite_HUD_enArrowLeft == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_arrow_enemy_left");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_enArrowLeft = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_enArrowLeft;
		}
	}

	public Sprite sprite_HUD_enArrowRight
	{
		get
		{
			if (_sprite_HUD_enArrowRight == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_arrow_enemy_right");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_enArrowRight = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_enArrowRight;
		}
	}

	public Sprite sprite_HUD_allyArrowLeft
	{
		get
		{
			if (_sprite_HUD_allyArrowLeft == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_arrow_ally_left");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_allyArrowLeft = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_allyArrowLeft;
		}
	}

	public Sprite sprite_HUD_allyArrowRight
	{
		get
		{
			if (_sprite_HUD_allyArrowRight == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_arrow_ally_right");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_allyArrowRight = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_allyArrowRight;
		}
	}

	public Sprite sprite_HUD_reticleBlue
	{
		get
		{
			if (_sprite_HUD_reticleBlue == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_reticle_blue");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_reticleBlue = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_reticleBlue;
		}
	}

	public Sprite sprite_HUD_reticleGreen
	{
		get
		{
			if (_sprite_HUD_reticleGreen == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_reticle_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_reticleGreen = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_reticleGreen;
		}
	}

	public Sprite sprite_HUD_reticleYellow
	{
		get
		{
			if (_sprite_HUD_reticleYellow == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_reticle_yellow");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_reticleYellow = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_reticleYellow;
		}
	}

	public Sprite sprite_HUD_reticleRed
	{
		get
		{
			if (_sprite_HUD_reticleRed == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_reticle_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_HUD_reticleRed = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_HUD_reticleRed;
		}
	}

	public Sprite sprite_UI_cursorOrange
	{
		get
		{
			if (_sprite_UI_cursorOrange == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "cursor_orange");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_UI_cursorOrange = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_UI_cursorOrange;
		}
	}

	public Sprite sprite_hud_weapon_chain
	{
		get
		{
			if (_sprite_hud_weapon_chain == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_weapon_chain");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_hud_weapon_chain = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_hud_weapon_chain;
		}
	}

	public Sprite sprite_lab_togglel_green
	{
		get
		{
			if (_sprite_lab_togglel_green == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_togglel_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_lab_togglel_green = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_lab_togglel_green;
		}
	}

	public Sprite sprite_lab_toggler_green
	{
		get
		{
			if (_sprite_lab_toggler_green == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_toggler_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_lab_toggler_green = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_lab_toggler_green;
		}
	}

	public Sprite sprite_arrowdnmp_normal
	{
		get
		{
			if (_sprite_arrowdnmp_normal == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "arrowdnmp_normal");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_arrowdnmp_normal = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_arrowdnmp_normal;
		}
	}

	/// <summary>
	/// Has a 3-pixel border like the message box. DropDownCopy uses it for both the closed box and
	/// the popup list.
	/// </summary>
	public Sprite sprite_dropDownGraphic1
	{
		get
		{
			if (_dropDownGraphic1 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "dropdown_graphic1");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_dropDownGraphic1 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _dropDownGraphic1;
		}
	}

	public Sprite sprite_dropDownGraphic2
	{
		get
		{
			if (_dropDownGraphic2 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "dropdown_graphic2");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_dropDownGraphic2 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _dropDownGraphic2;
		}
	}

	public Sprite sprite_MainUIButton
	{
		get
		{
			if (_sprite_MainUIButton == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "main_button");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_MainUIButton = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_MainUIButton;
		}
	}

	/// <summary>
	/// The four container sprites share a 3-pixel 9-slice border and differ only in texture key.
	/// DropDownCopy uses mLabContainer3 for its scrollbar handle.
	/// </summary>
	public Sprite mLabContainer1
	{
		get
		{
			if (_mLabContainer1 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_container1");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_mLabContainer1 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _mLabContainer1;
		}
	}

	public Sprite mLabContainer2
	{
		get
		{
			if (_mLabContainer2 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_container2");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_mLabContainer2 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _mLabContainer2;
		}
	}

	public Sprite mLabContainer3
	{
		get
		{
			if (_mLabContainer3 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_container3");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_mLabContainer3 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _mLabContainer3;
		}
	}

	public Sprite mLabContainer4
	{
		get
		{
			if (_mLabContainer4 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_container4");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(3f, 3f, 3f, 3f);
				_mLabContainer4 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _mLabContainer4;
		}
	}

	/// <summary>
	/// Uses a 1-pixel border rather than the 3 pixels of the container sprites.
	/// </summary>
	public Sprite main_line1
	{
		get
		{
			if (_main_line1 == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "main_line1");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(1f, 1f, 1f, 1f);
				_main_line1 = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _main_line1;
		}
	}

	public Sprite hud_compass
	{
		get
		{
			if (_hud_compass == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_compass");
				texture.wrapMode = TextureWrapMode.Clamp;
				_hud_compass = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _hud_compass;
		}
	}

	public Sprite hud_compassMask
	{
		get
		{
			if (_hud_compassMask == null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_compass_mask");
				texture.wrapMode = TextureWrapMode.Clamp;
				_hud_compassMask = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _hud_compassMask;
		}
	}

	/// <summary>
	/// Built on first read from a shader found by name. Shader.Find only finds shaders that are
	/// included in the build, so a player must ship "UnMech3/UI/Radar" for this to work. The other
	/// two materials follow the same pattern.
	/// </summary>
	public Material radarMat
	{
		get
		{
			if (_radarMat == null)
			{
				_radarMat = new Material(Shader.Find("UnMech3/UI/Radar"));
			}
			return _radarMat;
		}
	}

	public Material radarMaskMat
	{
		get
		{
			if (_radarMaskMat == null)
			{
				_radarMaskMat = new Material(Shader.Find("UnMech3/UI/RadarMask"));
			}
			return _radarMaskMat;
		}
	}

	public Material targetingTriangleMat
	{
		get
		{
			if (_targetingTriangleMat == null)
			{
				_targetingTriangleMat = new Material(Shader.Find("UnMech3/UI/TargetingTriangle"));
			}
			return _targetingTriangleMat;
		}
	}

	/// <summary>
	/// Static placeholder texture, 4 by 4 pixels and named "bogus", made once and shared by every
	/// caller.
	/// </summary>
	public static Texture2D bogus
	{
		get
		{
			if (_bogus == null)
			{
				_bogus = new Texture2D(4, 4);
				_bogus.name = "bogus";
			}
			return _bogus;
		}
	}

	/// <summary>
	/// Setting Options_Goto also records where the options screen should go back to, based on the
	/// stage being left: from Pause it returns to InGame, and from anything else to
	/// Options_BackToMain. The check reads _stage before it is overwritten, which is why the
	/// assignment comes last. Setting Options_Goto twice in a row replaces the first choice with
	/// Options_BackToMain, because the previous stage is then Options_Goto.
	/// </summary>
	public Stage stage
	{
		get
		{
			return _stage;
		}
		set
		{
			if (value == Stage.Options_Goto)
			{
				stage_returnFromOptions = ((_stage == Stage.Pause) ? Stage.InGame : Stage.Options_BackToMain);
			}
			_stage = value;
		}
	}

	/// <summary>
	/// Forwards to the static Main.reader on every read; nothing is cached here.
	/// </summary>
	public Main reader
	{
		get
		{
			return Main.reader;
		}
	}

	public Dictionary<string, ZFont> fonts
	{
		get
		{
			return _fonts;
		}
	}

	/// <summary>
	/// On first read, creates a new GameObject named "Zoom Lens" carrying a ReticleZoom. If that
	/// object is destroyed, the Unity null check makes the next read create another.
	/// </summary>
	public ReticleZoom retZoom
	{
		get
		{
			if (_retZoom == null)
			{
				_retZoom = new GameObject("Zoom Lens").AddComponent<ReticleZoom>();
			}
			return _retZoom;
		}
	}

	/// <summary>
	/// Built against the player mech the first time it is read while one exists; until then it
	/// returns null and retries on each read. Assigning null through the setter makes the next read
	/// build a fresh one for the current player mech. speedMeter and heatBar below behave the same
	/// way.
	/// </summary>
	public TargetingTriangle targeting
	{
		get
		{
			if (_targeting == null && Main.reader.playerMech != null)
			{
				_targeting = new TargetingTriangle(Main.reader.playerMech);
			}
			return _targeting;
		}
		set
		{
			_targeting = value;
		}
	}

	public ThrottleBar speedMeter
	{
		get
		{
			if (_speedMeter == null && Main.reader.playerMech != null)
			{
				_speedMeter = new ThrottleBar(Main.reader.playerMech);
			}
			return _speedMeter;
		}
		set
		{
			_speedMeter = value;
		}
	}

	public HeatBar heatBar
	{
		get
		{
			if (_heatBar == null && Main.reader.playerMech != null)
			{
				_heatBar = new HeatBar(Main.reader.playerMech);
			}
			return _heatBar;
		}
		set
		{
			_heatBar = value;
		}
	}

	/// <summary>
	/// Refills the dropdown with mission reader names from the current map's folder under
	/// reader.mech3ZbdLocation. Options are cleared first, so a missing folder leaves the dropdown
	/// empty rather than showing stale entries.
	/// </summary>
	private void FillMissionDropDown(Dropdown dropDown)
	{
		dropDown.ClearOptions();
		List<Dropdown.OptionData> list = new List<Dropdown.OptionData>();
		string path = reader.mech3ZbdLocation + "/" + reader.quickSettings.map;
		if (Directory.Exists(path))
		{
			string[] files = Directory.GetFiles(path, "reader*.zbd");
			// Ordinal sorting compares character codes, so the order is textual, not numeric. The
			// files reader.zbd, reader1.zbd, reader10.zbd and reader2.zbd sort in exactly that
			// order, since '.' sorts before the digits.
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string path2 in files)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path2);
				// Drops the plain "reader" file so only suffixed readers become options; from the
				// four files above, the options are reader1, reader10 and reader2. The comparison
				// is case-sensitive.
				if (fileNameWithoutExtension != "reader")
				{
					list.Add(new Dropdown.OptionData(fileNameWithoutExtension));
				}
			}
		}
		dropDown.AddOptions(list);
	}
}
