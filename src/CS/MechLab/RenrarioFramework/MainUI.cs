/*
 * Builds one row of the mech lab component list for a single item, either one installed on the
 * mech or one in the stockpile, and wires the row's click to remove, relocate or install that
 * item. The constructor stores its arguments, picks fonts, and builds the row's children under one
 * horizontal layout. An installed engine in the centre torso gets an extra panel with an engine
 * rate stepper, walk and run speeds, a warning line and a "Remove engine" target. Every other item
 * gets a single stretching name label. All rows then get tech, quantity, tonnage and crit columns,
 * a click handler that branches on the row's Storage value, and hover handlers for the info panel.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public partial class MainUI : MonoBehaviour
{
	public partial class CriticalLabItem
	{
		/// <summary>
		/// Creates the row under the container's rect and fills it in a fixed order, because each
		/// HorizontalLayoutGroup places children in sibling order. The resulting columns are: name
		/// (or engine panel), six group toggles when a critical exists, tech, quantity, tonnage,
		/// crits. allowFatCritical defaults to true.
		/// </summary>
		public CriticalLabItem(System.Object c, System.Object pnl, ItemTabSizes tabSize, Storage fromStorage, bool allowFatCritical = true)
		{
			storage = fromStorage;
			fatCritical = allowFatCritical;
			parentContainer = pnl;
			minMaxHeight = tabSize;
			// The square size set here is only a starting value; the LayoutElement added near the
			// end is what keeps the row at least height tall once the parent layout runs.
			main = CreateImageRect(parentContainerRect);
			SetRectSize(main.rectTransform, height, height);
			component = c;

			main.type = Image.Type.Sliced;
			main.color = new Color(0.125f, 0.125f, 0.125f, 1);

			HorizontalLayoutGroup h = main.gameObject.AddComponent<HorizontalLayoutGroup>();
			h.childAlignment = TextAnchor.MiddleLeft;
			h.childForceExpandWidth = false;
			// Fat rows get 4 px padding on every side, while thin rows keep only the left and
			// right padding so the text sits flush vertically.
			if (fAllowFatCriticals) h.padding = new RectOffset(4, 4, 4, 4);
			else h.padding = new RectOffset(4, 4, 0, 0);

			string l_StandardFont = "mech_string";	//Standard font type for critical labels.
			string l_GrayedFont = "wepstring_grey";		//Grayed out font type for critical labels.
			string l_GoldenFont = "wepstring_yellow";	//Highlight font type.
			string l_RedFont = "wepstring_red";			//Warning font type.
			// Every text in the row uses l_FontType unless a branch below overrides it, so an
			// engine-stored heat sink greys out all of its columns, not just the name.
			string l_FontType = l_StandardFont;
			string l_Preamble = "";
			if (critical != null)
			{
				// Any of the three engine heat sink flags adds the "Engine " prefix to the name,
				// but only the engine-stored flag switches to the grey font. For example, a heat
				// sink flagged only as extra shows "Engine " plus the name in the standard font.
				if (critical.engineStoredHeatsink || critical.foulEngineHeatSink || critical.extraEngineHeatsink)
				{
					if (critical.engineStoredHeatsink) l_FontType = l_GrayedFont;
					l_Preamble = "Engine ";
				}
			}
			int prefSize = 32;
			// These three colours are read from the same named fonts used for the text, so the
			// stored colours match what the labels show.
			textColorGreen = ZFont.GetByName(mainUI.fonts, l_StandardFont).color;
			textColorGray = ZFont.GetByName(mainUI.fonts, l_GrayedFont).color;
			textColorYellow = ZFont.GetByName(mainUI.fonts, l_GoldenFont).color;

			bool fGenericInit = false;
			// The engine panel is built only when all three checks pass: the item is installed,
			// the panel is the centre torso, and the blueprint is an engine. Each failing check
			// sets fGenericInit, so the generic label is created once no matter which test failed.
			if (storage == Storage.Installed)
			{//Installed items section:
				if (panel.part == Critical.MechPart.TorsoC)
				{//The central torso is where all of our life-support stuff and engines are.
					if (blueprint.specificType == CriticalBlueprint.SpecificType.Engine)
					{//The engine is the backbone of the Mech 3 series of Mechs. Doesn't matter which datasheet you read.
						// engineRect is a transparent, non-raycasting column that takes the
						// remaining width (flexible 1, preferred 0), the same way the generic name
						// label does.
						Image engineRect = CreateImageRect(main.rectTransform);
						engineRect.color = Color.clear;
						engineRect.raycastTarget = false;
						LayoutElement layout = engineRect.gameObject.AddComponent<LayoutElement>();
						layout.flexibleWidth = 1; layout.preferredWidth = 0;
						VerticalLayoutGroup v = engineRect.gameObject.AddComponent<VerticalLayoutGroup>();
						v.childForceExpandHeight = false;
						label = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), engineRect.rectTransform);
						label.text = l_Preamble + componentName;
						label.verticalOverflow = VerticalWrapMode.Overflow;
						label.gameObject.AddComponent<LayoutElement>().flexibleHeight = 0;
						// The two speed texts are created here, ahead of the button handlers,
						// because those handlers capture them. They are moved into their own rows
						// further down with SetParent.
						Text runKph = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), engineRect.rectTransform);
						Text walkKph = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), engineRect.rectTransform);
						Image row1R = CreateImageRect(engineRect.rectTransform);
						row1R.color = Color.clear;
						row1R.raycastTarget = false;
						layout = row1R.gameObject.AddComponent<LayoutElement>();
						layout.flexibleHeight = 1;
						HorizontalLayoutGroup subLayout = row1R.gameObject.AddComponent<HorizontalLayoutGroup>();
						subLayout.childForceExpandHeight = false;
						subLayout.childForceExpandWidth = false;
						subLayout.childControlHeight = false;
						subLayout.childAlignment = TextAnchor.MiddleLeft;
						// Row one reads "Rate:", then a minus arrow, the rate value, a plus arrow
						// and right padding. Creation order differs, so the SetAsLastSibling calls
						// below restore this order.
						Text rateL = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), row1R.rectTransform);
						rateL.raycastTarget = true;
						rateL.text = "Rate:";
						layout = rateL.gameObject.AddComponent<LayoutElement>();
						layout.flexibleWidth = 1; layout.preferredWidth = 0;
						Text rateText = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), row1R.rectTransform);
						rateText.raycastTarget = true;
						rateText.text = critical.engineRate.ToString();
						rateText.alignment = TextAnchor.MiddleCenter;
						LayoutElement layout2 = rateText.gameObject.AddComponent<LayoutElement>();
						layout2.flexibleWidth = 0; layout2.preferredWidth = 48;
						Image rateMinusRect = CreateImageRect(row1R.rectTransform);
						rateMinusRect.sprite = mainUI.sprite_lab_togglel_green;
						SetRectSize(rateMinusRect.rectTransform, 5, 9);
						LayoutElement layout3 = rateMinusRect.gameObject.AddComponent<LayoutElement>();
						layout3.flexibleWidth = 0; layout3.preferredWidth = 5;
						Button MinusButton = rateMinusRect.gameObject.AddComponent<Button>();
						// The minus step only works while a gyro is fitted, and only while the
						// rate is above 10. Because the step is 5, a rate of 15 goes to 10 and
						// stops, while a rate of 12 would go to 7. The speed texts are rebuilt
						// from subjectMech's engine and tonnage, not from this critical.
						MinusButton.onClick.AddListener(delegate ()
						{
							if (critical.ownerVariant.gyro != null)
							{
								if (critical.engineRate > 10) critical.engineRate -= 5;
								// A successful click clears any earlier "Gyro not installed!"
								// warning. microWarning is null-checked because it is created only
								// later in this constructor.
								if (microWarning != null) microWarning.text = "";
							}
							else
							{
								if (microWarning != null) microWarning.text = "Gyro not installed!";
							}
							mechLab.OverviewText();
							rateText.text = critical.engineRate.ToString();
							runKph.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
							walkKph.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
						});
						Image rateAddRect = CreateImageRect(row1R.rectTransform);
						rateAddRect.sprite = mainUI.sprite_lab_toggler_green;
						SetRectSize(rateAddRect.rectTransform, 5, 9);
						LayoutElement layout4 = rateAddRect.gameObject.AddComponent<LayoutElement>();
						layout4.flexibleWidth = 0; layout4.preferredWidth = 5;
						Button PlusButton = rateAddRect.gameObject.AddComponent<Button>();
						// The plus step mirrors the minus step, capped by the test rate < 500. A
						// rate of 495 goes to 500 and stops, while 498 would go to 503. This
						// handler refreshes the overview after updating the texts; the minus
						// handler refreshes it before.
						PlusButton.onClick.AddListener(delegate ()
						{
							if (critical.ownerVariant.gyro != null)
							{
								if (critical.engineRate < 500) critical.engineRate += 5;
								if (microWarning != null) microWarning.text = "";
							}
							else
							{
								if (microWarning != null) microWarning.text = "Gyro not installed!";
							}
							rateText.text = critical.engineRate.ToString();
							runKph.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
							walkKph.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
							mechLab.OverviewText();
						});
						// The value is moved behind the minus arrow, and then the plus arrow is
						// moved behind the value, which gives the order minus, value, plus. The
						// padding is appended after these two moves, so it stays last.
						rateText.rectTransform.SetAsLastSibling();
						rateAddRect.rectTransform.SetAsLastSibling();
						//Padding
						Image row1rP = CreateImageRect(row1R.rectTransform);
						row1rP.color = Color.clear;
						SetRectSize(row1rP.rectTransform, 10, 9);
						LayoutElement LEROWRP = row1rP.gameObject.AddComponent<LayoutElement>();
						LEROWRP.flexibleWidth = 0;
						LEROWRP.preferredWidth = 10;
						//Second row:
						Image row2R = CreateImageRect(engineRect.rectTransform);
						row2R.color = Color.clear;
						row2R.raycastTarget = false;
						layout = row2R.gameObject.AddComponent<LayoutElement>();
						layout.flexibleHeight = 1;
						HorizontalLayoutGroup subLayout2 = row2R.gameObject.AddComponent<HorizontalLayoutGroup>();
						subLayout2.childForceExpandHeight = false;
						subLayout2.childForceExpandWidth = false;
						subLayout2.childControlHeight = false;
						subLayout2.childAlignment = TextAnchor.MiddleLeft;
						Text walkKphL = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), row2R.rectTransform);
						walkKphL.raycastTarget = true;
						walkKphL.text = "Walking Km/h:";
						layout = walkKphL.gameObject.AddComponent<LayoutElement>();
						layout.flexibleWidth = 1; layout.preferredWidth = 0;
						// walkKph was created under engineRect and is re-parented into row two
						// here. SetAsLastSibling places it after the "Walking Km/h:" label and
						// before the padding added next.
						walkKph.rectTransform.SetParent(row2R.rectTransform);
						walkKph.raycastTarget = true;
						// The initial speed uses the same Mech.WalkSpeed call as the button
						// handlers, so the starting value and later updates are computed the same
						// way.
						walkKph.text = Mech.WalkSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
						walkKph.alignment = TextAnchor.MiddleCenter;
						LayoutElement layout5 = walkKph.gameObject.AddComponent<LayoutElement>();
						layout5.flexibleWidth = 0; layout5.preferredWidth = 58;
						walkKph.rectTransform.SetAsLastSibling();
						//Padding
						Image row2rP = CreateImageRect(row2R.rectTransform);
						row2rP.color = Color.clear;
						SetRectSize(row2rP.rectTransform, 10, 9);
						LayoutElement LEROW2RP = row2rP.gameObject.AddComponent<LayoutElement>();
						LEROW2RP.flexibleWidth = 0;
						LEROW2RP.preferredWidth = 10;
						//Third row:
						Image row3R = CreateImageRect(engineRect.rectTransform);
						row3R.color = Color.clear;
						row3R.raycastTarget = false;
						layout = row3R.gameObject.AddComponent<LayoutElement>();
						layout.flexibleHeight = 1;
						HorizontalLayoutGroup subLayout3 = row3R.gameObject.AddComponent<HorizontalLayoutGroup>();
						subLayout3.childForceExpandHeight = false;
						subLayout3.childForceExpandWidth = false;
						subLayout3.childControlHeight = false;
						subLayout3.childAlignment = TextAnchor.MiddleLeft;
						Text runKphL = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), row3R.rectTransform);
						runKphL.raycastTarget = true;
						runKphL.text = "Running Km/h:";
						layout = runKphL.gameObject.AddComponent<LayoutElement>();
						layout.flexibleWidth = 1; layout.preferredWidth = 0;
						// runKph is moved from engineRect into row three in the same way walkKph
						// was moved into row two.
						runKph.rectTransform.SetParent(row3R.rectTransform);
						runKph.raycastTarget = true;
						runKph.text = Mech.RunSpeed(subjectMech.engine.engineRate, subjectMech.tonnage).ToString();
						runKph.alignment = TextAnchor.MiddleCenter;
						LayoutElement layout6 = runKph.gameObject.AddComponent<LayoutElement>();
						layout6.flexibleWidth = 0; layout6.preferredWidth = 58;
						runKph.rectTransform.SetAsLastSibling();
						//Padding
						Image row3rP = CreateImageRect(row3R.rectTransform);
						row3rP.color = Color.clear;
						SetRectSize(row3rP.rectTransform, 10, 9);
						LayoutElement LEROW3RP = row3rP.gameObject.AddComponent<LayoutElement>();
						LEROW3RP.flexibleWidth = 0;
						LEROW3RP.preferredWidth = 10;
						//Remove engine button at the very bottom
						microWarning = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_RedFont), engineRect.rectTransform);
						microWarning.text = "";
						microWarning.alignment = TextAnchor.MiddleCenter;
						LayoutElement microWarningLE = microWarning.gameObject.AddComponent<LayoutElement>();
						microWarningLE.flexibleHeight = 0;
						microWarningLE.preferredHeight = 24;

						// When this "Remove engine" text exists, the click Button is attached to
						// it instead of the whole row (see below). Clicking elsewhere on the
						// engine panel, including the rate arrows, therefore never triggers
						// removal.
						specialDeleteButtonFrame = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_GoldenFont), engineRect.rectTransform);
						specialDeleteButtonFrame.text = "Remove engine";
						specialDeleteButtonFrame.alignment = TextAnchor.MiddleCenter;
						LayoutElement engineDeleteButtonLE = specialDeleteButtonFrame.gameObject.AddComponent<LayoutElement>();
						engineDeleteButtonLE.flexibleHeight = 0;
						engineDeleteButtonLE.preferredHeight = 24;
					}
					else
					{//Ok, if you already know how the generic initialization goes;
						fGenericInit = true;
					}
				}
				else
				{//Oops, time for the generic initialization again.
					fGenericInit = true;
				}
			}
			else
			{//Hope this is an item in Storage, the sections are ordered such that should most likely catch it.
				fGenericInit = true;
			}
			//Generic component initialization section.
			if (fGenericInit == true)
			{
				// The generic name label stretches to fill the width left over by the fixed 32 px
				// columns. It ignores raycasts so clicks fall through to the row's Button. Fat
				// rows pin the text to the top, thin rows centre it vertically.
				label = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), main.rectTransform);
				label.text = l_Preamble + componentName;
				label.raycastTarget = false;
				label.verticalOverflow = VerticalWrapMode.Overflow;
				if (fAllowFatCriticals) label.alignment = TextAnchor.UpperLeft;
				else label.alignment = TextAnchor.MiddleLeft;
				LayoutElement layout = label.gameObject.AddComponent<LayoutElement>();
				layout.flexibleWidth = 1; layout.preferredWidth = 0;
			}
			if (critical != null)
			{
				// Six group toggles are created only for rows backed by a critical. They sit
				// between the name and the tech column because of the order in which they are
				// added here.
				group1 = GroupToggle(Critical.Group.Group1, main.rectTransform);
				group2 = GroupToggle(Critical.Group.Group2, main.rectTransform);
				group3 = GroupToggle(Critical.Group.Group3, main.rectTransform);
				group4 = GroupToggle(Critical.Group.Group4, main.rectTransform);
				group5 = GroupToggle(Critical.Group.Group5, main.rectTransform);
				group6 = GroupToggle(Critical.Group.Group6, main.rectTransform);
			}

			tek = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), main.rectTransform);
			tek.verticalOverflow = VerticalWrapMode.Overflow;
			tek.raycastTarget = false;
			// Only the three listed tech values set text. Any other value leaves the column with
			// whatever text CreateTextRect gave it.
			switch (blueprint.tech)
			{
				case CriticalBlueprint.Tech.Both: tek.text = "All"; break;
				case CriticalBlueprint.Tech.Clan: tek.text = "Clan"; break;
				case CriticalBlueprint.Tech.Sphere: tek.text = "I.S."; break;
			}
			if (fAllowFatCriticals) tek.alignment = TextAnchor.UpperRight;
			else tek.alignment = TextAnchor.MiddleRight;

			LayoutElement tekLayout = tek.gameObject.AddComponent<LayoutElement>();
			tekLayout.preferredWidth = prefSize;
			tekLayout.flexibleWidth = 0;

			qty = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), main.rectTransform);
			qty.verticalOverflow = VerticalWrapMode.Overflow;
			// Quantity always starts at "0" here; the constructor itself never writes any other
			// value to it.
			qty.text = 0.ToString();
			qty.raycastTarget = false;
			if (fAllowFatCriticals) qty.alignment = TextAnchor.UpperRight;
			else qty.alignment = TextAnchor.MiddleRight;

			LayoutElement qtyLayout = qty.gameObject.AddComponent<LayoutElement>();
			qtyLayout.preferredWidth = prefSize;
			qtyLayout.flexibleWidth = 0;

			ton = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), main.rectTransform);
			ton.text = weight.ToString();
			ton.verticalOverflow = VerticalWrapMode.Overflow;
			ton.raycastTarget = false;
			if (fAllowFatCriticals) ton.alignment = TextAnchor.UpperRight;
			else ton.alignment = TextAnchor.MiddleRight;

			LayoutElement layoutElement2 = ton.gameObject.AddComponent<LayoutElement>();
			layoutElement2.preferredWidth = prefSize;
			layoutElement2.flexibleWidth = 0;

			crt = CreateTextRect(ZFont.GetByName(mainUI.fonts, l_FontType), main.rectTransform);
			crt.raycastTarget = false;
			// A crit count of zero or less shows an empty cell rather than "0".
			if (crits <= 0) crt.text = "";
			else crt.text = crits.ToString();
			crt.verticalOverflow = VerticalWrapMode.Overflow;
			if (fAllowFatCriticals) crt.alignment = TextAnchor.UpperRight;
			else crt.alignment = TextAnchor.MiddleRight;

			LayoutElement crtLayout = crt.gameObject.AddComponent<LayoutElement>();
			crtLayout.preferredWidth = prefSize;
			crtLayout.flexibleWidth = 0;

			main.gameObject.AddComponent<LayoutElement>().minHeight = height;
			Button b = null;
			// The Button goes on the "Remove engine" text when the engine panel was built, and on
			// the whole row otherwise. Either way it also hosts the hover tool added after the
			// click handler.
			if (specialDeleteButtonFrame != null) b = specialDeleteButtonFrame.gameObject.AddComponent<Button>();
			else b = main.gameObject.AddComponent<Button>();
			b.onClick.AddListener(delegate ()
			{
				// The handler does nothing without a mech lab. Every path past this check ends
				// with OverviewText, so the summary is refreshed after a successful change and
				// after a failed one.
				if (mechLab == null) return;
				switch (storage)
				{
					case Storage.Installed:
						// Clicking an installed row while on the Groups page, or on a row with no
						// critical, changes nothing except the overview refresh at the end.
						if (mechLab.page != MechLab.Page.Groups && critical != null)
						{
							switch (critical.blueprint.specificType)
							{//Start here:
								case (CriticalBlueprint.SpecificType.ModularArmor):
								case (CriticalBlueprint.SpecificType.ModularInternal):
									bool b_cockpitMoved = false;
									// Modular armor and internals can only move when the blueprint
									// is split-customizable and the variant has free critical
									// space. They never leave the mech by this path; failing to
									// move plays the error sound.
									if (critical.blueprint.isSplitModularCustomizable && (mechLab.diagram.variant.freeCriticalSpace > 0))
									{//Armor and internals can self-rehome.
										Critical.MechPart checkPart = critical.mechPart;
										int destroyLoop = 200;
										bool desiredPart = false;
										// First choice is the part currently shown in the diagram,
										// provided it differs from the item's part and has at
										// least the item's crit count free.
										if (mechLab.diagram.mechPart != critical.mechPart)
										{
											if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, mechLab.diagram.mechPart) >= critical.criticals)
											{
												checkPart = mechLab.diagram.mechPart;
												RelocateCritical(checkPart);
												desiredPart = true;
											}
										}

										if (desiredPart == false)
										{//Otherwise...
											// Otherwise the search walks outward from the current
											// part and stops at the first part that differs from
											// the current one and has enough room. The counter
											// allows up to 200 steps, so a chain that keeps
											// returning parts without room ends with MechPart.None
											// instead of looping forever.
											do
											{//Iterative search:
												checkPart = Critical.AdjacentPart_Outward(checkPart);
												if (checkPart != critical.mechPart && Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, checkPart) >= critical.criticals) break;
												destroyLoop--;
											} while (destroyLoop > 0);
											if (destroyLoop <= 0)
											{//No part with room was found.
												checkPart = Critical.MechPart.None;
											}
											// A search result equal to the item's own part, or
											// None, leaves the item where it is.
											if (checkPart != Critical.MechPart.None)
											{
												if (checkPart != critical.mechPart)
												{
													RelocateCritical(checkPart);
													b_cockpitMoved = true;
												}
											}
										}
									}
									if (b_cockpitMoved == false)
									{
										UISoundPlayback(UIaudio, mechlab_error.clip, 1);
									}
									break;
								default:
									bool playInstalledComponentSound = true;
									// A foul engine heat sink is moved, not removed. It goes to
									// the diagram's part when that part has room; otherwise
									// RelocateCritical receives MechPart.None.
									if (critical.foulEngineHeatSink)
									{
										Critical.MechPart destination;
										destination = Critical.MechPart.None;
										if (Critical.AvailableCriticalSpaceOnPart(critical.ownerVariant, mechLab.diagram.mechPart) >= critical.criticals)
										{
											destination = mechLab.diagram.mechPart;
										}
										RelocateCritical(destination);
									}
									else
									{
										// playInstalledComponentSound also decides whether the
										// item is removed. An engine-stored heat sink, or an item
										// whose owner variant is null or is not the variant in the
										// diagram, stays fitted and gets the error sound.
										if (critical.engineStoredHeatsink)
										{
											playInstalledComponentSound = false;
										}
										else
										{
											if (critical.ownerVariant != mechLab.diagram.variant || critical.ownerVariant == null) playInstalledComponentSound = false;
										}

										switch (blueprint.specificType)
										{
											case (CriticalBlueprint.SpecificType.Gyro):
												// Removing a gyro while an engine is present also
												// detaches the engine and calls
												// EngineJJRemoval(false) before the gyro itself is
												// detached below. The message tells the player why
												// more than one item left.
												if (mechLab.diagram.variant.engine != null)
												{//Remove the engine and make it banish other things
													mechLab.diagram.variant.engine.owner = null;
													EngineJJRemoval(false);
													MessageBox.QuickMessageBox("Removing a gyro also removes the engine\nand every other component bound to it.");
												}
												break;
											case (CriticalBlueprint.SpecificType.Engine):
												// An engine row outside the centre torso cannot be
												// removed here. Removal from the centre torso first
												// runs EngineJJRemoval(true).
												if (panel.part != Critical.MechPart.TorsoC)
												{
													playInstalledComponentSound = false;
												}
												else
												{//Remove jumpjets and remove them
													EngineJJRemoval(true);
												}
												break;
											case (CriticalBlueprint.SpecificType.BallisticAmmo):
											case (CriticalBlueprint.SpecificType.MissileAmmo):
											case (CriticalBlueprint.SpecificType.MissilePolyAmmo):
											case (CriticalBlueprint.SpecificType.PlasmaAmmo):
											case (CriticalBlueprint.SpecificType.AMSAmmo):
												//Check if there are compatible non-caseless weapons to connect to...
												if (playInstalledComponentSound == true) critical.owner = null;
												foreach (Critical weaponCrit in mechLab.diagram.variant.criticals)
												{
													// Only criticals whose item type passes this check
													// and whose blueprint says they can sometimes use
													// ammo re-fetch their ammo.
													if ((int)weaponCrit.blueprint.mechlabItemType == 0)
													{
														if (weaponCrit.blueprint.canSometimesUseAmmo == true)
														{
															weaponCrit.RefetchAmmo();
														}
													}
												}
												break;
										}

										if (playInstalledComponentSound == true)
										{//Ok, we are going to remove this from the Mech:
											// The move clip always plays, and energy, ballistic or
											// missile weapons and ammo add a second clip. Stop
											// only halts a clip already playing before these
											// one-shots start. The lowered pitch of 0.75 sets
											// removals apart from installs, which use 1.
											critical.owner = null;
											if (UIaudio.isPlaying) UIaudio.Stop();
											UIaudio.PlayOneShot(mechlab_move.clip, Main.reader.quickSettings.soundVolume);
											switch (critical.blueprint.mechlabItemType)
											{
												case (MechLab.ItemDisplayType.Weapon):
													switch (critical.blueprint.weaponType)
													{
														case (CriticalBlueprint.WeaponType.Energy): UIaudio.PlayOneShot(mechlab_energy.clip, Main.reader.quickSettings.soundVolume); break;
														case (CriticalBlueprint.WeaponType.Ballistic):
														case (CriticalBlueprint.WeaponType.Missile):
															UIaudio.PlayOneShot(mechlab_ballistic.clip, Main.reader.quickSettings.soundVolume);
															break;
													} break;
												case (MechLab.ItemDisplayType.Ammo): UIaudio.PlayOneShot(mechlab_ballistic.clip, Main.reader.quickSettings.soundVolume); break;
											}
											UIaudio.pitch = 0.75f;
										}
										else
										{//Play the error sound if we cannot do fun stuff.
											UISoundPlayback(UIaudio, mechlab_error.clip, 1);
										}
									}
									break;
							}
						} break;
					case (Storage.Stockpile):
						bool b_InstallationSuccess = false;
						AudioClip pull = mechlab_move.clip;
						int remainingXHSinkSpaceAvailableOnMech = 0;
						Critical.MechPart targetPart = mechLab.diagram.mechPart;
						// Installing aims at the diagram's current part unless the heat sink rule
						// below redirects it.
						if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
						{//Make the heatsink go to our preferred torso and not the active part.
							remainingXHSinkSpaceAvailableOnMech = mechLab.diagram.variant.extraEngineHeatSinkSpaceAvailable;
							// When the variant still has extra engine heat sink space and the
							// player is viewing a non-torso part, the heat sink goes to the centre
							// torso instead. The hint message is shown only once, guarded by
							// hsinkHint.
							if (remainingXHSinkSpaceAvailableOnMech > 0)
							{
								switch (mechLab.diagram.mechPart)
								{
									case (Critical.MechPart.TorsoL):
									case (Critical.MechPart.TorsoC):
									case (Critical.MechPart.TorsoR): break;
									default:
										targetPart = Critical.MechPart.TorsoC;
										if (mechLab.diagram.hsinkHint == false)
										{
											MessageBox.QuickMessageBox("Heatsink will be installed on the\ntorso using bonus critical space.");
											mechLab.diagram.hsinkHint = true;
										}
										break;
								}
							}
						}
						//Now back to our regularly scheduled installation.
						if (blueprint.AllowedInPart(targetPart, mechLab.diagram.variant))
						{
							Critical placeHolder = null;
							switch (blueprint.specificType)
							{//Start here:
								case (CriticalBlueprint.SpecificType.Cockpit):
									//Cockpits can self-rehome.
									bool b_cockpitMoved = false;
									// A cockpit can be added when no life support is fitted, or
									// when the fitted life support names this cockpit's id in
									// customInt1.
									Critical lifeSupportForCockpit = mechLab.diagram.variant.lifeSupport;
									if (lifeSupportForCockpit != null)
									{//Ok, we have a life-support stored, matches properly.
										if (lifeSupportForCockpit.blueprint.customInt1 == blueprint.id) b_cockpitMoved = true;
									}
									else b_cockpitMoved = true;
									if (b_cockpitMoved == true) placeHolder = Critical.Add(mechLab.diagram.variant, blueprint, targetPart, true);
									break;
								case (CriticalBlueprint.SpecificType.LifeSupport):
									bool b_lifesuppMoved = false;
									// This is the mirror of the cockpit rule: life support fits
									// when no cockpit is fitted, or when the cockpit's id equals
									// this blueprint's customInt1.
									Critical CockpitForLifeSusp = mechLab.diagram.variant.cockpit;
									if (CockpitForLifeSusp != null)
									{//Ok, we have a cockpit stored, matches properly.
										if (CockpitForLifeSusp.blueprint.id == blueprint.customInt1) b_lifesuppMoved = true;
									}
									else b_lifesuppMoved = true;
									if (b_lifesuppMoved == true) placeHolder = Critical.Add(mechLab.diagram.variant, blueprint, targetPart, true);
									break;
								case (CriticalBlueprint.SpecificType.JumpJet):
									if (mechLab.diagram.variant.engine != null)
									{
										if (blueprint.AllowedInPart(mechLab.diagram.mechPart, mechLab.diagram.variant) && blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet)
										{
											// Jump jets need an engine and a mech weight inside
											// the blueprint's inclusive range customInt1 to
											// customInt2. For example, with a range of 20 to 55, a
											// 55 ton mech passes and a 60 ton mech fails. They
											// also need the count of jump jet criticals already
											// fitted to be below maxAllowedJumpJets.
											if (mechLab.diagram.variant.mechWeight >= blueprint.customInt1 && mechLab.diagram.variant.mechWeight <= blueprint.customInt2)
											{
												int currentJPs = 0;
												foreach (Critical current in mechLab.diagram.variant.criticals)
												{
													if (current.blueprint.specificType == CriticalBlueprint.SpecificType.JumpJet) currentJPs++;
												}
												if (mechLab.diagram.variant.maxAllowedJumpJets > currentJPs) placeHolder = Critical.Add(mechLab.diagram.variant, blueprint, targetPart, true);
											}
										}
									}
									else
									{
										MessageBox.QuickMessageBox("An engine should go in before\ninstalling jumpjets.");
									}
									break;
								case (CriticalBlueprint.SpecificType.Engine):
									// An engine needs a gyro first. A null result from
									// Critical.Add is reported as the engine being too large or
									// too heavy.
									if (mechLab.diagram.variant.gyro != null)
									{
										placeHolder = Critical.Add(mechLab.diagram.variant, blueprint, targetPart, true);
										if (placeHolder == null)
										{
											MessageBox.QuickMessageBox("This engine is either too large\nor heavy to fit in.");
										}
									}
									else
									{
										MessageBox.QuickMessageBox("You need to install a gyro first.");
									}
									break;
								case (CriticalBlueprint.SpecificType.ModularArmor):
								case (CriticalBlueprint.SpecificType.ModularInternal):
									// Modular pieces ignore targetPart: the diagram is switched to
									// the left torso and placement is left to
									// ArmorInternalCriticalInstall.
									mechLab.diagram.mechPart = Critical.MechPart.TorsoL;
									placeHolder = Critical.ArmorInternalCriticalInstall(blueprint, mechLab.diagram.variant);
									break;
								default:
									//Heat sinks are a nonissue due to holding space for us already above.
									if (blueprint.specificType == CriticalBlueprint.SpecificType.HeatSink)
									{
										switch (targetPart)
										{//Let's do a bit of a double-check lol.
											case (Critical.MechPart.TorsoC):
											case (Critical.MechPart.TorsoL):
											case (Critical.MechPart.TorsoR):
												// The remaining extra heat sink space is read again
												// just before Critical.Add. The value used below to
												// flag the new sink therefore reflects the space
												// that existed before this sink took any of it.
												remainingXHSinkSpaceAvailableOnMech = mechLab.diagram.variant.extraEngineHeatSinkSpaceAvailable;
												break;
										}
									}
									placeHolder = Critical.Add(mechLab.diagram.variant, blueprint, targetPart, true);
									break;
							}
							// Every install that returns a critical counts as a success. The clip
							// chosen here plays as the second sound after the move clip.
							if (placeHolder != null)
							{
								b_InstallationSuccess = true;
								switch (placeHolder.blueprint.mechlabItemType)
								{
									case (MechLab.ItemDisplayType.Weapon):
										switch (placeHolder.blueprint.weaponType)
										{
											case (CriticalBlueprint.WeaponType.Energy): pull = mechlab_energy.clip; break;
											case (CriticalBlueprint.WeaponType.Ballistic):
											case (CriticalBlueprint.WeaponType.Missile):
												pull = mechlab_ballistic.clip;
												break;
										}
										break;
									case (MechLab.ItemDisplayType.Ammo):
										//Need to refetch it
										foreach (Critical weaponCrit in mechLab.diagram.variant.criticals)
										{
											if ((int)weaponCrit.blueprint.mechlabItemType == 0)
											{
												if (weaponCrit.blueprint.canSometimesUseAmmo == true)
												{
													weaponCrit.RefetchAmmo();
												}
											}
										}
										break;
								}
								switch (placeHolder.blueprint.specificType)
								{
									case (CriticalBlueprint.SpecificType.HeatSink):
										// A heat sink that is not an engine heat sink is marked as
										// extra whenever space was available before the add. For
										// example, with 2 slots free it is flagged, and with 0 it
										// is installed as a normal sink.
										if (placeHolder.engineHeatsink == false && remainingXHSinkSpaceAvailableOnMech > 0)
										{
											placeHolder.extraEngineHeatsink = true;
										}
										break;
									case (CriticalBlueprint.SpecificType.ModularArmor):
									case (CriticalBlueprint.SpecificType.ModularInternal):
										if (placeHolder.blueprint.isSplitModularCustomizable == true)
										{
											pull = mechlab_ballistic.clip;
										}
										break;
								}
							}
						}
						// Success plays the move clip plus the chosen clip at pitch 1. Failure at
						// any step, including a failed part check, plays the error sound.
						if (b_InstallationSuccess == true)
						{
							if (UIaudio.isPlaying) UIaudio.Stop();
							UIaudio.PlayOneShot(mechlab_move.clip, Main.reader.quickSettings.soundVolume);
							UIaudio.PlayOneShot(pull, Main.reader.quickSettings.soundVolume);
							UIaudio.pitch = 1f;
						}
						else UISoundPlayback(UIaudio, mechlab_error.clip, 1);
						break;
				}
				mechLab.OverviewText();
			});

			UIHoverTool infoPanel = b.gameObject.AddComponent<UIHoverTool>();
			// Hovering shows the info panel and plays the rollover tick. Leaving hides the panel.
			// Because the tool is on b, an engine row reacts only over its "Remove engine" text.
			infoPanel.HoverCommands += delegate ()
			{
				ShowInfo();
				mainUI.mechLab.Sound_RolloverTick();
			};
			infoPanel.ExitCommands += delegate ()
			{
				HideInfo();
			};
			// These calls run after the group toggles and stat labels have been created, and both
			// receive false as their first argument.
			GroupCheckboxes_DisplayToggle(false, true);
			StatsLabels_DisplayToggle(false, true);
		}
	}
}
