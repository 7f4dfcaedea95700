/*
 * Represents one loaded world. It picks the world's geometry by trying the Mw, Pm and Rc loaders
 * in turn, caches the result, and keeps scene nodes keyed by index. It lazily reads the world's
 * reader, mission and animation files from the game folder. From the mission file it builds AI
 * nets, regions, valves and AI mechs, and parents the region and valve objects to node 0's
 * GameObject, so nodes must be built first. Vehicle loading matches ZRegInstance.worldRegs and
 * Valve.worldValves as they stand when it is called. CleanupHierarchy moves parentless Empty
 * subtrees out of nodes.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using System.Linq;
using System;
using Mech3DotNet;
using Mech3DotNet.Types.Anim;
using Mech3DotNet.Zbd;

[System.Serializable]
public class ZRoot
{
	public GameType worldType;
	Dictionary<string, ZNode> _rootNodes;

	/// <summary>
	/// Built on first read from the direct children of the node named "World", keyed by GameObject
	/// name. Children without a ZNodeInstance are skipped, and a repeated name keeps the first
	/// child. The result stays null when no World node exists, so the next read tries again.
	/// </summary>
	public Dictionary<string, ZNode> rootNodes
	{
		get
		{
			if (_rootNodes == null)
			{
				ZNode world = null;
				foreach (ZNode znode in this.nodes.Values)
				{
					if (znode.name == "World")
					{
						world = znode;
						break;
					}
				}

				if (world != null)
				{
					_rootNodes = new Dictionary<string, ZNode>();
					for (var i = 0; i < world.unityOb.transform.childCount; ++i)
					{
						var node = world.unityOb.transform.GetChild(i);
						if (!this.rootNodes.ContainsKey(node.gameObject.name))
						{
							var comp = node.gameObject.GetComponent<ZNodeInstance>();
							if (comp != null)
							{
								_rootNodes.Add(node.name, comp.zNode);
							}
						}
					}
				}
			}

			return _rootNodes;
		}
	}

	[NonSerialized]
	public AStar.Net reg_ionet;
	[NonSerialized]
	public AStar.Net waynet;
	List<AStar.Net> _aiNets;

	public void LoadAIVehiclesAndMechs()
	{
		// Assigning null drops the cached mission file, so the getter reads it from disk again.
		readerMFile = null;
		string mech_aiv_key = "aiv";
		if (readerMFile != null)
		{
			foreach (var block in readerMFile)
			{
				if (block.onlyFileName == mech_aiv_key)
				{
					string aiv_str = Mech3AxInterop.Wrapper.GetBlockEntry(readerMFile, mech_aiv_key).dataAsText;
					var aiv = JSON.Parse(aiv_str);
					if (aiv != null)
					{
						// The first item of the parsed block alternates entity name and entity
						// data.
						aiv = aiv[0];
						for (int j = 0; j < aiv.Count; j += 2)
						{
							string name = aiv[j];
							var dataNode = aiv[j + 1];
							var mechHeader = dataNode[1];
							// Element 1 of the entity data holds the position as x, y, z.
							Vector3 location = new Vector3(mechHeader[0], mechHeader[1], mechHeader[2]);
							if (Main.mirrorData)
							{
								location = Vector3.Reflect(location, Vector3.right);
							}

							float randTimer = dataNode[2];
							int iff = dataNode[3];
							// The stored side number starts at 1, while IFF.teams is indexed from
							// 0.
							iff--;
							bool isPlayer = name == "player";
							var player = Main.reader.playerMech;

							if (isPlayer && player != null)
							{
								player.mNode.TeleportToPosition(location);
							}

							for (int i = 0; i < dataNode.Count; i++)
							{
								var data = dataNode[i];

								// A "vlist" marker is followed by its table. Each entry names a
								// region net at index 9 and a valve at index 15.
								if (data == "vlist")
								{
									if (isPlayer && player != null)
									{
										var logic = dataNode[i + 1];
										foreach (KeyValuePair<string, JSONNode> stuff in logic)
										{
											JSONNode vNode = (JSONNode) stuff;
											{
												string vonName = (string) vNode[9];
												string cDynName = (string) vNode[15];
												ZRegInstance chosenReg = null;
												// When several regions share the name, the last one
												// in the list is chosen.
												foreach (ZRegInstance zRegIns in ZRegInstance.worldRegs)
												{
													if (zRegIns.myNet.name == vonName)
													{
														chosenReg = zRegIns;
													}
												}

												if (chosenReg != null)
												{
													foreach (var valve in Valve.worldValves)
													{
														if (valve.valveName == cDynName)
														{
															// The handler runs on every region entry but fires
															// the valve only when the entered entity is the
															// chosen region.
															player.regCol.EntryCommands += delegate
															{
																if (player.regCol.entity == chosenReg)
																{
																	valve.Execute(player, chosenReg);
																}
															};
														}
													}
												}
											}
										}
									}
								}
								else if (data == "p12")
								{
									string variantName = dataNode[i + 1][0].Value;
									if (variantName == "notmech")
									{
										// Non-mech entries take the chassis name from the entity
										// name minus its last three characters, so "abcxyz" gives
										// "abc".
										variantName = name.Substring(0, name.Length - 3);
									}

									// Parsing ignores case. Names that match no chassis, and
									// Elemental, spawn nothing.
									if (Enum.TryParse(variantName, true, out Mech.Chassis chassis) && chassis != Mech.Chassis.Elemental)
									{
										var aiMech = new GameObject("Mech");
										aiMech.transform.position = location;
										var mech = aiMech.AddComponent<Mech>();
										MainUI.MechLab.ReadChassisVariants(chassis);
										var variantsPool = MainUI.MechLab.allVariants[chassis];
										// Integer Random.Range excludes its upper bound, so any
										// variant in the pool can be picked.
										VariantMini variant = (VariantMini) variantsPool.ElementAt(UnityEngine.Random.Range(0, variantsPool.Values.Count)).Value;
										mech.variant = variant;
										mech.controlMode = Mech.ControlMode.AI;
										mech.iff = IFF.teams[iff];
										mech.task.taskType = Mech.Task.TaskType.EngageAtWill;
										mech.SetUp();
									}
								}
							}
						}
					}
				}
			}
		}
	}


	public List<AStar.Net> aiNets
	{
		get
		{
			// Created empty on first read so callers can add without a null check. The regions
			// list below works the same way.
			if (_aiNets == null)
			{
				_aiNets = new List<AStar.Net>();
			}

			return _aiNets;
		}
	}

	LinkedList<AStar.Net> _regions;

	public LinkedList<AStar.Net> regions
	{
		get
		{
			if (_regions == null)
			{
				_regions = new LinkedList<AStar.Net>();
			}

			return _regions;
		}
	}

	public void LoadValves()
	{
		// Forces a fresh read of the mission file.
		readerMFile = null;
		string valveKey = "valves";
		if (readerMFile != null)
		{
			foreach (var block in readerMFile)
			{
				if (block.onlyFileName == valveKey)
				{
					var valvesStr = Mech3AxInterop.Wrapper.GetBlockEntry(readerMFile, block.onlyFileName).dataAsText;
					var valveList = JSON.Parse(valvesStr);

					if (valveList != null)
					{
						valveList = valveList[0];
						// Items alternate valve name and valve data. The data alternates command
						// type and a two-value argument pair, and with several pairs the valve
						// keeps the last one.
						for (int i = 0; i < valveList.Count; i += 2)
						{
							string name = valveList[i];
							var dataNode = valveList[i + 1];
							var valveObj = new GameObject("Valve " + name);
							var valve = valveObj.AddComponent<Valve>();
							valve.valveName = name;
							// Requires a node with key 0 that has a GameObject.
							valveObj.transform.SetParent(nodes[0].unityOb.transform);
							for (int j = 0; j < dataNode.Count; j += 2)
							{
								valve.commandType = dataNode[j];
								var dataNode2 = dataNode[j + 1];
								valve.unk1 = dataNode2[0];
								valve.unk2 = dataNode2[1];
							}

							// Init runs only after the name, command and arguments are set.
							valve.Init();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Create independent data for a new instance of the region/net
	/// </summary>
	/// <param name="areaAndMis">
	/// This is excluding the extension.
	/// </param>
	public void LoadAINet_Specific(string areaAndMis, AStar.Net.NetType nType = AStar.Net.NetType.AINet)
	{
		// The path is the game folder, then zbd, then the given name plus ".zbd". The file is
		// always read as Mw.
		var dunEdinLoc = Main.reader.mech3GameLocation + "/zbd/" + areaAndMis + ".zbd";
		var dunEdin_reader = Mech3AxInterop.Wrapper.ReaderMain(dunEdinLoc, GameType.Mw);

		LoadAINet_Specific(dunEdin_reader, nType);
	}

	public void LoadAINet_Specific(Mech3AxInterop.Wrapper.RawDataBlock[] readerData, AStar.Net.NetType nType = AStar.Net.NetType.AINet)
	{
		if (readerData != null)
		{
			string minimumPattern = "net_";

			// AINet looks for "net_" blocks and Region for "reg_". Any other type also uses
			// "net_".
			if (nType == AStar.Net.NetType.AINet)
			{
				minimumPattern = "net_";
			}
			else if (nType == AStar.Net.NetType.Region)
			{
				minimumPattern = "reg_";
			}

			// Each matching block becomes its own net and ZRegInstance. The length test rejects a
			// name that is only the four-character prefix.
			foreach (var block in readerData)
			{
				//Regions begin with "reg_" and may or may not end with a number, so we have to do this convoluted check
				if (block.onlyFileName.Length > 4 && block.onlyFileName.Substring(0, 4) == minimumPattern)
				{
					var net = LoadNetPath(readerData, block.onlyFileName);

					if (net != null)
					{
						var obRegInst = new GameObject(minimumPattern + " instance");
						var regInst = obRegInst.AddComponent<ZRegInstance>();
						// The net and its type are set before Init, so Init sees the finished net.
						regInst.myNet = net;
						obRegInst.transform.SetParent(nodes[0].unityOb.transform);

						if (nType == AStar.Net.NetType.AINet)
						{
							net.netType = AStar.Net.NetType.AINet;
							aiNets.Add(net);
						}
						else if (nType == AStar.Net.NetType.Region)
						{
							net.netType = AStar.Net.NetType.Region;
							regions.AddLast(net);
						}

						regInst.Init();
					}
				}
			}
		}
	}

	public void LoadAINets(AStar.Net.NetType nType = AStar.Net.NetType.AINet, bool clearPrevious = true)
	{
		// The mission file is reread, so nets come from the current worldName and missionName.
		readerMFile = null;

		if (clearPrevious)
		{
			if (nType == AStar.Net.NetType.AINet)
			{
				// With clearPrevious false, new nets are appended to those already loaded.
				aiNets.Clear();
			}
			else if (nType == AStar.Net.NetType.Region)
			{
				regions.Clear();
			}
		}

		if (readerMFile != null)
		{
			LoadAINet_Specific(readerMFile, nType);
		}
	}

	public static AStar.Net LoadNetPath(Mech3AxInterop.Wrapper.RawDataBlock[] readerData, string internalFileName)
	{
		if (readerData != null)
		{
			try
			{
				// Any exception below, such as a missing block or a malformed entry, is caught and
				// logged, and the method then returns null.
				var json = JSON.Parse(Mech3AxInterop.Wrapper.GetBlockEntry(readerData, internalFileName).dataAsText);
				AStar.Net net = null;
				if (json != null)
				{
					net = new AStar.Net();
					net.name = internalFileName;
					var nets = json[0];
					// The first four items are skipped. After them, items alternate entry name and
					// entry data.
					for (int i = 4; i < nets.Count; i += 2)
					{
						var dataInArr = nets[i + 1];
						if (dataInArr != null)
						{
							string nameInArray = nets[i];
							// Element 1 is the position, reflected on the x axis for every net.
							// Element 2 lists the indices of connected nodes.
							var node = new AStar.Node(net, Vector3.Reflect(dataInArr[1], Vector3.right));
							node.strangeIndex = new int[dataInArr[2].Count];
							for (int i2 = 0; i2 < node.strangeIndex.Length; i2++)
							{
								node.strangeIndex[i2] = dataInArr[2][i2];
							}

							if (nameInArray.Substring(0, 5) == "node_")
							{
								if (dataInArr[0] == 12)
								{
									node.hasCoordinates = true;
								}
							}

							node.nameInArray = nameInArray;

							// The index is the text after the first five characters, so "node_12"
							// gives 12. If that text is not a number, TryParse leaves 0.
							int.TryParse(node.nameInArray.Substring(5), out node.myIndex);
							// Optional tagged entries, each copied only when present.
							var name = ZMechDFN.ZRDnode(dataInArr, "name");
							if (name != null)
							{
								node.name = (string) name[0];
							}

							var auxname = ZMechDFN.ZRDnode(dataInArr, "auxname");
							if (auxname != null)
							{
								node.auxname = (string) auxname[0];
							}

							var arrange = ZMechDFN.ZRDnode(dataInArr, "arrangenodes");
							if (arrange != null)
							{
								node.arrangenodes = (float) arrange[0];
							}

							net.nodes.AddLast(node);
						}
					}

					// Every ordered pair of distinct nodes is checked, so cost grows with the
					// square of the node count. A link listed on either node makes both neighbours
					// once. A pair that lists each other yields two Connection records. Example:
					// node_3 listing [5, 3] links only to node_5.
					foreach (var realNode in net.nodes)
					{
						foreach (var potentialNeighbor in net.nodes)
						{
							//Apparently aixLoadNetPath.c :: aixLoadNetPath() ignores connections to itself, even if data says they exist.
							if (realNode != potentialNeighbor)
							{
								int nodeIndex = potentialNeighbor.myIndex;
								foreach (var nbhrCheck in realNode.strangeIndex)
								{
									if (nodeIndex == nbhrCheck)
									{
										AStar.Connection conn = new AStar.Connection();
										conn.a = realNode;
										conn.b = potentialNeighbor;

										if (!conn.a.neighbors.Contains(conn.b))
										{
											conn.a.neighbors.AddLast(conn.b);
										}

										if (!conn.b.neighbors.Contains(conn.a))
										{
											conn.b.neighbors.AddLast(conn.a);
										}

										net.connections.AddLast(conn);
									}
								}
							}
						}
					}
				}

				return net;
			}
			catch
			{
				Debug.LogError("Error loading net data.");
			}
		}
		else
		{
			return null;
		}

		return null;
	}

	[NonSerialized]
	public Mech3AxInterop.Wrapper.RawDataBlock[] _rawWorldReaderData;

	public Mech3AxInterop.Wrapper.RawDataBlock[] rawWorldReaderData
	{
		get
		{
			if (_rawWorldReaderData == null)
			{
				// Read once from the world folder's reader.zbd, using this world's type.
				_rawWorldReaderData = Mech3AxInterop.Wrapper.ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/reader.zbd", worldType);
			}

			return _rawWorldReaderData;
		}
	}

	[NonSerialized]
	public Mech3AxInterop.Wrapper.RawDataBlock[] _readerMFile;

	public Mech3AxInterop.Wrapper.RawDataBlock[] readerMFile
	{
		get
		{
			// A failed read is logged and leaves the field null, so each later access tries again.
			if (_readerMFile == null)
			{
				try
				{
					_readerMFile = Mech3AxInterop.Wrapper.ReaderMain(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/" + missionName + ".zbd", GameType.Mw);
				}
				catch
				{
					Debug.Log(
						"Specific mission reader not loaded. Could not exist at all, or it's a new-format multiplayer session or mission.");
				}
			}

			return _readerMFile;
		}
		set
		{
			// Only null is accepted, which makes the setter purely a cache reset.
			if (value == null)
			{
				_readerMFile = value;
			}
		}
	}

	[NonSerialized] Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> _rawWorldAnimStateMachineData;

	public Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> rawWorldAnimStateMachineData
	{
		get
		{
			if (_rawWorldAnimStateMachineData == null)
			{
				// Only Mw worlds load animation data. For other types this stays null and is
				// retried on every read.
				switch (worldType)
				{
					case GameType.Mw:
						_rawWorldAnimStateMachineData = AnimMw.ReadAsDict(Main.reader.mech3GameLocation + "/zbd/" + worldName + "/anim.zbd");
						break;
					case GameType.Pm:
					case GameType.Rc:

					default:
						break;
				}
			}

			return _rawWorldAnimStateMachineData;
		}
	}

	public enum WorldType
	{
		MW,
		PM,
		RC,
		CS
	}

	static LinkedList<ZRoot> _cachedWorlds;

	public static LinkedList<ZRoot> cachedWorlds
	{
		get
		{
			if (_cachedWorlds == null)
			{
				_cachedWorlds = new LinkedList<ZRoot>();
			}

			return _cachedWorlds;
		}
	}

	public static ZRoot GetCachedOrNew(string worldName)
	{
		// Linear search by world name. The first cached root with that name is returned without
		// reloading.
		foreach (var root in cachedWorlds)
		{
			if (root.worldName == worldName)
			{
				return root;
			}
		}

		var zRoot = new ZRoot();
		zRoot.worldName = worldName;
		// The loaders are tried in the order Mw, Pm, Rc, and worldType is set only for Pm and Rc.
		// If Rc also throws, the exception leaves the method and nothing is cached.
		try
		{
			var gamezMw = Main.reader.LoadGamezMw(worldName);
			zRoot.materialsDotNet = gamezMw.materials;
			zRoot.meshesDotNet_mw = gamezMw.meshes;
			zRoot.nodesDotNet_mw = gamezMw.nodes;
		}
		catch
		{
			try
			{
				var gamezPm = Main.reader.LoadGamezPm(worldName);
				zRoot.materialsDotNet = gamezPm.materials;
				zRoot.meshesDotNet_ng = gamezPm.meshes;
				zRoot.nodesDotNet_pm = gamezPm.nodes;
				zRoot.worldType = GameType.Pm;
			}
			catch
			{
				var gamezRc = Main.reader.LoadGamezRc(worldName);
				zRoot.materialsDotNet = gamezRc.materials;
				zRoot.meshesDotNet_rc = gamezRc.meshes;
				zRoot.nodesDotNet_rc = gamezRc.nodes;
				zRoot.worldType = GameType.Rc;
			}
		}

		cachedWorlds.AddLast(zRoot);
		return zRoot;
	}

	Dictionary<int, ZNode> _nodes;
	public Dictionary<int, ZNode> nodes
	{
		get
		{
			// Created empty on first read. After CleanupHierarchy, the keys are each node's
			// realIndex.
			if (_nodes == null)
			{
				_nodes = new Dictionary<int, ZNode>();
			}

			return _nodes;
		}
		set { _nodes = value; }
	}

	public Dictionary<string, ZTexture> manifestTextures;
	public ZMaterial[] materials;
	public ZMesh[] meshes;
	public Dictionary<string, AnimDef> worldAnimation;
	public Material[] sceneMaterials;

	public List<Mech3DotNet.Types.Nodes.Mw.NodeMw> nodesDotNet_mw;
	public List<Mech3DotNet.Types.Nodes.Rc.NodeRc> nodesDotNet_rc;
	public List<Mech3DotNet.Types.Nodes.Pm.NodePm> nodesDotNet_pm;
	public List<Mech3DotNet.Types.Gamez.Mesh.Mw.MeshMw> meshesDotNet_mw;
	public List<Mech3DotNet.Types.Gamez.Mesh.Ng.MeshNg> meshesDotNet_ng;
	public List<Mech3DotNet.Types.Gamez.Mesh.Rc.MeshRc> meshesDotNet_rc;
	public List<Mech3DotNet.Types.Gamez.Materials.Material> materialsDotNet;

	public string worldName;
	public string missionName;
	public string abbreviatedMissionName;

	public class CachedMechMesh
	{
		public Mech.Chassis chassis;
		public GameObject cachedWhole;
	}

	public ZNode[] unknownPurposeNodes;

	public void ClearNodeData()
	{
		if (nodes != null)
		{
			foreach (var node in nodes.Values)
			{
				if (node.unityOb != null)
				{
					UnityEngine.Object.Destroy(node.unityOb);
				}
			}

			// Clearing both caches leaves nodes empty on next read and makes rootNodes rebuild.
			_nodes = null;
			_rootNodes = null;
		}

		if (unknownPurposeNodes != null)
		{
			foreach (var node in unknownPurposeNodes)
			{
				if (node.unityOb != null)
				{
					UnityEngine.Object.Destroy(node.unityOb);
				}
			}

			unknownPurposeNodes = null;
		}
	}

	public void CleanupHierarchy()
	{
		var list = new List<ZNode>();
		foreach (var node in nodes.Values)
		{
			// Every Empty node must have a GameObject here, because its parent is read directly.
			if (node.abstractNodeType == ZNode.NodeType.Empty)
			{
				//If it has no parent
				if (node.unityOb.transform.parent == null)
				{
					// Each parentless Empty and everything below it is collected.
					Filter(node, list);
				}
			}
		}

		List<ZNode> cleanedUp = new List<ZNode>();
		foreach (var node in nodes.Values)
		{
			cleanedUp.Add(node);
		}

		foreach (var node in list)
		{
			cleanedUp.Remove(node);
		}

		//RESET
		_nodes = null;
		// After the reset, the nodes getter creates a new dictionary. A repeated realIndex would
		// make Add throw.
		foreach (var node in cleanedUp)
		{
			nodes.Add(node.realIndex, node);
		}

		// The removed subtrees are kept here so ClearNodeData can still destroy their GameObjects.
		unknownPurposeNodes = new ZNode[list.Count];
		list.CopyTo(unknownPurposeNodes, 0);
	}

	void Filter(ZNode n, List<ZNode> filterList)
	{
		// Depth-first: this adds the node, then visits each direct child with a ZNodeInstance. A
		// node without a GameObject is not added, and its subtree is not walked.
		if (n.unityOb != null)
		{
			filterList.Add(n);
			foreach (Transform transf in n.unityOb.transform)
			{
				var comp = transf.gameObject.GetComponent<ZNodeInstance>();
				if (comp != null)
				{
					Filter(comp.zNode, filterList);
				}
			}
		}
	}
}
