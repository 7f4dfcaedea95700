/*
 * Builds and animates the mech HUD widgets: a sliding compass tape, a radar circle with icons for
 * other mechs and waypoints, a targeting triangle with an off-screen arrow, and a heat bar, plus a
 * highlight helper for weapon-group rows. Each widget creates its UI objects in its constructor,
 * is driven by a per-frame Update that reads the owning mech's power, sensors, heading and target,
 * and removes its objects in Destroy. Destroy clears mainUI's reference only when that reference
 * still points at the instance being destroyed. RadarIcon parents itself under mainUI.radarUI's
 * masked area, so a RadarUI must exist on mainUI before any icon is built.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

	public partial class MainUI {

		public partial class Wepstring {
			/// <summary>
			/// Styles row g2 against the selected flags g: if the two share any bit, the row gets a
			/// dark green frame and a white label, otherwise a clear frame and a green label.
			/// </summary>
			void HighlightSpecific(Critical.Group g2, Critical.Group g) {
				if((g2 & g) != 0) {
					FrameByGroup(g2).color = new Color(0f, 0.125f, 0f, 1f);
					LabelByGroup(g2).color = Color.white;
				} else {
					FrameByGroup(g2).color = Color.clear;
					LabelByGroup(g2).color = Color.green;
				}
			}
		}

		/// <summary>
		/// The tape is a child of a masking frame, so only the part inside the frame sprite shows;
		/// the whole frame slides on or off screen with the mech's power state.
		/// </summary>
		public class CompassUI {

			public Mech owner;
			public Image tapeFrame;
			public Image mainTape;
			public Material mainMat;

			/// <summary>
			/// powerUpPosition is the on-screen rest spot and shutDownPosition the same spot moved
			/// 256 units up in self space; curPosition eases between them each frame.
			/// </summary>
			Vector3 powerUpPosition;
			Vector3 shutDownPosition;
			Vector3 curPosition;

			public CompassUI(Mech owner) {
				this.owner = owner;
				tapeFrame = CreateImageRect(mainUI.HUD.transform);
				mainTape = CreateImageRect(mainUI.HUD.transform);
				mainMat = Instantiate(mainUI.defaultMaterial);
				mainTape.material = mainMat;

				mainTape.sprite = mainUI.hud_compass;
				tapeFrame.sprite = mainUI.hud_compassMask;
				mainTape.gameObject.name = "Compass";
				SetRectSizeToSprite(mainTape);
				SetRectSizeToSprite(tapeFrame);

				// Two copies of the tape sit one texture width to the left and right as children
				// of mainTape, so they scroll with it and no gap shows when the tape moves past
				// either end.
				GameObject otherBit = Instantiate(mainTape.gameObject);
				otherBit.transform.SetParent(mainTape.transform);
				otherBit.transform.Translate(-mainTape.sprite.texture.width, 0, 0);
				GameObject otherBit2 = Instantiate(mainTape.gameObject);
				otherBit2.transform.SetParent(mainTape.transform);
				otherBit2.transform.Translate(mainTape.sprite.texture.width, 0, 0);
				// The frame sits 3 units above the tape, both placed 64 units below uiHeight / 2
				// in the HUD's local space.
				tapeFrame.transform.localPosition = new Vector3(0, uiHeight / 2f - 64 + 3);
				mainTape.transform.localPosition = new Vector3(0, uiHeight / 2f - 64);
				// Reparenting happens after both positions are set, and SetParent keeps world
				// position by default, so the tape stays in place; the Mask added next then clips
				// it to the frame.
				mainTape.transform.SetParent(tapeFrame.transform);
				tapeFrame.gameObject.AddComponent<Mask>();

				// Recorded after reparenting, so moving the frame later carries the tape along.
				powerUpPosition = tapeFrame.transform.localPosition;
				tapeFrame.transform.Translate(0, 256, 0, Space.Self);
				shutDownPosition = tapeFrame.transform.localPosition;
				curPosition = shutDownPosition;
			}

			public void Update() {
				float compassWidth = 648;
				// Heading is the signed angle between the mech's forward and world forward plus
				// torso twist, negated so the tape scrolls opposite the turn.
				float horizontalAngle = -(Main.SignedVectorAngle(owner.transform.forward, Vector3.forward, Vector3.up) + owner.torsoTwist.x);
				horizontalAngle = horizontalAngle * Mathf.Deg2Rad;
				// Atan2 of sine and cosine wraps the angle into -180..180, for example 190 degrees
				// becomes -170.
				horizontalAngle = Mathf.Atan2(MathF.Sin(horizontalAngle), MathF.Cos(horizontalAngle));
				horizontalAngle *= Mathf.Rad2Deg;
				// Scales the heading from a 0..180 range to a 0..648 range of horizontal tape
				// offset.
				horizontalAngle = Main.Remap(horizontalAngle, 0, 180, 0, compassWidth);
				mainTape.transform.localPosition = new Vector3(horizontalAngle, mainTape.transform.localPosition.y);

				// Powered and alive slides the compass down into view at 512 units per second;
				// otherwise it retreats at 256.
				if(owner.power && owner.state != Mech.State.Destroyed) {
					curPosition = Vector3.MoveTowards(curPosition, powerUpPosition, Time.deltaTime * 512);
				} else {
					curPosition = Vector3.MoveTowards(curPosition, shutDownPosition, Time.deltaTime * 256);
				}

				tapeFrame.transform.localPosition = curPosition;
			}

			/// <summary>
			/// Destroying the frame takes its child tape and tape copies with it; the instantiated
			/// material is not part of the hierarchy and is destroyed separately.
			/// </summary>
			public void Destroy() {
				UnityEngine.Object.Destroy(tapeFrame.gameObject);
				if(mainUI != null && mainUI.compassUI == this) {
					mainUI.compassUI = null;
				}
				UnityEngine.Object.Destroy(mainMat);
			}
		}


		public class RadarUI {

			public enum DisplayMode {
				Compact,
				Large
			}

			public Mech owner;
			public Image mainCircle;
			public Image maskedArea;
			public float targetDiameter;
			public float diameter;
			int lineThickness;
			int twist;

			float _range;
			/// <summary>
			/// The label updates only when the value changes and the label exists; 1000 shows as
			/// "1km". The constructor sets range after creating the label, and since _range starts
			/// at 0, the first assignment fills in the text.
			/// </summary>
			internal float range {
				get => _range;
				set {
					if(value != _range && rangeLabel != null) {
						rangeLabel.text = (value / 1000f).ToString() + "km";
					}
					_range = value;
				}
			}
			Text rangeLabel;

			/// <summary>
			/// The radar shows only while its owner exists and has both sensors and power.
			/// </summary>
			bool enable => owner != null
				&& owner.sensors
				&& owner.power;

			float smallDefaultDiameter = 192;

			Vector3 screenPosTarget;
			Vector3 screenPos;

			DisplayMode _displayMode;
			/// <summary>
			/// Compact gives a 192 diameter with its centre at (128, 128) from the top-left (192 /
			/// 2 + 32); Large gives uiHeight - 192 at screen centre. Reassigning the current mode
			/// changes no targets.
			/// </summary>
			public DisplayMode displayMode {
				get => _displayMode;
				set {
					if(value != _displayMode) {
						switch(value) {
							case DisplayMode.Compact:
								targetDiameter = smallDefaultDiameter;
								screenPosTarget.x = targetDiameter / 2f + 32;
								screenPosTarget.y = targetDiameter / 2f + 32;
								break;
							case DisplayMode.Large:
								targetDiameter = uiHeight - smallDefaultDiameter;
								screenPosTarget = new Vector3(uiWidth / 2f, uiHeight / 2f, 0);
								break;
						}
					}
					_displayMode = value;
				}
			}

			public RadarUI(Mech owner) {
				this.owner = owner;
				mainCircle = CreateImageRect(mainUI.HUD.transform);
				mainCircle.raycastTarget = false;
				mainCircle.material = mainUI.radarMat;
				mainCircle.color = new Color(0, 1f, 0);
				mainCircle.gameObject.name = "Radar";
				maskedArea = CreateImageRect(mainCircle.rectTransform);
				maskedArea.material = mainUI.radarMaskMat;
				maskedArea.color = new Color(0, 1f, 0);
				maskedArea.gameObject.name = "RadarMaskedContainer";
				maskedArea.gameObject.AddComponent<Mask>().showMaskGraphic = false;

				lineThickness = Shader.PropertyToID("_Thickness");
				twist = Shader.PropertyToID("_Twist");

				targetDiameter = smallDefaultDiameter;
				// Starts at zero size and thickness so it grows from nothing once enabled.
				mainUI.radarMat.SetFloat(lineThickness, 0);
				SetRectSize(mainCircle.rectTransform, 0, 0);

				screenPosTarget.x = targetDiameter / 2f + 32;
				screenPosTarget.y = targetDiameter / 2f + 32;
				screenPos = screenPosTarget;
				rangeLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "wepstring_green"), mainCircle.rectTransform);
				range = 1000;
			}

			/// <summary>
			/// screenPos counts from the top-left with y pointing down; adding (-uiWidth / 2,
			/// uiHeight / 2) and negating y converts it to the HUD's centred local space.
			/// </summary>
			void UpdatePosition() {
				screenPos = Vector3.MoveTowards(screenPos, screenPosTarget, Time.deltaTime * 2f * MainUI.meanDiagScreenSize);
				Vector3 mainBasePos = new Vector3(-uiWidth / 2f, uiHeight / 2f, 0);
				Vector3 mainOffset = new Vector3(screenPos.x, -screenPos.y, 0);
				mainCircle.rectTransform.localPosition = mainBasePos + mainOffset;
				// The range label sits at 80% of the radius toward the lower right of the circle.
				rangeLabel.transform.localPosition = new Vector3(diameter / 2f * 0.8f, -diameter / 2f * 0.8f);
				if(owner != null) {
					foreach(Mech m in Main.reader.mechs) {
						if(m != owner) {
							if(m.radarIcon != null && m.radarIcon.main != null) {
								if(m.state != Mech.State.Destroyed) {
									bool isSelected = owner.targetMech == m;
									// Unpowered mechs appear only while the owner has an active
									// probe; otherwise a zero scale hides the icon.
									if(m.power || (!m.power && owner.activeProbe)) {
										// Position is taken in the owner's mNode space and scaled
										// so a mech at range lands on the rim: with diameter 192
										// and range 1000 the factor is 0.096, so a mech 500 ahead
										// is drawn 48 up. Local x and z become icon x and y, so
										// height is dropped.
										Vector3 pos = owner.mNode.transform.InverseTransformPoint(m.mNode.transform.position);
										pos *= diameter / 2f / range;
										pos = new Vector3(pos.x, pos.z);
										m.radarIcon.main.transform.localPosition = pos;
										if(!isSelected) {
											m.radarIcon.main.transform.localScale = Vector3.one;
										} else {
											m.radarIcon.main.transform.localScale = Vector3.one * 1.5f;
										}
									} else {
										m.radarIcon.main.transform.localScale = Vector3.zero;
									}
									// The selected target is drawn at 1.5 scale and turned 45
									// degrees to set it apart.
									if(isSelected) {
										m.radarIcon.main.transform.localRotation = Quaternion.Euler(0, 0, 45);
									} else {
										m.radarIcon.main.transform.localRotation = Quaternion.identity;
									}
								} else {
									// Destroyed mechs keep their icon but at zero scale.
									m.radarIcon.main.transform.localScale = Vector3.zero;
								}
							}
						}
					}
				}
			}

			public void Update() {
				// The zoom key toggles between the two modes unless the interface is busy.
				if(Main.reader.inputs.actions["Radar zoom"].WasPressedThisFrame() && !interfaceBusy) {
					switch(displayMode) {
						case DisplayMode.Compact:
							displayMode = DisplayMode.Large;
							break;
						case DisplayMode.Large:
							displayMode = DisplayMode.Compact;
							break;
					}
				}
				if(enable) {
					// Diameter eases toward the mode's target at 0.75 × meanDiagScreenSize per
					// second, or toward zero while disabled; the range label is hidden while
					// disabled.
					diameter = Mathf.MoveTowards(diameter, targetDiameter, Time.deltaTime * 0.75f * MainUI.meanDiagScreenSize);
					if(!rangeLabel.gameObject.activeInHierarchy) rangeLabel.gameObject.SetActive(true);
				} else {
					diameter = Mathf.MoveTowards(diameter, 0, Time.deltaTime * 0.75f * MainUI.meanDiagScreenSize);
					if(rangeLabel.gameObject.activeInHierarchy) rangeLabel.gameObject.SetActive(false);
				}
				// Gives a ring about 3 units thick as a fraction of the radius: at diameter 192,
				// outer 96 and inner 93, so thickness is 1 - 93/96 = 0.03125.
				float outerness = Mathf.Ceil(diameter / 2f);
				float innerness = Mathf.Ceil((diameter - 6f) / 2f);
				mainUI.radarMat.SetFloat(lineThickness, 1f - innerness / outerness);

				// The shader receives the torso yaw so the radar display turns with the torso.
				mainUI.radarMat.SetFloat(twist, owner.torsoTwistRotation.eulerAngles.y);

				SetRectSize(mainCircle.rectTransform, diameter, diameter);
				SetRectSize(maskedArea.rectTransform, diameter, diameter);

				UpdatePosition();
			}

			/// <summary>
			/// Every mech's radar icon is destroyed first; the circle's destruction then also
			/// removes the masked child area the icons were parented under.
			/// </summary>
			public void Destroy() {
				foreach(Mech m in Main.reader.mechs) {
					m.DestroyRadarIcon();
				}
				UnityEngine.Object.Destroy(mainCircle.gameObject);
				if(mainUI != null && mainUI.radarUI == this) {
					mainUI.radarUI = null;
				}
			}
		}

		/// <summary>
		/// A radar blip for either a Mech or an OpPointNode; owner is untyped and read through the
		/// two casting properties.
		/// </summary>
		public class RadarIcon {
			public RectTransform main;
			internal RawImage mainIcon;
			internal RawImage selected;
			public object owner;
			public Mech ownerMech => owner is Mech ? owner as Mech : null;
			public OpPointNode ownerOpPoint => owner is OpPointNode ? owner as OpPointNode : null;

			public RadarIcon(object ownr) {
				owner = ownr;
				main = new GameObject("Rect", typeof(RectTransform)).GetComponent<RectTransform>();
				// Requires mainUI.radarUI to exist, since the icon lives inside its masked area.
				main.SetParent(mainUI.radarUI.maskedArea.rectTransform);
				main.localPosition = Vector3.zero;
				main.localRotation = Quaternion.identity;
				main.localScale = Vector3.one;

				// Falls back to the neutral icon when the radar has no owner or the owner is
				// neither type; mechs are enemy or ally by IFF against the radar owner, op points
				// get the waypoint icon.
				string iconTxt = "hud_mech_other_sm";
				if(mainUI.radarUI.owner != null) {
					if(ownerMech != null) {
						if(ownerMech.iff.IsEnemy(mainUI.radarUI.owner.iff)) {
							iconTxt = "hud_mech_enemy_sm";
						} else {
							iconTxt = "hud_mech_ally_sm";
						}
					} else if(ownerOpPoint != null) {
						iconTxt = "hud_waypoint_icon";
					}
				}

				mainIcon = CreateRawImageRect(main);
				mainIcon.texture = ZTexture.GetTexture(mainUI.manifestTextures, iconTxt);
				// The rect is sized to the texture's pixel dimensions.
				SetRectSize(mainIcon.rectTransform, mainIcon.texture.width, mainIcon.texture.height);
			}
		}

		/// <summary>
		/// Draws a triangle over the owner's current target, sized from its on-screen size and
		/// shrinking in from ten times that size on a new lock.
		/// </summary>
		public class TargetingTriangle {

			public object owner;
			public Mech mechOwner => owner != null ? owner is Mech ? owner as Mech : null : null;
			public Mech targetedMech => mechOwner != null ? mechOwner.targetMech : null;
			Transform _targetTransform;
			/// <summary>
			/// Each read re-syncs with the owner's targetMainBody; on a change sizeMult resets to
			/// 10 and the target's centre is stored in the target's local space, so
			/// currentTargetPos follows it as it moves and turns.
			/// </summary>
			public Transform targetTransform {
				get {
					Transform desiredTarget = null;
					if(mechOwner != null) desiredTarget = mechOwner.targetMainBody;
					if(desiredTarget != _targetTransform) {
						Vector3 ofs = Vector3.zero;
						_targetTransform = desiredTarget;
						if(desiredTarget != null) {
							sizeMult = 10f;
							ofs = desiredTarget.InverseTransformPoint(mechOwner.targetMainBodyCenter);
						}
						offset = ofs;
					}
					return _targetTransform;
				}
			}
			Vector3 offset;
			float sizeMultTarget = 1f;
			float sizeMult = 10f;

			public Image triangle;
			public Image outOfViewArrow;
			int lineThickness;
			float projectedSize;

			public TargetingTriangle(object ownr) {
				owner = ownr;
				triangle = CreateImageRect(mainUI.HUD.transform);
				triangle.material = mainUI.targetingTriangleMat;
				triangle.raycastTarget = false;
				lineThickness = Shader.PropertyToID("_Thickness");

				outOfViewArrow = CreateImageRect(mainUI.HUD.transform);
				outOfViewArrow.raycastTarget = false;
				outOfViewArrow.sprite = mainUI.sprite_HUD_enArrowUp;
				SetRectSizeToSprite(outOfViewArrow);
				outOfViewArrow.gameObject.SetActive(false);
			}

			bool enable {
				get {
					Mech mo = mechOwner;
					return mo != null
						&& (mo.sensors && mechOwner.power);
				}
			}

			/// <summary>
			/// Only valid while targetTransform is non-null.
			/// </summary>
			public Vector3 currentTargetPos => targetTransform.TransformPoint(offset);
			public bool onScreen => true;

			public void Update() {
				// Reset to 256 each frame, then replaced by the measured size when a target
				// exists.
				projectedSize = 256f;
				if(enable) {
					if(targetTransform != null) {
						// triPos is in camera space, where positive z means the target is in front
						// of the camera.
						Vector3 triPos = Camera.main.gameObject.transform.InverseTransformPoint(currentTargetPos);
						Vector3 screenPos = Camera.main.WorldToScreenPoint(currentTargetPos);
						// On-screen size is the pixel distance to a point 15 units above the
						// target along camera up, never below 16.
						Vector3 projSize1 = Camera.main.WorldToScreenPoint(currentTargetPos + Camera.main.gameObject.transform.up * 15);
						projectedSize = Math.Max(Vector3.Distance(screenPos, projSize1), 16);
						screenPos = triangle.rectTransform.parent.InverseTransformPoint(screenPos);
						screenPos.z = 0;
						int halfWidth = (int)uiWidth / 2;

						if(triPos.z > 0) {
							sizeMultTarget = 1f;
							triangle.rectTransform.localPosition = screenPos;
							// With the zoom lens open and the triangle inside it, the target is
							// reprojected through the zoom camera into the lens; a result outside
							// the lens sets size 0, hiding the triangle.
							if(retZoom != null && retZoom.mode == ReticleZoom.Mode.Open) {
								Vector3 reLocPos = retZoom.lens.rectTransform.InverseTransformPoint(triangle.rectTransform.position);
								if(reLocPos.x > -retZoom.lens.rectTransform.rect.width / 2 && reLocPos.x < retZoom.lens.rectTransform.rect.width / 2) {
									if(reLocPos.y > -retZoom.lens.rectTransform.rect.height / 2 && reLocPos.y < retZoom.lens.rectTransform.rect.height / 2) {
										screenPos = retZoom.zoomCamera.WorldToScreenPoint(currentTargetPos);
										screenPos = retZoom.lens.rectTransform.TransformPoint(screenPos);
										// Subtracting half the lens size, converted to world
										// units, shifts from the lens rect's local origin to its
										// corner, which is where the zoom camera's pixel
										// coordinates begin.
										screenPos -= retZoom.lens.rectTransform.TransformVector(retZoom.lens.rectTransform.rect.size / 2);
										triangle.rectTransform.position = screenPos;
										reLocPos = retZoom.lens.rectTransform.InverseTransformPoint(triangle.rectTransform.position);
										if((reLocPos.x < -retZoom.lens.rectTransform.rect.width / 2 || reLocPos.x > retZoom.lens.rectTransform.rect.width / 2)
											|| (reLocPos.y < -retZoom.lens.rectTransform.rect.height / 2 || reLocPos.y > retZoom.lens.rectTransform.rect.height / 2)) {
											projectedSize = 0;
										}
									}
								}
							}
						} else {
							// A target behind the camera parks the triangle a full UI width to the
							// left, off screen.
							triangle.rectTransform.localPosition = new Vector3(-uiWidth, 0);
						}

						if(!onScreen) {
							outOfViewArrow.gameObject.SetActive(true);
							Vector3 tp = currentTargetPos;
							screenPos = Camera.main.WorldToScreenPoint(tp);
							if(!Mathf.Approximately(screenPos.z, 0)) {
								Vector3 o = new Vector3(uiWidth, uiHeight) / 2f;
								Vector3 pos = (screenPos);
								pos.z = 0;
								Vector3 dir = pos - o;
								// Points behind the camera project mirrored, so the direction from
								// screen centre is flipped.
								if(screenPos.z < 0) {
									dir *= -1;
								}
								if(screenPos.z < 0 || screenPos.x > uiWidth || screenPos.x < 0 || screenPos.y > uiHeight || screenPos.y < 0) {
									Vector3 normDir = dir.normalized;
									if(normDir.x == 0) normDir.x = 0.01f;
									if(normDir.y == 0) normDir.y = 0.01f;
									// Stretches the direction to the vertical and horizontal edges
									// and keeps the nearer hit: with centre (960, 540) and
									// direction (0.8, 0.6), horDir is (960, 720) and verDir (720,
									// 540), so the arrow lands at (1680, 1080). Zero components
									// become 0.01 so neither division is by zero.
									Vector3 horDir = normDir * (o.x / Mathf.Abs(normDir.x));
									Vector3 verDir = normDir * (o.y / Mathf.Abs(normDir.y));
									if(horDir.sqrMagnitude < verDir.sqrMagnitude) {
										screenPos = o + horDir;
									} else screenPos = o + verDir;
								}
								float halfSize = 70;
								screenPos.z = 0;
								// Keeps the arrow 70 units inside every screen edge.
								screenPos.x = Mathf.Clamp(screenPos.x, halfSize, uiWidth - halfSize);
								screenPos.y = Mathf.Clamp(screenPos.y, halfSize, uiHeight - halfSize);
								outOfViewArrow.rectTransform.position = screenPos;
								if(mechOwner != null && targetedMech != null) {
									Sprite right, left;
									if(mechOwner.iff.IsEnemy(targetedMech.iff)) {
										right = mainUI.sprite_HUD_enArrowRight;
										left = mainUI.sprite_HUD_enArrowLeft;
									} else {
										right = mainUI.sprite_HUD_allyArrowRight;
										left = mainUI.sprite_HUD_allyArrowLeft;
									}
									Sprite newImage = null;
									// Right-hand arrow on the right half of the screen, left
									// otherwise, picked by IFF; the rect is resized only when the
									// sprite actually changes.
									if(screenPos.x >= halfWidth) {
										newImage = right;
									} else {
										newImage = left;
									}
									if(outOfViewArrow.sprite != newImage) {
										outOfViewArrow.sprite = newImage;
										SetRectSizeToSprite(outOfViewArrow);
									}
								}
							}
						} else {
							outOfViewArrow.gameObject.SetActive(false);
						}
						// Red for enemies or when no target mech is known, blue for allies.
						if(mechOwner != null && targetedMech != null) {
							if(mechOwner.iff.IsEnemy(targetedMech.iff)) {
								triangle.color = Color.red;
							} else {
								triangle.color = Color.blue;
							}
						} else triangle.color = Color.red;

						// Moved to last sibling so it draws above other HUD elements.
						triangle.rectTransform.SetAsLastSibling();
					} else {
						outOfViewArrow.gameObject.SetActive(false);
						triangle.rectTransform.localPosition = new Vector3(-uiWidth, 0);
					}
				} else {
					// Without sensors or power the triangle shrinks to nothing.
					sizeMultTarget = 0;
				}
				// sizeMult moves 50 per second, so a new lock shrinks from 10 to 1 in about 0.18
				// seconds.
				sizeMult = Mathf.MoveTowards(sizeMult, sizeMultTarget, Time.deltaTime * 50);
				SetRectSize(triangle.rectTransform, projectedSize * sizeMult, projectedSize * sizeMult);
				// Line thickness of about 4 units: at size 256, outer 128 and inner 124 give 1 -
				// 124/128 = 0.03125.
				float outerness = Mathf.Ceil((projectedSize * sizeMult) / 2f);
				float innerness = Mathf.Ceil((projectedSize * sizeMult - 8) / 2f);
				mainUI.targetingTriangleMat.SetFloat(lineThickness, 1f - innerness / outerness);
			}

			ReticleZoom retZoom => mainUI != null && mainUI.retZoom != null ? mainUI.retZoom : null;

			public void Destroy() {
				UnityEngine.Object.Destroy(triangle.gameObject);
				UnityEngine.Object.Destroy(outOfViewArrow.gameObject);
				if(mainUI != null && mainUI.targeting == this) {
					mainUI.targeting = null;
				}
			}
		}

		public partial class HeatBar {

			/// <summary>
			/// Each bar gets its own two materials, so fill values set through the _Fill ID on one
			/// bar never affect another.
			/// </summary>
			Material juiceMat;
			Material frameMat;
			int fill;

			public object owner;
			public Mech mechOwner => owner != null ? owner is Mech ? owner as Mech : null : null;
			public RawImage mainBar;
			public RawImage frameBar;
			public Text heatLabel;
			float show;
			float _heat;

			public HeatBar(object ownr) {
				owner = ownr;
				mainBar = CreateRawImageRect(mainUI.transform);
				// Left-middle pivots anchor the bar at its left edge, 16 units in from the UI's
				// left side and vertically centred.
				mainBar.rectTransform.pivot = new Vector2(0, 0.5f);
				frameBar = CreateRawImageRect(mainBar.transform);
				frameBar.rectTransform.pivot = new Vector2(0, 0.5f);
				juiceMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
				frameMat = new Material(Shader.Find("UnMech3/UI/VerticalFill"));
				fill = Shader.PropertyToID("_Fill");
				mainBar.texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_heat_bar");
				SetRectSize(mainBar.rectTransform, mainBar.texture.width, mainBar.texture.height);
				mainBar.material = juiceMat;
				frameBar.texture = ZTexture.GetTexture(mainUI.manifestTextures, "hud_heat_meter");
				SetRectSize(frameBar.rectTransform, frameBar.texture.width, frameBar.texture.height);
				frameBar.material = frameMat;
				mainBar.rectTransform.localPosition = new Vector3(-uiWidth / 2f + 16, 0);
				frameBar.rectTransform.localPosition = Vector3.zero;
				heatLabel = CreateTextRect(ZFont.GetByName(mainUI.fonts, "ia_small_green"), mainBar.rectTransform);
				heatLabel.text = "Heat:";
				heatLabel.alignment = TextAnchor.LowerLeft;
				heatLabel.rectTransform.pivot = new Vector2(0, 0);
				// The "Heat:" label is pinned by its bottom-left corner to the bar's bottom edge,
				// 16 units in.
				heatLabel.rectTransform.localPosition = new Vector3(16, -mainBar.rectTransform.rect.height / 2f);
			}
		}
	}
