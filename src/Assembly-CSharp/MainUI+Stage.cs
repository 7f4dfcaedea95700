/*
 * Lists the top-level UI states, each numbered explicitly from 0 to 24, so every member keeps a
 * fixed integer whatever its position in the declaration. Gaps in the sequence are marked by the
 * inline notes beside the states they describe.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Events;
using Mech3DotNet;

public partial class MainUI : MonoBehaviour
{
    public enum Stage
    {
        Splash = 0,
        Main_GoTo = 1,
        //2 = main menu
        Main = 2,

        PrepareLaunch = 3,

        LoadWorld_GoTo = 4,
        LoadWorld = 5,
        //6, world ready
        WorldReady = 6,
        //7 ingame / zplay
        InGame = 7,
        BackToMain = 8,

        MultiplayerSetup_Goto = 9,
        MultiplayerSetup = 10,

        MultiplayerJoining = 11,

        MultiplayerLobby_Goto = 12,
        MultiplayerLobby = 13,

        MultiplayerAreaSetup = 14,

        ChangeRes = 15,

        Options_Goto = 16,
        Options = 17,
        Options_BackToMain = 18,

        //extra stage because its a different menu to be preserved
        Pause = 19,

        MultiplayerSetup_BackToMain = 20,

        //mechlab screens, input is busy
        Mechlab_Equipping = 21,
        Mechlab_HeadSelect = 22,
        Mechlab_CockpitSelect = 23,
        Mechlab_ChassisSelect = 24,
    }
}
