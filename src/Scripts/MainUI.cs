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
	public GameObject[] prefabs;

	private CanvasScaler _scalerComponent;

	private bool _scalerComponentFetch;

	private GUISkin default2DSkin;

	private static AudioSource _UIaudio;

	private static ZSound _mechlab_move;

	private static ZSound _mechlab_select;

	private static ZSound _mechlab_rollover;

	private static ZSound _mechlab_error;

	private static ZSound _mechlab_rolloverTick;

	private static ZSound _mechlab_energy;

	private static ZSound _mechlab_ballistic;

	private static ZSound _ui_sfx_button2;

	private static ZSound _ui_sfx_button6;

	private CachedSprites _cachedSprites;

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

	private Sprite _main_line1;

	private Sprite _hud_compass;

	private Sprite _hud_compassMask;

	private Material _radarMat;

	private Material _radarMaskMat;

	private Material _targetingTriangleMat;

	private static Texture2D _bogus;

	public float timer;

	private ZSound takeOff;

	private Stage _stage;

	private MessageBox mBox;

	public Dictionary<string, ZTexture> manifestTextures;

	public static MainUI mainUI;

	public Canvas gameCanvas;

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

	public CanvasScaler scalerComponent
	{
		get
		{
			if ((UnityEngine.Object)_scalerComponent == (UnityEngine.Object)null && !_scalerComponentFetch)
			{
				_scalerComponent = base.gameObject.GetComponent<CanvasScaler>();
				_scalerComponentFetch = true;
			}
			return _scalerComponent;
		}
	}

	internal static float uiHeight
	{
		get
		{
			if ((UnityEngine.Object)mainUI != (UnityEngine.Object)null && mainUI.scalerComponent.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
			{
				return (float)Screen.height / mainUI.transform.localScale.y;
			}
			return Screen.height;
		}
	}

	internal static float uiWidth
	{
		get
		{
			if ((UnityEngine.Object)mainUI != (UnityEngine.Object)null && mainUI.scalerComponent.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize)
			{
				return mainUI.scalerComponent.referenceResolution.x;
			}
			return Screen.width;
		}
	}

	public static AudioSource UIaudio
	{
		get
		{
			if ((UnityEngine.Object)_UIaudio == (UnityEngine.Object)null)
			{
				_UIaudio = Camera.main.gameObject.AddComponent<AudioSource>();
				_UIaudio.bypassEffects = true;
				_UIaudio.dopplerLevel = 0f;
				_UIaudio.spatialBlend = 0f;
			}
			return _UIaudio;
		}
	}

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

	public Slider SliderCopy()
	{
		if ((UnityEngine.Object)_slider == (UnityEngine.Object)null)
		{
			_slider = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/Slider")).GetComponent<Slider>();
			Image component = _slider.transform.GetChild(0).gameObject.GetComponent<Image>();
			component.sprite = sprite_progressUnfilled;
			component.type = Image.Type.Sliced;
			Image component2 = _slider.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>();
			component2.sprite = sprite_progressFilled;
			component2.type = Image.Type.Filled;
			component2.fillMethod = Image.FillMethod.Horizontal;
			Image component3 = _slider.transform.GetChild(2).GetChild(0).gameObject.GetComponent<Image>();
			component3.sprite = null;
			component3.color = Color.clear;
		}
		return UnityEngine.Object.Instantiate(_slider.gameObject).GetComponent<Slider>();
	}

	public InputField NewInputField()
	{
		if ((UnityEngine.Object)_inputField1 == (UnityEngine.Object)null)
		{
			_inputField1 = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/InputField")).GetComponent<InputField>();
			_inputField1.gameObject.name = "InputField";
		}
		return UnityEngine.Object.Instantiate(_inputField1.gameObject).GetComponent<InputField>();
	}

	public Toggle CreateToggle()
	{
		if ((UnityEngine.Object)_toggle1 == (UnityEngine.Object)null)
		{
			_toggle1 = UnityEngine.Object.Instantiate(prefabs[3]).GetComponent<Toggle>();
		}
		return UnityEngine.Object.Instantiate(_toggle1.gameObject).GetComponent<Toggle>();
	}

	public Toggle CreateWeapGroupToggle()
	{
		if ((UnityEngine.Object)_toggle2 == (UnityEngine.Object)null)
		{
			_toggle2 = UnityEngine.Object.Instantiate(prefabs[10]).GetComponent<Toggle>();
		}
		return UnityEngine.Object.Instantiate(_toggle2.gameObject).GetComponent<Toggle>();
	}

	public Toggle CreateLabeledToggle(ZFont font, string label)
	{
		if ((UnityEngine.Object)_toggleLabel1 == (UnityEngine.Object)null)
		{
			_toggleLabel1 = UnityEngine.Object.Instantiate(prefabs[4]).GetComponent<Toggle>();
		}
		return UnityEngine.Object.Instantiate(_toggleLabel1.gameObject).GetComponent<Toggle>();
	}

	public Dropdown DropDownCopy()
	{
		if ((UnityEngine.Object)_dropDown1 == (UnityEngine.Object)null)
		{
			_dropDown1 = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/Dropdown")).GetComponent<Dropdown>();
			_dropDown1.GetComponent<Image>().sprite = sprite_dropDownGraphic1;
			_dropDown1.template.gameObject.GetComponent<Image>().sprite = sprite_dropDownGraphic1;
			Toggle component = _dropDown1.template.GetComponent<ScrollRect>().content.gameObject.transform.GetChild(0).GetComponent<Toggle>();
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
			verticalScrollbar.handleRect.gameObject.GetComponent<Image>().sprite = mLabContainer3;
			verticalScrollbar.gameObject.GetComponent<Image>().color = Color.clear;
			_dropDown1.captionText.font = ZFont.GetByName(fonts, "main_darkgreen").typeFace;
			_dropDown1.captionText.color = ZFont.GetByName(fonts, "main_darkgreen").color;
			_dropDown1.itemText.font = _dropDown1.captionText.font;
			_dropDown1.itemText.color = _dropDown1.captionText.color;
			_dropDown1.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>().sprite = sprite_arrowdnmp_normal;
			SetRectSizeFull(_dropDown1.gameObject.transform.GetChild(1).gameObject.GetComponent<Image>().rectTransform, 1f);
			_dropDown1.gameObject.name = "Dropdown";
		}
		return UnityEngine.Object.Instantiate(_dropDown1.gameObject).GetComponent<Dropdown>();
	}

	public Button UIButtonCopy()
	{
		if ((UnityEngine.Object)_mainUIButton == (UnityEngine.Object)null)
		{
			_mainUIButton = UnityEngine.Object.Instantiate(prefabs[0]).GetComponent<Button>();
			_mainUIButton.GetComponent<Image>().sprite = sprite_MainUIButton;
			_mainUIButton.gameObject.name = "MainUIButton";
		}
		return UnityEngine.Object.Instantiate(_mainUIButton.gameObject).GetComponent<Button>();
	}

	public ScrollRect NewScrollRect()
	{
		if ((UnityEngine.Object)_scrollRect == (UnityEngine.Object)null)
		{
			_scrollRect = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/Scroll View")).GetComponent<ScrollRect>();
			_scrollRect.gameObject.name = "ScrollView";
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

	public OptionsMenu NewOptionsMenu()
	{
		if ((UnityEngine.Object)_optionsMenu == (UnityEngine.Object)null)
		{
			_optionsMenu = UnityEngine.Object.Instantiate((UnityEngine.GameObject)Resources.Load("UIPrefabs/OptionsMenu")).GetComponent<OptionsMenu>();
			_optionsMenu.gameObject.name = "OptionsMenu";
		}
		return UnityEngine.Object.Instantiate(_optionsMenu.gameObject).GetComponent<OptionsMenu>();
	}

	public Sprite sprite_scoreScreen
	{
		get
		{
			if ((UnityEngine.Object)_sprite_scoreScreen == (UnityEngine.Object)null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "win_background");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_scoreScreen = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_scoreScreen;
		}
	}

	public Sprite sprite_ia_bg_lines
	{
		get
		{
			if ((UnityEngine.Object)_sprite_ia_bg_lines == (UnityEngine.Object)null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "ia_bg_lines");
				texture.wrapMode = TextureWrapMode.Clamp;
				Vector4 border = new Vector4(0f, 0f, 0f, 0f);
				_sprite_ia_bg_lines = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0u, SpriteMeshType.FullRect, border);
			}
			return _sprite_ia_bg_lines;
		}
	}

	public Sprite sprite_messageBox
	{
		get
		{
			if ((UnityEngine.Object)_sprite_messageBox == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_sprite_unchecked == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_sprite_checked == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_sprite_progressFilled == (UnityEngine.Object)null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "sliderfilled");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_progressFilled = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_progressFilled;
		}
	}

	public Sprite sprite_progressUnfilled
	{
		get
		{
			if ((UnityEngine.Object)_sprite_progress == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_sprite_Mechlab_AcceptGreen == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_sprite_Mechlab_AcceptRed == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_lab_arrow_left == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_lab_arrow_right == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_lab_arrow_left_red == (UnityEngine.Object)null)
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
			if ((UnityEngine.Object)_lab_arrow_right_red == (UnityEngine.Object)null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_arrow_right_red");
				texture.wrapMode = TextureWrapMode.Clamp;
				_lab_arrow_right_red = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _lab_arrow_right_red;
		}
	}

	public Sprite sprite_Mechlab_Groups_green
	{
		get
		{
			if ((UnityEngine.Object)_sprite_Mechlab_Groups_green == (UnityEngine.Object)null)
			{
				Texture2D texture = ZTexture.GetTexture(mainUI.manifestTextures, "lab_icon5_green");
				texture.wrapMode = TextureWrapMode.Clamp;
				_sprite_Mechlab_Groups_green = Sprite.Create(rect: new Rect(0f, 0f, texture.width, texture.height), texture: texture, pivot: new Vector2(0.5f, 0.5f), pixelsPerUnit: 100f, extrude: 0u, meshType: SpriteMeshType.FullRect);
			}
			return _sprite_Mechlab_Groups_green;
		}
	}
}
