/*
 * Drives a free-flying commander camera while commander mode is on and the UI is in game. On the
 * first such frame it jumps to the first spawn point and loads all variants. Each frame after that
 * it moves with eased input and turns while E is held; otherwise a left click on geometry places a
 * marker and opens a deploy panel. The panel collects chassis, variant, team and a toggle.
 * Deploying in a networked game then either creates an op point for Elemental or sends a
 * serialized mech spawner as an allocation request. Leaving the mode resets the first-frame flag
 * and closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class CommanderCamera : MonoBehaviour {
    private GameObject _clickedPointer;
    private RectTransform dropPanel;
    /// <summary>
    /// This is the index in the team dropdown, and deployment passes it on unchanged as the team
    /// value.
    /// </summary>
    private int chosenTeam = 0;
    
    Vector3 speed = Vector3.zero;
    private bool inGame = false;

    private void Start() {
        
    }
    
    /// <summary>
    /// chas, vari and variIndex hold the panel selection across panels; vari stays null until a
    /// variant list is filled, and deploying requires it.
    /// </summary>
    Mech.Chassis chas;
    VariantMini vari = null;
    int variIndex = 0;
    
    /// <summary>
    /// Builds a 512x256 panel with two columns: chassis and variant pickers on the left, and team,
    /// toggle and deploy button on the right.
    /// </summary>
    private RectTransform CreateDropPanel() {
        var imageRoot = MainUI.CreateImageRect(reader.ui.transform);
            imageRoot.color = new Color(0f, 0.25f, 0f, 0.25f);
            MainUI.SetRectSize(imageRoot.rectTransform, 512, 256);
        var pad = 16;
        var imageColor = new Color(0f, 0.125f, 0f, 0.25f);
            
        var group = imageRoot.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.padding.left = pad;
            group.padding.right = pad;
            group.padding.top = pad;
            group.padding.bottom = pad;
            group.spacing = 8;
        
        {
            var imageChas = MainUI.CreateImageRect(imageRoot.rectTransform);
                imageChas.color = imageColor;
            var chasGroup = imageChas.gameObject.AddComponent<VerticalLayoutGroup>();
                chasGroup.childForceExpandHeight = false;
                chasGroup.childControlHeight = false;
                chasGroup.spacing = 8;
            
            Dropdown variants = null;
            
            {
                Dropdown chasis = reader.ui.DropDownCopy();
                    chasis.gameObject.transform.SetParent(imageChas.rectTransform, false);
                    chasis.transform.localPosition = Vector3.zero;
                
                chasis.ClearOptions();
                
                List<Dropdown.OptionData> optionsChas = new List<Dropdown.OptionData>();
                Dropdown.OptionData optionChas = null;
                
                // The first 19 Chassis values are listed in enum order, so a dropdown index equals
                // (int)Chassis; the casts below rely on that match.
                for(int i = 0; i < 19; i++) {
                    Mech.Chassis chasis1 = (Mech.Chassis)i;
                    optionChas = new Dropdown.OptionData(chasis1.ToString());
                    optionsChas.Add(optionChas);
                }
                
                chasis.AddOptions(optionsChas);
                chasis.value = (int)chas;
                
                // For Elemental the variant list is not refilled, so vari keeps the variant chosen
                // for the previous chassis.
                chasis.onValueChanged.AddListener(delegate (int val) {
                    chas = (Mech.Chassis)chasis.value;
                    
                    if (chas != Mech.Chassis.Elemental) {
                        // variants is still null when this closure is created, but it is assigned
                        // below before the user can change the chassis, so the listener sees the
                        // real dropdown.
                        VariantsRefill(variants);
                    }
                });
            }
            
            variants = reader.ui.DropDownCopy();
                variants.gameObject.transform.SetParent(imageChas.rectTransform, false);
                variants.transform.localPosition = Vector3.zero;
            
            if (chas != Mech.Chassis.Elemental) {
                VariantsRefill(variants);
            }
            
            variants.onValueChanged.AddListener(delegate (int val) {
                if (chas != Mech.Chassis.Elemental) {
                    // The variant is picked by its position in the dictionary's enumeration, the
                    // same order VariantsRefill used to build the options.
                    vari = MainUI.MechLab.allVariants[chas].ElementAt(variants.value).Value;
                    variIndex = variants.value;
                }
            });
        }
        
        {
            var imageExtra = MainUI.CreateImageRect(imageRoot.rectTransform);
                imageExtra.color = imageColor;
            var extraGroup = imageExtra.gameObject.AddComponent<VerticalLayoutGroup>();
                extraGroup.childForceExpandHeight = false;
                extraGroup.childControlHeight = false;
                extraGroup.spacing = 8;
            
            Dropdown team = reader.ui.DropDownCopy();
                team.gameObject.transform.SetParent(imageExtra.rectTransform, false);
                team.transform.localPosition = Vector3.zero;
            
            team.ClearOptions();
                
            List<Dropdown.OptionData> optionsTeam = new List<Dropdown.OptionData>();
            Dropdown.OptionData optionTeam = null;
            
            // Team options follow the key order of IFF.teams, which is also the order chosenTeam
            // indexes.
            foreach(var key in IFF.teams.Keys) {
                IFF e = IFF.teams[key];
                optionTeam = new Dropdown.OptionData(e.demonym);
                optionsTeam.Add(optionTeam);
            }
            
            team.AddOptions(optionsTeam);
            team.value = chosenTeam;
            
            team.onValueChanged.AddListener(delegate (int val) {
                chosenTeam = team.value;
            });
            
            var font = MainUI.ZFont.GetByName(reader.ui.fonts, "main_darkgreen");
            var special = reader.ui.CreateLabeledToggle(font, "SpecialSwitch1");
                special.gameObject.transform.SetParent(imageExtra.rectTransform, false);
            
            var labelPlace = MainUI.CreateTextRect(font, imageExtra.rectTransform);
                labelPlace.raycastTarget = true;
                labelPlace.text = "Deploy selected";
                labelPlace.alignment = TextAnchor.MiddleCenter;
            
            var buttonPlace = labelPlace.gameObject.AddComponent<Button>();
            
            // Nothing happens until a variant is set. The panel closes after a click even when not
            // networked, but a spawn is only sent in a networked in-game session.
            buttonPlace.onClick.AddListener(delegate () {
                if (vari != null) {
                    
                    if (reader.networked && reader.ui.stage == MainUI.Stage.InGame) {
                        if (chas == Mech.Chassis.Elemental) {
                            // Elemental creates an op point at the marker with a zero angle; the
                            // final argument is true when the special toggle is off.
                            OpPoint.NetOpPointCreate(clickedPointer.transform.position, 0f, chosenTeam, special.isOn == false);
                        }
                        else {
                            // For other chassis, the spawner is serialized into persistent data
                            // tagged with this client's shard channel and ID. That data is then
                            // serialized again into an allocation-request packet.
                            var script = new CustomAreaMechSpawner();
                                script.chassis = chas;
                                script.variantName = vari.name;
                                script.iff = chosenTeam;
                                script.spawnLocation = clickedPointer.transform.position;
                            
                            var serialize = new NetBenchPersistentData();
                                serialize.shardChannel = reader.network.myShardChannel;
                                serialize.data0 = reader.network.SerializeData(script).ToArray();
                                serialize.owner = reader.network.myClientID;
                            
                            var packet = new NetBenchPacket();
                                packet.msgType = NetBenchPacket.MessageType.AllocationRequest;
                                packet.data1 = reader.network.SerializeData(serialize).ToArray();
                                packet.from = Main.reader.network.myClientID;
                            
                            
                            reader.netBenchWrapper.netBench.SendReliableFile(packet, 1);
                        }
                    }
                            
                    if (dropPanel != null) {
                        Destroy(dropPanel.gameObject);
                    }
                }
            });
        }
        
        return imageRoot.rectTransform;
    }
    
    /// <summary>
    /// Repopulates the variant dropdown for the current chassis and selects its first entry.
    /// ElementAt(0) throws on an empty dictionary, so every chassis shown here needs at least one
    /// variant.
    /// </summary>
    private void VariantsRefill(Dropdown variants) {
        variants.ClearOptions();
                
        List<Dropdown.OptionData> optionsVari = new List<Dropdown.OptionData>();
        var variDict = MainUI.MechLab.allVariants[chas];
        Dropdown.OptionData optionVari = null;
        
        foreach(var key in variDict.Values) {
            optionVari = new Dropdown.OptionData(((VariantMini)key).name);
            optionsVari.Add(optionVari);
        }
        
        variants.AddOptions(optionsVari);
        
        vari = variDict.ElementAt(0).Value;
        variIndex = 0;
    }
    
    /// <summary>
    /// The marker is created once and reused for every click. DontDestroyOnLoad keeps it alive
    /// across scene loads.
    /// </summary>
    GameObject clickedPointer {
        get {
            if (_clickedPointer == null) {
                _clickedPointer = new GameObject("CommCameraPointer");
                _clickedPointer.AddComponent<MeshFilter>().mesh = ParticleMachine.waypointMesh;
                _clickedPointer.AddComponent<MeshRenderer>().sharedMaterial = ParticleMachine.waypointMat;
                DontDestroyOnLoad(_clickedPointer);
            }
            return _clickedPointer;
        }
    }

    // Update is called once per frame
    private void Update() {
        if (reader != null) {
            if (reader.commanderMode && reader.ui.stage == MainUI.Stage.InGame) {
                
                // This runs on the first in-game commander frame only, and again after each time
                // the mode is left.
                if (!inGame) {
                    if (reader.cCustomArea != null) {
                        if (reader.cCustomArea.spawnPoints != null) {
                            if (reader.cCustomArea.spawnPoints.Length > 0) {
                                transform.position = reader.cCustomArea.spawnPoints[0];
                            }
                        }
                    }
                    MainUI.MechLab.ReadAllVariants();
                    inGame = true;
                }
            
                var axis1 = Main.inputAxes.leftRightP;
                var axis2 = Main.inputAxes.upDown;
            
                // Speed eases toward input × 120 by 120 units per second each second, so full
                // speed is reached about one second from rest. At a delta time of 0.02, speed.x
                // grows by 2.4 per frame and reaches 120 after 50 frames.
                speed.x = Mathf.MoveTowards(speed.x, axis1 * 120f, Time.deltaTime * 120f);
                speed.z = Mathf.MoveTowards(speed.z, axis2 * 120f, Time.deltaTime * 120f);
                
                // While E is held, the mouse is recentred every frame and its movement turns the
                // camera. LookAt with world up removes roll. The Slerp then smooths the turn; at
                // 60 fps t is about 0.75, and above 1 Slerp just takes the new rotation.
                if (UnityEngine.InputSystem.Keyboard.current[UnityEngine.InputSystem.Key.E].isPressed) {
                    MouseWrapper.SetMouse(Camera.main.pixelWidth / 2, Camera.main.pixelHeight / 2);
                    var quatLook = transform.rotation;
                    
                    UnityEngine.Vector2 delta = UnityEngine.InputSystem.Pointer.current.delta.ReadValue();
                        transform.Rotate(new Vector3(-delta.y * 90, delta.x * 90, 0) * Time.deltaTime, Space.Self);
                        transform.LookAt(transform.position + transform.forward, Vector3.up);
                        transform.rotation = Quaternion.Slerp(quatLook, transform.rotation, Time.deltaTime * 45f);
                }
                else {
                    //place a dropper
                    
                    if (dropPanel == null && UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame) {
                        RaycastHit hit;
                        // Only a ray that hits a collider places the marker. The dropPanel null
                        // check keeps it to one panel at a time.
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector2(Main.mousePosition.x, Main.mousePosition.y)), out hit)) {
                            clickedPointer.transform.position = hit.point;
                            dropPanel = CreateDropPanel();
                        }
                    }
                }

                // Movement is in local space, so pushing forward follows the camera's pitch as
                // well as its heading.
                transform.Translate(speed * Time.deltaTime, Space.Self);
            }
            else {
                // Resetting inGame makes re-entering commander mode move the camera to the spawn
                // point and reload the variants again.
                inGame = false;
                
                if (dropPanel != null) {
                    Destroy(dropPanel.gameObject);
                }
            }
        }
    }
    
    /// <summary>
    /// This is a shortcut to the shared Main instance; Update does nothing while it is null.
    /// </summary>
    public Main reader {
        get {
            return Main.reader;
        }
    }
}
