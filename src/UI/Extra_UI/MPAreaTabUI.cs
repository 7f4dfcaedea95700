/*
 * Lobby tab for one multiplayer area. It keeps one name label per client whose shard channel
 * equals the area ID, and lists launch entries for that area's OpPoints. RefreshDropNodes restarts
 * a coroutine that clears the old entries, waits half a second, groups OpPoints by shard channel,
 * and keeps those of the local team. It then either clones a title bar with a Launch button for
 * each OpPoint, or makes the area's launch label the button. areaData must be set before these
 * methods run.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections;

public class MPAreaTabUI : MonoBehaviour
{
    public Image areaTitleBar;
    public Text mpAreaName;
    public Text mpAreaLaunch;
    public Text mpPlayerNameText;

    internal CustomAreaData areaData = null;
    public Dictionary<NetBenchClient, Text> playersInArea = new Dictionary<NetBenchClient, Text>();

    void Start()
    {
    }

    void Update()
    {
    }

    public static MainUI mainUI
	{
		get
		{
			return MainUI.mainUI;
		}
	}

    /// <summary>
    /// Duplicate or off-channel clients are ignored. The clone is placed under the template's
    /// parent with local layout kept.
    /// </summary>
    internal void JoinPlayer(NetBenchClient client)
    {
        if(client.shardChannel==areaData.ID && !playersInArea.ContainsKey(client))
        {
            Text tx = Instantiate(mpPlayerNameText.gameObject).GetComponent<Text>();
            tx.transform.SetParent(((Graphic)mpPlayerNameText).rectTransform.parent, false);
            tx.text = client.clientName;
            tx.gameObject.SetActive(true);
            playersInArea.Add(client, tx);
        }
    }

    /// <summary>
    /// A label is removed only once the client's shard channel no longer matches this area.
    /// </summary>
    internal void RemovePlayer(NetBenchClient client)
    {
        if(client.shardChannel!=areaData.ID)
        {
            Text tx = null;
            if(playersInArea.TryGetValue(client, out tx))
            {
                playersInArea.Remove(client);
                Destroy(tx.gameObject);
            }
        }
    }

    private Dictionary<OpPoint, RectTransform> dropNodeTabs = new Dictionary<OpPoint, RectTransform>();
    internal void RefreshDropNodes()
    {
        // Coroutines cannot start on an inactive object. Stopping earlier ones means only the
        // latest refresh runs.
        if(isActiveAndEnabled)
        {
            StopAllCoroutines();
            StartCoroutine(RefreshDropNode_Rutine());
        }
    }
    System.Collections.IEnumerator RefreshDropNode_Rutine()
    {
        foreach(RectTransform rt in dropNodeTabs.Values)
            Destroy(rt.gameObject);
        dropNodeTabs.Clear();
        yield return new WaitForSeconds(0.5f);

        Dictionary<int, List<OpPoint>> tmpDict = new Dictionary<int, List<OpPoint>>();
        
        // Without uriData a point is kept when its iff equals the quick-settings team; with
        // uriData it is kept when IFF.teams at that index matches uriData.team, and negative iff
        // values are skipped.
        foreach(OpPoint opn in reader.netBenchWrapper.customOpPoints.Values)
        {
            List<OpPoint> opList = null;
            tmpDict.TryGetValue(opn.pdu.shardChannel, out opList);
            if(opList==null)
            {
                opList = new List<OpPoint>();
                tmpDict.Add(opn.pdu.shardChannel, opList);
            }
            if(!opList.Contains(opn))
            {
                if(NetWrapper.uriData==null)
                {
                    if(opn.iff==reader.quickSettings.team)
                        opList.Add(opn);
                }
                else
                {
                    if(opn.iff>-1 && IFF.teams[opn.iff]==NetWrapper.uriData.team)
                        opList.Add(opn);
                }
            }
        }
        
        List<OpPoint> opPointsHere = null;
        tmpDict.TryGetValue(areaData.ID, out opPointsHere);
        // An empty list is handled the same as no list.
        if(opPointsHere!=null && opPointsHere.Count==0)
            opPointsHere = null;
        
        dropNodeTabs.Clear();
        if(opPointsHere!=null)
        {
            // When OpPoints exist, the area-level launch label becomes a placeholder and loses its
            // Button, and each OpPoint gets its own cloned entry.
            mpAreaLaunch.text = "···";
            try{Destroy(((Component)mpAreaLaunch).gameObject.GetComponent<Button>());}catch{}
            foreach(OpPoint opn in opPointsHere)
            {
                RectTransform rt = Instantiate(((Graphic)areaTitleBar).gameObject).GetComponent<RectTransform>();
                rt.SetParent(((Graphic)areaTitleBar).transform.parent, false);
                rt.gameObject.SetActive(true);
                try{Destroy(rt.GetComponent<Button>());}catch{}
                Text nameTx = rt.GetChild(0).GetComponent<Text>();
                // Negative iff shows as Neutral, and a failed team lookup shows NULL.
                string opNamer = "Neutral";
                if(opn.iff>-1)
                {
                    try
                    {
                        opNamer = IFF.teams[opn.iff].demonym;
                    }
                    catch
                    {
                        opNamer = "NULL";
                    }
                }
                nameTx.text = opNamer + " OpPoint";
                Text launch = rt.GetChild(1).GetComponent<Text>();
                launch.text = "Launch";
                // An existing Button is reused with its listeners cleared, so repeated refreshes
                // do not stack click handlers.
                Button launchbutt = launch.gameObject.GetComponent<Button>();
                if(launchbutt!=null)
                    launchbutt.onClick.RemoveAllListeners();
                else
                    launchbutt = launch.gameObject.AddComponent<Button>();
                // Acts only in the MultiplayerLobby stage. It joins the area room and records the
                // chosen OpPoint before launching.
                launchbutt.onClick.AddListener(()=>
                {
                    if(mainUI.stage == MainUI.Stage.MultiplayerLobby)
                    {
                        reader.netBenchWrapper.JoinRoom(areaData.ID);
                        reader.netBenchWrapper.selectedStartOpPoint = opn;
                        mainUI.LaunchMP(areaData);
                    }
                }
                );
                dropNodeTabs.Add(opn, rt);
            }
        }
        else
        {
            // With no OpPoints, the area's own launch label becomes the button.
            Button launchbutt = ((Component)mpAreaLaunch).gameObject.GetComponent<Button>();
            if(launchbutt!=null)
                launchbutt.onClick.RemoveAllListeners();
            else
                launchbutt = ((Component)mpAreaLaunch).gameObject.AddComponent<Button>();
            launchbutt.onClick.AddListener(()=>
            {
                if(mainUI.stage == MainUI.Stage.MultiplayerLobby)
                {
                    reader.netBenchWrapper.JoinRoom(areaData.ID);
                    mainUI.LaunchMP(areaData);
                }
            }
            );
        }
        yield return null;
    }

    public static void RefreshAllDropnodes()
	{
	}

    internal Main reader
		{
			get
			{
				return Main.reader;
			}
		}
}
