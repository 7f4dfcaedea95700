/*
 * Builds the mechlab diagram panel for one mech part and derives display values for a
 * critical-slot list item. MLDiagramPart creates a sliced background with a vertical layout and a
 * translucent title strip. The strip holds a clickable part title and a crit counter, and clicking
 * the title makes its part the owning diagram's selected part. Its Update recomputes the counter
 * from the owner's variant and highlights the strip while its part is selected. CriticalLabItem
 * holds a component that may be a Critical or a CriticalBlueprint, and reads weight, blueprint,
 * crit counts and name from whichever type it holds.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class MainUI : MonoBehaviour {
	public class MLDiagramPart {
		public MechlabLayoutDiagram owner;

		public Image main;

		public Image underTitle;

		public Text pTitle;

		public Text pCrits;

		public Critical.MechPart part;

		private Color mechPartLabel_defaultColor;

		public MLDiagramPart(MechlabLayoutDiagram ownr, RectTransform colParent, float height, string title, Critical.MechPart prt) {
			owner = ownr;
			part = prt;
			main = MainUI.CreateImageRect(colParent);
			main.sprite = mainUI.mLabContainer2;
			main.type = Image.Type.Sliced;
			// Only HD mode gives the panel a visible gray background; every other mode leaves it
			// transparent.
			if (owner.diagramMode == MechlabLayoutDiagram.DiagramMode.HD) {
				main.color = Color.gray;
			} else {
				main.color = Color.clear;
			}
			VerticalLayoutGroup verticalLayoutGroup = main.gameObject.AddComponent< VerticalLayoutGroup > ();
			verticalLayoutGroup.childForceExpandHeight = false;
			// Child heights are not driven by the group, so the title strip keeps the size
			// SetRectSize gives it below instead of being stretched.
			verticalLayoutGroup.childControlHeight = false;
			verticalLayoutGroup.padding.left = 24;
			verticalLayoutGroup.padding.right = 24;
			verticalLayoutGroup.spacing = 2f;
			main.gameObject.AddComponent< LayoutElement >();
			underTitle = MainUI.CreateImageRect(main.rectTransform);
			underTitle.sprite = mainUI.mLabContainer1;
			underTitle.type = Image.Type.Simple;
			underTitle.color = new Color(1f, 1f, 1f, 0.25f);
			underTitle.gameObject.AddComponent< HorizontalLayoutGroup >().childAlignment = TextAnchor.MiddleLeft;
			MainUI.SetRectSize(underTitle.rectTransform, 24f, 32f);
			pTitle = MainUI.CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_green"), underTitle.rectTransform);
			pTitle.text = title;
			pTitle.alignment = TextAnchor.MiddleLeft;
			// The font's colour is captured before any Update runs, so Update can restore it when
			// this part is no longer selected.
			mechPartLabel_defaultColor = pTitle.color;
			Button button = pTitle.gameObject.AddComponent< Button >();
			button.onClick.AddListener(() => {
				// Selection lives on the owner, not on the panel; each panel's Update compares
				// owner.mechPart with its own part to decide whether to highlight.
				owner.mechPart = part;
				mainUI.mechLab.Sound_Move();
			});
			button.gameObject.AddComponent< UIHoverTool >().HoverCommands += () => {
				mainUI.mechLab.Sound_RolloverTick();
			};
			pCrits = MainUI.CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_green"), underTitle.rectTransform);
			// Placeholder text until the first Update fills in real counts.
			pCrits.text = "0/0";
			pCrits.alignment = TextAnchor.MiddleRight;
		}

		public void Update() {
			if (mainUI.mechLab != null) {
				if (mainUI.mechLab.page == MechLab.Page.Groups) {
					// On the Groups page the counter is blanked instead of computed.
					pCrits.text = null;
				} else {
					float num = Critical.DefaultCriticalSpace(part, owner.variant);
					// Shows used over total slots; for example, a default space of 12 with 4 still
					// available renders "8/12".
					pCrits.text = (num - Critical.AvailableCriticalSpaceOnPart(owner.variant, part)) + "/" + num;
				}
			}
			if (owner.mechPart == part) {
				pTitle.color = Color.yellow;
				underTitle.color = new Color(1f, 1f, 1f, 0.5f);
			} else {
				pTitle.color = mechPartLabel_defaultColor;
				underTitle.color = Color.clear;
			}
		}
	}

	public partial class CriticalLabItem {
		/// <summary>
		/// Expected to be either an MLDiagramPart or a RectTransform; any other type makes both
		/// panel and parentContainerRect return null.
		/// </summary>
		private object parentContainer;

		private MLDiagramPart _panel;

		public object component;

		public Image main;

		private Text specialDeleteButtonFrame;

		private Text microWarning;

		private Button bttn;

		public Text label;

		public Text tek;

		public Text qty;

		public Text ton;

		public Text crt;

		public Toggle group1;

		public Toggle group2;

		public Toggle group3;

		public Toggle group4;

		public Toggle group5;

		public Toggle group6;

		public ItemTabSizes minMaxHeight;

		public float height;

		private bool fatCritical;

		public Storage storage;

		private Color textColorGreen;

		private Color textColorGray;

		private Color textColorYellow;

		private bool _groupsDisplay;

		private bool _statLabelDisplay;

		public Variant subjectMech {
			get {
				if (panel != null) {
					return panel.owner.variant;
				}
				return null;
			}
		}

		public MLDiagramPart panel {
			get {
				// The cast is cached on first success and is not re-checked afterwards, even if
				// parentContainer is reassigned.
				if (_panel == null && parentContainer != null && parentContainer is MLDiagramPart) {
					_panel = (parentContainer as MLDiagramPart);
				}
				return _panel;
			}
		}

		private RectTransform parentContainerRect {
			get {
				// A panel's main image rect takes priority; a bare RectTransform container is used
				// only when there is no panel.
				if (panel != null) {
					return panel.main.rectTransform;
				}
				RectTransform result = null;
				if (parentContainer != null && parentContainer is RectTransform) {
					result = (parentContainer as RectTransform);
				}
				return result;
			}
		}

		private bool parentAllowsFatCriticals {
			get {
				return panel != null && panel.owner.fatCriticalDisplay;
			}
		}

		private bool fAllowFatCriticals {
			get {
				if (parentAllowsFatCriticals) {
					if (fatCritical) {
						return parentAllowsFatCriticals;
					}
					return fatCritical;
				}
				return fatCritical;
			}
		}

		public float weight {
			get {
				if (component != null) {
					if (component is Critical) {
						return (component as Critical).weight;
					}
					if (component is CriticalBlueprint) {
						return (component as CriticalBlueprint).weight;
					}
					return 0f;
				}
				return 0f;
			}
		}

		public CriticalBlueprint blueprint {
			get {
				if (component != null) {
					if (component is CriticalBlueprint) {
						return component as CriticalBlueprint;
					}
					if (component is Critical) {
						return (component as Critical).blueprint;
					}
					return null;
				}
				return null;
			}
		}

		public Critical critical {
			get {
				if (component != null) {
					if (component is Critical) {
						return component as Critical;
					}
					return null;
				}
				return null;
			}
		}

		public int crits {
			get {
				if (component != null) {
					if (component is Critical) {
						Critical critical = component as Critical;
						// An installed Critical reports its slot count only when the item sits in
						// a diagram panel; the same item in any other container reports 0.
						if (panel != null) {
							return critical.criticals;
						}
						return 0;
					}
					if (component is CriticalBlueprint) {
						return (component as CriticalBlueprint).critsTotal;
					}
					return 0;
				}
				return 0;
			}
		}

		public int factoryCrits {
			get {
				if (component != null) {
					if (component is Critical) {
						Critical critical = component as Critical;
						if (panel != null) {
							// Split modular customizable parts count as one factory slot;
							// otherwise the blueprint is asked how many slots it needs on this
							// panel's part for the critical's owning variant.
							if (critical.blueprint.isSplitModularCustomizable) {
								return 1;
							}
							return blueprint.CriticalsNeeded(panel.part, this.critical.ownerVariant);
						}
						return 0;
					}
					if (component is CriticalBlueprint) {
						return (component as CriticalBlueprint).critsTotal;
					}
					return 0;
				}
				return 0;
			}
		}

		public string componentName {
			get {
				if (component != null) {
					if (component is Critical) {
						return (component as Critical).blueprint.name;
					}
					if (component is CriticalBlueprint) {
						return (component as CriticalBlueprint).name;
					}
					// Both a null component and an unrecognised type fall back to this placeholder
					// name.
					return "????";
				}
				return "????";
			}
		}

		public MechLab mechLab {
			get {
				return mainUI.mechLab;
			}
		}
	}
}
