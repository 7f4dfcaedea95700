/*
 * Turns animation definitions parsed by the Mech3DotNet library into runtime AnimDef objects bound
 * to Unity scene nodes, and runs them frame by frame. AnimDef.FromLib finds each definition's
 * manager node in Main.reader.world.nodes, binds its node pointers, and turns every sequence's
 * event list into Event objects chained through FlowToNextEvent delegates. SetupWorldAnimMachine
 * stores all definitions by anim_name, then calls Recache on every cross-animation reference
 * queued in Main.reader.fineTuneCallAnimEvents; that step can only resolve names after the whole
 * dictionary exists, so it must come after ReadAllAnimFiles. At runtime SeqDef.StartRoot picks the
 * first event, Execute advances the current event by Time.deltaTime, and If/Elseif/Else/Endif
 * blocks run in their own coroutine. Health changes go through SetHealthProcess, which either
 * queues networked state or starts hit-activated definitions.
 */
using Mech3DotNet.Types.Anim.Events;
using Mech3DotNet.Types.Anim;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Vec3 = Mech3DotNet.Types.Vec3;
using Quaternion = UnityEngine.Quaternion;  // force reference UnityEngine.Quaternion instead of Mech3DotNet Quaternion (Mech3DotNet Quaternion class gets removed by the IL trimmer).

/// <summary>
/// Runtime form of one animation definition: identity names, activation and health rules, pointers
/// to scene nodes and lights, and its sequences. The sequences dictionary holds a single SeqDef per
/// name, or a List&lt;SeqDef&gt; once a name repeats, so every reader in this class tests for both
/// types before using an entry.
/// </summary>
[Serializable]
public class AnimDef
{
    /// <summary>
    /// Scene node name that owns the definition; FromLib compares it with node names in
    /// Main.reader.world.nodes to find mainManagerNode.
    /// </summary>
    public string topNodeName;
    /// <summary>
    /// Key of the definition in worldAnimation and in the networking queues. An optional "#n"
    /// suffix selects which of several nodes sharing topNodeName becomes the manager node.
    /// </summary>
    public string anim_name;
    public string anim_root;
    public string file_name;

    // Status/action management flags
    public AnimActivation activation;
    /// <summary>
    /// Converted by Execution.FromLib; null when the library data has no execution entry.
    /// </summary>
    public Execution execution;
    public bool network_log;
    public bool save_log;
    public bool has_callbacks;
    /// <summary>
    /// Copied from the nullable library value; 0 when the source has none.
    /// </summary>
    public float reset_time;
    /// <summary>
    /// Remaining health. SetHealthProcess stores new values here and starts hit-activated
    /// definitions once it reaches zero or below.
    /// </summary>
    public float health;
    public int activ_prereq_min_to_satisfy;

    // Animation info
    public string[] objects;
    /// <summary>
    /// Node pointers in library order. FromLib binds their node field to scene nodes it can find;
    /// entries it cannot find keep node null, and CommonExt.actualNode skips them when searching by
    /// name.
    /// </summary>
    public NamePtr[] nodes;
    /// <summary>
    /// When this array is non-null, CommonExt.actualNode looks up targets here by GameObject name
    /// and ignores nodes entirely.
    /// </summary>
    public GameObject[] overrideNodes;
    /// <summary>
    /// Light pointers used by LightState events; a pointer with no bound node gets an empty
    /// GameObject created for it the first time CommonExt.actualNode resolves it in Lights mode.
    /// </summary>
    public NamePtr[] lights;
    public NamePtrFlags[] puffers;
    public NamePtr[] dynamic_sounds;
    public string[] static_sounds;
    /// <summary>
    /// Prerequisite animations checked by prereqReady. Each entry is resolved by its Recache call
    /// during SetupWorldAnimMachine; slots for unknown library variants stay null.
    /// </summary>
    public ActivationPrereq[] activ_prereqs;
    public string[] anim_refs;
    /// <summary>
    /// Built from the library reset state, always named "RESET_SEQUENCE" with Initial activation;
    /// it is not part of sequences, so Start and Stop never reach it.
    /// </summary>
    public SeqDef reset_sequence;
    /// <summary>
    /// Sequence name to SeqDef, or to List&lt;SeqDef&gt; when names repeat. Values are typed
    /// object, which is why every consumer checks with "is" before casting.
    /// </summary>
    public Dictionary<string, object> sequences;

    /// <summary>
    /// Scene node chosen by topNodeName and the "#n" pool index; null when Main.reader was null at
    /// load or no node matched. PlayerRange conditions and CallAnimation positioning only work when
    /// it is set.
    /// </summary>
    public ZNode mainManagerNode;
    /// <summary>
    /// Component added to the manager node whose def field points back here, letting CallAnimation
    /// find definitions from a GameObject.
    /// </summary>
    public ZAnimDefInstance defInstance;
    /// <summary>
    /// Set by SeqDef.StartRoot the first time any sequence other than reset_sequence starts; other
    /// definitions read it through prereqReady.
    /// </summary>
    public bool ranAtLeastOnce;


    public bool auto_reset_node_states = true;
    public bool proximity_damage = true;

    /// <summary>
    /// True when activ_prereqs is null or every resolved prerequisite has run at least once.
    /// Example: prerequisites A (ran) and B (not yet run) give false; once B starts any non-reset
    /// sequence the result turns true.
    /// </summary>
    public bool prereqReady 
    {
        get 
        {
            if (activ_prereqs != null)
            {
                bool allReady = true;

                foreach (var pre in activ_prereqs)
                {
                    // A prerequisite whose name Recache could not find has cachedPrereq null and
                    // is treated as satisfied rather than blocking.
                    if (pre.cachedPrereq == null)
                        continue;

                    if (!pre.cachedPrereq.ranAtLeastOnce)
                    {
                        allReady = false;
                        break;
                    }
                }

                return allReady;
            }

            return true;
        }
    }

    /// <summary>
    /// Converts one library definition; returns null for null input. Scalar fields and pointer
    /// lists are copied first, then, if a reader exists, the definition is bound to the scene, and
    /// sequences are built last because event factories reach nodes through Event.owner.owner and
    /// need the bound pointers already in place.
    /// </summary>
    public static AnimDef FromLib(Mech3DotNet.Types.Anim.AnimDef data)
    {
        if (data == null)
            return null;

        var animDef = new AnimDef();
        animDef.topNodeName = data.name;
        animDef.anim_name = data.animName.name;
        animDef.anim_root = data.animRoot.name;
        animDef.file_name = data.fileName;

        animDef.health = data.health;
        // resetTime is nullable in the library type; a missing value becomes 0.
        animDef.reset_time = data.resetTime == null ? 0 : (float)data.resetTime;

        animDef.activation = Conversions.ToUnity(data.activation);
        // Hit-activated definitions with zero or negative health are raised to 0.001 so they start
        // above zero and the health check in SetHealthProcess can still be crossed by a later hit.
        switch (animDef.activation)
        {
            case AnimActivation.WeaponHit:
            case AnimActivation.CollideHit:
            case AnimActivation.WeaponOrCollideHit:
                if (animDef.health <= 0)
                {
                    animDef.health = 0.001f;
                }
                break;
        }
        // Each created prerequisite is also queued in fineTuneCallAnimEvents, so its target name
        // is resolved later by SetupWorldAnimMachine.
        animDef.activ_prereqs = ActivationPrereq.FromLib(data.activPrereqs);

        animDef.nodes = NamePtr.FromLib(data.nodes);
        animDef.lights = NamePtr.FromLib(data.lights);
        animDef.objects = Conversions.ToUnity(data.objects);
        animDef.static_sounds = Conversions.ToUnity(data.staticSounds);
        animDef.execution = Execution.FromLib(data.execution);


        // Scene binding happens only when a reader is loaded; otherwise mainManagerNode,
        // defInstance and every node pointer stay null.
        if (Main.reader != null)
        {
            ZNode managerNode = null;
            int poolNum = 0;
            if (animDef.anim_name != null)
            {
                // Splits at the first '#' only. Example: "door#2" gives poolNum 2, selecting the
                // third node named topNodeName; "door" leaves poolNum 0, and "door#x" also yields
                // 0 because a failed TryParse writes 0.
                string[] arr = animDef.anim_name.Split(new char[] { '#' }, 2);
                if (arr.Length == 2)
                {
                    int.TryParse(arr[1], out poolNum);
                }
            }

            int i = 0;

            // Counts only nodes that have a Unity object and whose name equals topNodeName, in the
            // enumeration order of nodes.Values; i is the number of earlier matches, so the pool
            // index depends on that order.
            foreach (var node in Main.reader.world.nodes.Values)
            {
                if (node.unityOb != null)
                {
                    if (animDef.topNodeName == node.name)
                    {
                        if (i == poolNum)
                        {
                            managerNode = node;
                            break;
                        }
                        else
                        {
                            ++i;
                        }
                    }
                }
            }

            if (managerNode != null)
            {
                // The component is attached to the manager's GameObject so later lookups through
                // GetComponents<ZAnimDefInstance> can find this definition from the scene.
                animDef.defInstance = managerNode.unityOb.AddComponent<ZAnimDefInstance>();
                animDef.defInstance.def = animDef;
                animDef.mainManagerNode = managerNode;
            }

            // A pointer whose name equals the manager node binds to it directly; any other name is
            // searched beneath the manager's transform with Main.FindByName and binds only when
            // the found object carries a ZNodeInstance. Nodes outside that hierarchy stay unbound.
            if (animDef.nodes != null)
            {
                foreach (var nodePtr in animDef.nodes)
                {
                    if (managerNode != null)
                    {
                        if (managerNode.name == nodePtr.name)
                        {
                            nodePtr.node = managerNode;
                        }
                        else
                        {
                            var tsform = Main.FindByName(managerNode.unityOb.transform, nodePtr.name);
                            if (tsform != null)
                            {
                                ZNodeInstance newInst = tsform.gameObject.GetComponent<ZNodeInstance>();
                                if (newInst != null)
                                {
                                    nodePtr.node = newInst.zNode;
                                    // The bound GameObject also gets this definition registered
                                    // through ZAnimDefRefNode.AddRef.
                                    ZAnimDefRefNode.AddRef(tsform.gameObject, animDef);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Built after the scene binding so its events can resolve their target nodes through
        // owner.
        animDef.reset_sequence = SeqDef.FromLib(data.resetState, animDef);

        animDef.sequences = new Dictionary<string, object>();
        // Sequences are converted in library order. A new name is stored as a single SeqDef; when
        // a name repeats, the entry becomes a List<SeqDef> seeded with the existing sequence, and
        // later repeats are appended to that list.
        for (var i = 0; i < data.sequences.Count; i++)
        {
            var seq = SeqDef.FromLib(data.sequences[i], animDef);
            if (!animDef.sequences.ContainsKey(seq.name))
            {
                animDef.sequences.Add(seq.name, seq);
            }
            else
            {
                var existingDef = animDef.sequences[seq.name];
                if (existingDef is SeqDef)
                {
                    var sequenceList = new List<SeqDef>();
                    sequenceList.Add(existingDef as SeqDef);
                    animDef.sequences.Remove(seq.name);
                    animDef.sequences.Add(seq.name, sequenceList);
                }
                else if (existingDef is List<SeqDef>)
                {
                    (animDef.sequences[seq.name] as List<SeqDef>).Add(seq);
                }
            }
        }

        _ = data.animRefs;
        return animDef;
    }



    /// <summary>
    /// Converts every library definition and keys the result by its anim_name rather than by the
    /// input dictionary's key. Null conversions are skipped, TryAdd keeps the first definition when
    /// two share an anim_name, and null input returns null.
    /// </summary>
    public static Dictionary<string, AnimDef> ReadAllAnimFiles(Dictionary<string, Mech3DotNet.Types.Anim.AnimDef> data)
    {
        if (data == null)
            return null;
        var allAnims = new Dictionary<string, AnimDef>();
        foreach (var i in data)
        {
            var d = FromLib(i.Value);
            if (d != null)
            {
                allAnims.TryAdd(d.anim_name, d);
            }
        }
        return allAnims;
    }

    // Starts the reset sequence with SA_INITIAL.
    public void ReInit(AnimActivation activationStyle = AnimActivation.OnStartup, bool reset = false)
    {
        // Only reset_sequence is started, through SeqDef.Start with Initial; if
        // InvalidateAnimation has set its activation to Invalid, that call does nothing.
        if (reset_sequence != null)
        {
            reset_sequence.Start(SeqActivation.Initial);
        }
    }

    // Each sequence has a type of start in it.
    // Starting the animDef starts all sequences that have the start type given here.
    public void Start(SeqActivation actType = SeqActivation.Initial)
    {
        // Sequences whose activation differs from actType are skipped inside SeqDef.Start, and
        // reset_sequence is not in sequences, so it never runs through here.
        CallAllSequencesOfType(actType);
    }

    /// <summary>
    /// Walks every sequence, expanding lists, and lets each SeqDef decide by its own activation
    /// whether to start; a sequence already executing ignores the call because of the executing
    /// guard in StartRoot.
    /// </summary>
    public void CallAllSequencesOfType(SeqActivation activationType)
    {
        if (sequences != null)
        {
            foreach (var item in sequences.Values)
            {
                if (item is SeqDef)
                {
                    (item as SeqDef).Start(activationType);
                }
                else if (item is List<SeqDef>)
                {
                    foreach (var l in item as List<SeqDef>)
                    {
                        l.Start(activationType);
                    }
                }
            }
        }
    }

    // Stop execution of all sequences
    public void Stop()
    {
        // Stopping only raises a flag on each sequence; the sequence ends on its next Execute
        // call, which consumes the flag and returns true without running an event.
        if (sequences != null)
        {
            foreach (var item in sequences.Values)
            {
                if (item is SeqDef)
                {
                    (item as SeqDef).Stop();
                }
                else if (item is List<SeqDef>)
                {
                    foreach (var l in item as List<SeqDef>)
                    {
                        l.Stop();
                    }
                }
            }
        }
    }

    // Clears any pointers to this ZNode.
    public void RemoveNodePointer(ZNode z)
    {
        // Compares by reference, so only pointers to this exact ZNode object are cleared, in both
        // nodes and lights; a null argument is ignored.
        if (z != null)
        {
            if (nodes != null)
            {
                foreach (var objPtr in nodes)
                {
                    if (objPtr.node == z)
                    {
                        objPtr.node = null;
                    }
                }
            }

            if (lights != null)
            {
                foreach (var objPtr in lights)
                {
                    if (objPtr.node == z)
                    {
                        objPtr.node = null;
                    }
                }
            }
        }
    }

    // Read anim.zbd, and parse all node animations.
    public static void SetupWorldAnimMachine()
    {
        // Builds the world dictionary first, then resolves every queued cross-reference; Recache
        // looks names up in worldAnimation, so running it earlier would leave every cached target
        // null. Each definition is then started with ReInit.
        Main.reader.world.worldAnimation = ReadAllAnimFiles(Main.reader.world.rawWorldAnimStateMachineData);
        // The queue holds CallAnimation, StopAnimation, InvalidateAnimation, ResetAnimation and
        // ActivationPrereq objects added by their FromLib methods; any other object type in it is
        // ignored.
        foreach (var i in Main.reader.fineTuneCallAnimEvents)
        {
            if (i is Event.EventData.CallAnimation)
                (i as Event.EventData.CallAnimation).Recache();
            else if (i is Event.EventData.StopAnimation)
                (i as Event.EventData.StopAnimation).Recache();
            else if (i is Event.EventData.InvalidateAnimation)
                (i as Event.EventData.InvalidateAnimation).Recache();
            else if (i is Event.EventData.ResetAnimation)
                (i as Event.EventData.ResetAnimation).Recache();
            else if (i is ActivationPrereq)
                (i as ActivationPrereq).Recache();
        }

        if (Main.reader.world.worldAnimation != null)
        {
            foreach (var u in Main.reader.world.worldAnimation.Values)
            {
                // ReInit runs before any network health is applied, so the reset sequence starts
                // even for definitions whose stored life is already zero.
                u.ReInit(AnimActivation.OnStartup, true);
                // In networked games the stored life from NetZNodeList is applied with broadcast
                // false, which takes the local path in SetHealthProcess; a stored life of zero or
                // less therefore starts hit-activated definitions immediately.
                if (Main.reader.networked)
                {
                    NetworkedZNodeState nodeState = null;
                    Main.reader.netBenchWrapper.NetZNodeList(Main.worldIDUnsafe).TryGetValue(u.anim_name, out nodeState);
                    if (nodeState != null)
                    {
                        u.SetHealthProcess(nodeState.life, false);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("No anim.zbd has been loaded!");
        }
    }

    /// <summary>
    /// Something within the engine has changed the health.
    /// in this method we set up anything we need to do (such as networking data in a queue) and if (broadcast) false, we set the health (without triggering the code below)
    /// at the end of the method, have a switch which handles the initiator animActivation style (activation)
    /// </summary>
    internal void SetHealthProcess(float newHealth, bool broadcast = true)
    {
        // Broadcast requests in networked games only touch the outgoing queue and leave local
        // health unchanged; identical health values are not queued. With an existing entry the
        // queued life drops by the damage amount toward 0: health 10, queued life 6, newHealth 7
        // gives damage 3 and life 3. A negative difference (healing) moves life away from 0
        // instead.
        bool do_default = true;
        if (broadcast && Main.reader.networked && newHealth != health)
        {
            NetworkedZNodeState nodeState = null;
            Main.reader.netBenchWrapper.netZnodeQue.TryGetValue(anim_name, out nodeState);
            if (nodeState != null)
            {
                nodeState.life = Mathf.MoveTowards(nodeState.life, 0, health - newHealth);
            }
            else
            {
                // First change for this anim_name in the queue: the entry records the new health
                // directly, tagged with this client's shard channel.
                nodeState = new NetworkedZNodeState();
                nodeState.nodeName = anim_name;
                nodeState.shard = Main.reader.network.myShardChannel;
                nodeState.life = newHealth;
                Main.reader.netBenchWrapper.netZnodeQue.Add(anim_name, nodeState);
            }

            do_default = false;
        }

        // Local path: store the value, then for hit-activated definitions start the Initial
        // sequences once health is zero or below. Repeated calls below zero call Start again, but
        // sequences already executing ignore it.
        if (do_default)
        {
            health = newHealth;
            if (health <= 0)
            {
                switch (activation)
                {
                    case AnimActivation.WeaponHit:
                    case AnimActivation.CollideHit:
                    case AnimActivation.WeaponOrCollideHit:
                        Start();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Execution rule converted from the library variant: ByRange keeps its range as a Vector2,
    /// ByZone keeps only the type, and every other variant maps to None.
    /// </summary>
    public class Execution
    {
        public ExecType execType;
        public enum ExecType
        {
            ByRange,
            ByZone,
            None
        }
        public Vector2 ByRange;

        public static Execution FromLib(Mech3DotNet.Types.Anim.Execution data)
        {
            if (data == null)
                return null;
            switch(data.Variant)
            {
                case Mech3DotNet.Types.Anim.Execution.Variants.ByRange:
                    Mech3DotNet.Types.Range array_t = data.AsByRange();
                    return new Execution { execType = ExecType.ByRange, ByRange = Conversions.ToUnity(array_t) };
                case Mech3DotNet.Types.Anim.Execution.Variants.ByZone:
                    return new Execution { execType = ExecType.ByZone };
                default:
                    return new Execution { execType = ExecType.None };
            }
        }
    }

    /// <summary>
    /// Name plus scene binding. FromLib copies only the name; node is filled later by
    /// AnimDef.FromLib scene binding or created lazily by SoundNode and CommonExt.
    /// </summary>
    [Serializable]
    public class NamePtr
    {
        public string name;
        public int pointer;
        public ZNode node;
        /// <summary>
        /// Returns null for null input, otherwise one entry per library pointer in the same order,
        /// all with node unset.
        /// </summary>
        public static NamePtr[] FromLib(List<Mech3DotNet.Types.Anim.NamePtr> data)
        {
            if (data == null)
                return null;
            var array = new NamePtr[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                array[i] = new NamePtr { name = data[i].name };
            }
            return array;
        }
    }

    public class NamePtrFlags
    {
        public string name;
        public int pointer;
        public int flags;
    }


    /// <summary>
    /// Prerequisite naming another animation; cachedPrereq is filled by Recache once worldAnimation
    /// exists and stays null when the name is unknown.
    /// </summary>
    public class ActivationPrereq
    {
        public string animation;
        public AnimDef topParent;
        public AnimDef cachedPrereq;


        /// <summary>
        /// Animation, Object and Parent variants all reduce to a single name. Any other variant is
        /// skipped with continue, which leaves that array slot null. Every created prerequisite is
        /// queued for Recache.
        /// </summary>
        public static ActivationPrereq[] FromLib(List<Mech3DotNet.Types.Anim.ActivationPrereq> data)
        {
            if (data == null)
                return null;

            var array = new ActivationPrereq[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                var dat = data[i];
                string preName;
                switch (dat.Variant)
                {
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Animation:
                        preName = dat.AsAnimation().name;
                        break;
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Object:
                        preName = dat.AsObject().name;
                        break;
                    case Mech3DotNet.Types.Anim.ActivationPrereq.Variants.Parent:
                        preName = dat.AsParent().name;
                        break;
                    default:
                        continue;
                }
                var xx = new ActivationPrereq()
                {
                    animation = preName
                };
                Main.reader.fineTuneCallAnimEvents.AddLast(xx);
                array[i] = xx;
            }

            return array;
        }
        /// <summary>
        /// TryGetValue writes null when the name is missing, and prereqReady treats that as
        /// satisfied.
        /// </summary>
        public void Recache()
        {
            if (animation != null)
                Main.reader.world.worldAnimation.TryGetValue(animation, out cachedPrereq);
        }
    }

    /// <summary>
    /// One sequence of events. rootEvent is the head of a chain whose links are FlowToNextEvent
    /// delegates; currentEventExecution marks the running event, and executing keeps StartRoot from
    /// restarting a sequence that is still running.
    /// </summary>
    [Serializable]
    public class SeqDef // will map to ANIM_SEQUENCE_DEF
    {
        /// <summary>
        /// Dictionary key in AnimDef.sequences; "RESET_SEQUENCE" for the reset sequence.
        /// </summary>
        public string name;
        /// <summary>
        /// Compared with the requested activation in Start; InvalidateAnimation sets it to Invalid,
        /// which no Start call in this code requests.
        /// </summary>
        public SeqActivation activation;
        // This owner variable is set within the class, it shouldn't be parsed in. Just add the {get;set;} after the variable name.
        public AnimDef owner { get; set; }
        /// <summary>
        /// First event converted for the sequence; StartRoot and loop events jump back to it.
        /// </summary>
        public Event rootEvent;
        public int pointer;
        /// <summary>
        /// Static count shared by every sequence: incremented when IfElifEndif_Core begins and
        /// decremented when it reaches its end.
        /// </summary>
        public static int nightmaresRunning; //used to prevent timing issue bug which happens when 2 IfElifEndif sequences are both running
        /// <summary>
        /// Set after the first IfElifEndif_Core run has built the branch dictionaries, so later
        /// runs reuse them instead of partitioning again.
        /// </summary>
        private bool listsPrepared;
        /// <summary>
        /// True while a conditional coroutine for this sequence is running; IfElifEndif_Start drops
        /// further requests until it clears.
        /// </summary>
        private bool ifElifNightmareExecuting;
        /// <summary>
        /// Raised by Stop and consumed by the next Execute call, which then returns true without
        /// running the current event.
        /// </summary>
        private bool _forceStop;
        /// <summary>
        /// Seconds accumulated by Execute since CurrentEventStart last reset it; Animation and
        /// Sequence start offsets compare against it.
        /// </summary>
        public float sequenceEllapsedTime;
        /// <summary>
        /// Countdown used by Event start offsets, seeded from start.duration when the event becomes
        /// current.
        /// </summary>
        float currentEventStartOffset;
        /// <summary>
        /// Countdown of the current event's runtime; when Execute brings it to zero the event's
        /// flow delegates run.
        /// </summary>
        float currentEventTime;
        Event _currentEventExecution;
        bool executing;
        /// <summary>
        /// Switching to a different event reloads both countdowns: currentEventTime from
        /// data.runtime and currentEventStartOffset from start.duration, or 0 without a start.
        /// Example: an ObjectMotionFromTo with run_time 2 and an Event offset of 0.5 gives 2 and
        /// 0.5. Assigning null clears both.
        /// </summary>
        public Event currentEventExecution
        {
            get { return _currentEventExecution; }
            set
            {
                if (value != _currentEventExecution)
                {
                    if (value != null)
                    {
                        currentEventTime = value.data.runtime;
                        if (value.start != null)
                        {
                            currentEventStartOffset = value.start.duration;
                        }
                        else
                        {
                            currentEventStartOffset = 0;
                        }
                    }
                    else
                    {
                        currentEventTime = 0;
                        currentEventStartOffset = 0;
                    }
                }
                else
                {
                    // Assigning the event that is already current zeroes both countdowns, so the
                    // next Execute passes an Event offset at once and finishes the event in that
                    // same call.
                    currentEventStartOffset = 0;
                    currentEventTime = 0;
                    _currentEventExecution = null;
                }
                _currentEventExecution = value;
            }
        }

        /// <summary>
        /// Builds the reset sequence from the library reset state with the fixed name
        /// "RESET_SEQUENCE" and Initial activation, using the same chaining rules as the
        /// named-sequence overload.
        /// </summary>
        public static SeqDef FromLib(ResetState data, AnimDef owner)
        {
            if (data == null)
                return null;
            var sq = new SeqDef();
            sq.owner = owner;
            sq.name = "RESET_SEQUENCE";
            sq.activation = SeqActivation.Initial;
            // lastNev is the previously converted event, used as the source of the next chain
            // link; lastList is the nestedEvents of an open If block, or null when no block is
            // open.
            Event lastNev = null;
            List<Event> lastList = null;
            foreach (var e in data.events)
            {
                var newEvent = new Event();
                newEvent.owner = sq;
                // owner is assigned before EventData.FromLib because event factories walk
                // data.ownerEvent.owner.owner to reach the AnimDef's node lists.
                newEvent.data = Event.EventData.FromLib(e.data, newEvent);
                if (e.start != null)
                {
                    newEvent.start = Event.StartOffsetVar.FromLib(e.start);
                }
                // An If event opens a block: later events, up to and including its Endif, are
                // collected into nestedEvents, and its own flow delegate starts the conditional
                // coroutine instead of moving to a next event.
                if (newEvent.data.IfC != null)
                {
                    if (newEvent.nestedEvents == null)
                    {
                        newEvent.nestedEvents = new List<Event>();
                    }
                    lastList = newEvent.nestedEvents;
                    // The delegate is only attached when none exists, so an If event has exactly
                    // this one handler at this point.
                    if (newEvent.FlowToNextEvent == null)
                    {
                        newEvent.FlowToNextEvent += delegate ()
                        {
                            sq.IfElifEndif_Start(newEvent);
                        };
                    }
                }
                else if (newEvent.data.endifC != null)
                {
                    if (lastList != null)
                    {
                        lastList.Add(newEvent);
                    }
                    lastList = null;
                }
                else
                {
                    if (lastList != null)
                    {
                        lastList.Add(newEvent);
                    }
                }

                if (sq.rootEvent == null)
                {
                    sq.rootEvent = newEvent;
                }
                else
                {
                    // Links are only added while no block is open: events inside an If block are
                    // run by the conditional coroutine rather than through this chain.
                    if (lastNev != null && lastList == null)
                    {
                        lastNev.FlowToNextEvent += delegate ()
                        {
                            // The guard keeps a repeated invocation from restarting an event that
                            // is already current; otherwise the next event becomes current and
                            // CurrentEventStart launches it.
                            if (sq.currentEventExecution != newEvent)
                            {
                                sq.currentEventExecution = newEvent;
                                sq.CurrentEventStart();
                            }
                        };
                    }
                }

                // When a loop event finishes with loop_count below maxLoopCount, this delegate
                // increments loop_count and points currentEventExecution back at rootEvent without
                // calling CurrentEventStart. Example: maxLoopCount 2 jumps back on the first two
                // finishes and not on the third.
                if (newEvent.data.loop != null)
                {
                    newEvent.FlowToNextEvent += delegate ()
                    {
                        if (newEvent.data.loop.loop_count < newEvent.data.loop.maxLoopCount && sq.currentEventExecution != sq.rootEvent)
                        {
                            newEvent.data.loop.loop_count++;
                            sq.currentEventExecution = sq.rootEvent;
                        }
                    };
                }

                lastNev = newEvent;
            }

            return sq;
        }

        // This does all the heavy lifting to compile the event list in proper order (prerequisites and post parent execution)
        public static SeqDef FromLib(Mech3DotNet.Types.Anim.SeqDef data, AnimDef owner)
        {
            // Same conversion as the reset overload, but with the library sequence's name and
            // converted activation.
            if (data == null)
                return null;

            var sq = new SeqDef();
            sq.owner = owner;
            sq.name = data.name;
            sq.activation = Conversions.ToUnity(data.activation);
            Event lastNev = null;
            List<Event> lastList = null;
            foreach (var e in data.events)
            {
                var newEvent = new Event();
                newEvent.owner = sq;
                // Event data is built after owner is set, for the same reason as in the reset
                // overload.
                newEvent.data = Event.EventData.FromLib(e.data, newEvent);
                if (e.start != null)
                {
                    newEvent.start = Event.StartOffsetVar.FromLib(e.start);
                }
                // Opens an If block exactly as in the reset overload.
                if (newEvent.data.IfC != null)
                {
                    if (newEvent.nestedEvents == null)
                    {
                        newEvent.nestedEvents = new List<Event>();
                    }
                    lastList = newEvent.nestedEvents;
                    if (newEvent.FlowToNextEvent == null)
                    {
                        newEvent.FlowToNextEvent += delegate ()
                        {
                            sq.IfElifEndif_Start(newEvent);
                        };
                    }
                }
                else if (newEvent.data.endifC != null)
                {
                    if (lastList != null)
                    {
                        lastList.Add(newEvent);
                    }
                    lastList = null;
                }
                else
                {
                    if (lastList != null)
                    {
                        lastList.Add(newEvent);
                    }
                }

                if (sq.rootEvent == null)
                {
                    sq.rootEvent = newEvent;
                }
                else
                {
                    // Chain link, added only while no If block is open.
                    if (lastNev != null && lastList == null)
                    {
                        lastNev.FlowToNextEvent += delegate ()
                        {
                            if (sq.currentEventExecution != newEvent)
                            {
                                sq.currentEventExecution = newEvent;
                                sq.CurrentEventStart();
                            }
                        };
                    }
                }

                // Loop-back delegate with the same count rule as in the reset overload.
                if (newEvent.data.loop != null)
                {
                    newEvent.FlowToNextEvent += delegate ()
                    {
                        if (newEvent.data.loop.loop_count < newEvent.data.loop.maxLoopCount && sq.currentEventExecution != sq.rootEvent)
                        {
                            newEvent.data.loop.loop_count++;
                            sq.currentEventExecution = sq.rootEvent;
                        }
                    };
                }

                lastNev = newEvent;
            }

            return sq;
        }

        /// <summary>
        /// Runs the conditional block as a coroutine hosted by Main.reader; a request made while
        /// this sequence already has one running is dropped, not queued.
        /// </summary>
        internal void IfElifEndif_Start(Event onNev)
        {

            if (!ifElifNightmareExecuting)
                Main.reader.StartCoroutine(IfElifEndif_Core(onNev));
        }
        /// <summary>
        /// Appends nestedEvent to the list kept for flowManager, creating the list on first use.
        /// Example: two plain events after an Else marker give elses[elseEvent] = [e1, e2].
        /// </summary>
        static void Nest(Dictionary<Event, List<Event>> branch, Event flowManager, Event nestedEvent)
        {
            List<Event> nest = null;
            if (!branch.TryGetValue(flowManager, out nest))
            {
                nest = new List<Event>();
                branch.Add(flowManager, nest);
            }
            nest.Add(nestedEvent);
        }
        /// <summary>
        /// Runs one If block. The first run partitions nestedEvents into branches keyed by the
        /// marker event that opened them; each run then evaluates the If condition, otherwise the
        /// Elseif conditions, otherwise the Else branch, and runs the chosen branch events one at a
        /// time before executing the Endif.
        /// </summary>
        internal IEnumerator IfElifEndif_Core(Event nev)
        {
            ifElifNightmareExecuting = true;
            nightmaresRunning++;
            Event _end = null;
            if (nev.data.IfC != null)
            {
                if (!listsPrepared)
                {

                    if (nev.ifs == null)
                        nev.ifs = new Dictionary<Event, List<Event>>();
                    if (nev.elses == null)
                        nev.elses = new Dictionary<Event, List<Event>>();
                    if (nev.elifs == null)
                        nev.elifs = new Dictionary<Event, List<Event>>();

                    // Plain events before any Elseif or Else belong to the If branch, keyed by the
                    // If event itself.
                    var curBranch = nev.ifs;
                    var curParent = nev;
                    foreach (var nested in nev.nestedEvents)
                    {
                        if (!nested.isConditional)
                        {
                            // normal event

                            if (curBranch != null)
                            {
                                Nest(curBranch, curParent, nested);
                            }
                        }
                        else if (nested.data.elseC != null)
                        {
                            curBranch = nev.elses;
                            curParent = nested;
                        }
                        else if (nested.data.elifC != null)
                        {
                            curBranch = nev.elifs;
                            curParent = nested;
                        }
                        // endif
                        else
                        {
                            // After the Endif no later event is collected, and the Endif is
                            // remembered so it can run once the chosen branch has finished.
                            curBranch = null;
                            _end = nested;
                        }
                    }
                    listsPrepared = true;
                }
                // FlowCheck is evaluated fresh on every run, so random or range conditions may
                // pick a different branch each time.
                if (nev.data.IfC.FlowCheck())
                {
                    foreach (var seq in nev.ifs.Values)
                    {
                        foreach (var nestedEvent in seq)
                        {
                            // Each branch event runs to completion through NestedEventExecution
                            // before the next one starts.
                            yield return NestedEventExecution(nestedEvent);
                        }
                    }
                }
                else
                {
                    bool activated = false;


                    // Elseif conditions are tried in dictionary enumeration order and the first
                    // one that passes is the only branch run.
                    foreach (var nevPair in nev.elifs)
                    {
                        var nevC = nevPair.Key;
                        if (nevC.data.elifC.ifC.FlowCheck())
                        {
                            foreach (Event nest in nevPair.Value)
                            {
                                yield return NestedEventExecution(nest);
                            }
                            activated = true;
                            break;
                        }
                    }

                    // The Else branch runs only when the If condition and every Elseif condition
                    // failed.
                    if (!activated)
                    {
                        if (nev.elses != null)
                        {
                            foreach (var finalLines in nev.elses.Values)
                            {
                                foreach (var final in finalLines)
                                {
                                    yield return NestedEventExecution(final);
                                }
                            }
                        }
                    }
                }

                if (_end != null)
                {
                    // Waits until the end of the frame, then makes the Endif current and executes
                    // its data, so Execute sees the Endif as the running event.
                    yield return new WaitForEndOfFrame();
                    currentEventExecution = _end;
                    currentEventExecution.ExecuteEventData();
                }
            }
            else
            {
                // Reached only when the event passed in is not an If; a running sequence is marked
                // idle with that event as current.
                if (executing)
                {
                    executing = false;
                    currentEventExecution = nev;
                }
            }
            nightmaresRunning--;


            // Cleared last, so a new request from IfElifEndif_Start is accepted only after the
            // whole block has finished.
            ifElifNightmareExecuting = false;
        }

        /// <summary>
        /// Zero-runtime events execute once and yield a single frame. Events with runtime execute
        /// every frame until that many seconds of deltaTime have passed. Example: runtime 0.5 at
        /// 0.1 s frames executes five times (remaining 0.4, 0.3, 0.2, 0.1, 0) and breaks after the
        /// fifth. An ObjectMotion without runtime has PositiveInfinity and never leaves the loop.
        /// </summary>
        private IEnumerator NestedEventExecution(Event e)
        {
            if (e.data.runtime <= 0)
            {
                currentEventExecution = e;
                e.ExecuteEventData();

                yield return null;
            }
            else
            {
                float elapsed = e.data.runtime;
                while (true)
                {
                    currentEventExecution = e;
                    e.ExecuteEventData();
                    elapsed = Mathf.MoveTowards(elapsed, 0, Time.deltaTime);
                    if (elapsed <= 0)
                        break;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Starts from the root only when actType equals this sequence's activation, so sequences
        /// set to Invalid are skipped by callers passing Initial or OnCall.
        /// </summary>
        public void Start(SeqActivation actType = SeqActivation.Initial)
        {
            if (activation == actType)
            {
                StartRoot();
            }
        }

        /// <summary>
        /// Does nothing without a root event or an owner. Any sequence except reset_sequence marks
        /// its owner as having run, even when already executing; only an idle sequence is restarted
        /// from rootEvent.
        /// </summary>
        public void StartRoot()
        {
            if (rootEvent != null)
            {
                if (owner == null)
                    return;
                if (owner.reset_sequence != this)
                {
                    if (!owner.ranAtLeastOnce)
                        owner.ranAtLeastOnce = true;
                }
                if (!executing)
                {
                    executing = true;
                    currentEventExecution = rootEvent;
                    CurrentEventStart();
                }
            }
        }

        /// <summary>
        /// If events go straight to their flow delegate, which starts the conditional coroutine;
        /// every other event starts Main.reader.EventExecution for this sequence. The elapsed time
        /// is reset so Animation and Sequence offsets count from this event.
        /// </summary>
        internal void CurrentEventStart()
        {
            if (currentEventExecution.data.IfC != null)
            {
                if (currentEventExecution.FlowToNextEvent != null)
                {
                    currentEventExecution.FlowToNextEvent();
                }
            }
            else
            {
                Main.reader.StartCoroutine(Main.reader.EventExecution(this));
            }
            sequenceEllapsedTime = 0;
        }

        /// <summary>
        /// Advances the current event by one frame. Returns false during world loading, while a
        /// start offset is still pending, or while the event is still running; returns true when a
        /// stop was requested, when there is no current event, or when the current event finished
        /// this frame.
        /// </summary>
        public bool Execute()
        {
            // While a world is loading nothing advances, not even the elapsed timer.
            if (Main.loadingWorld)
                return false;
            // Handle current event & flow for this animDef..
            var endReached = true;
            if (_forceStop)
            {
                _forceStop = false;
                return true;
            }
            sequenceEllapsedTime += Time.deltaTime;
            if (currentEventExecution != null)
            {
                var continueExecution = false;
                if (currentEventExecution.start != null)
                {
                    // Animation and Sequence offsets both wait until the sequence's elapsed time
                    // reaches duration; Event offsets count down from when the event became
                    // current. Example: Sequence offset 1.5 waits until sequenceEllapsedTime
                    // reaches 1.5 s. A startOffset matching no case leaves the event waiting.
                    switch (currentEventExecution.start.startOffset)
                    {
                        case Event.StartOffset.Animation:
                        case Event.StartOffset.Sequence:
                            continueExecution = sequenceEllapsedTime >= currentEventExecution.start.duration;
                            break;
                        case Event.StartOffset.Event:
                            currentEventStartOffset = Mathf.MoveTowards(currentEventStartOffset, 0, Time.deltaTime);
                            continueExecution = currentEventStartOffset <= 0;
                            break;
                    }
                    if (!continueExecution)
                    {
                        endReached = false;
                    }
                }
                else
                {
                    continueExecution = true;
                }
                if (continueExecution)
                {
                    endReached = false;
                    // The event's data runs on every frame of its runtime, including the frame on
                    // which the countdown reaches zero.
                    currentEventTime = Mathf.MoveTowards(currentEventTime, 0, Time.deltaTime);
                    currentEventExecution.ExecuteEventData();
                    if (currentEventTime <= 0)
                    {
                        // If no flow delegate replaced the current event, the chain has ended and
                        // the sequence becomes idle; a loop or next-event delegate leaves
                        // executing set.
                        var currentExecutionCache = currentEventExecution;
                        if (currentEventExecution.FlowToNextEvent != null)
                        {
                            currentEventExecution.FlowToNextEvent();
                        }
                        if (currentEventExecution == currentExecutionCache)
                        {
                            executing = false;
                        }
                        return true;
                    }
                }
            }

            return endReached;
        }

        /// <summary>
        /// Only raises the flag; the stop takes effect on the next Execute call.
        /// </summary>
        public void Stop()
        {
            _forceStop = true;
        }
    }

    /// <summary>
    /// Parameters of a CallAnimation event: atNode and TargetNode name nodes of the calling
    /// definition.
    /// </summary>
    public class Parameters
    {
        public AtNode atNode;
        public WithNode withNode;
        public AtNode TargetNode;


        /// <summary>
        /// Node reference resolved by name against the calling definition's node pointers.
        /// </summary>
        public class AtNode
        {
            public AnimDef parentAnimDef;
            public NamePtr ptr;
            string _name;
            /// <summary>
            /// An empty string clears ptr. Any other new name searches parentAnimDef.nodes,
            /// comparing against the bound scene node's name (p.node.name), not the pointer's own
            /// name, so unbound pointers never match; with no match the previous ptr stays.
            /// Assigning the current value does nothing.
            /// </summary>
            public string name
            {
                get { return _name; }
                set
                {
                    if (value != _name)
                    {
                        if (value == "")
                        {
                            ptr = null;
                        }
                        else
                        {
                            if (parentAnimDef != null)
                            {
                                if (parentAnimDef.nodes != null)
                                {
                                    foreach (var p in parentAnimDef.nodes)
                                    {
                                        if (p.node != null)
                                        {
                                            if (p.node.name == value)
                                            {
                                                ptr = p;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    _name = value;
                }
            }
            /// <summary>
            /// Offset added to the pointed node's world position by Sound, SoundNode and
            /// LightState.
            /// </summary>
            public Vector3 translation;
            public Vector3 vecB;
            
            public AtNode(AnimDef parent)
            {
                parentAnimDef = parent;
            }
        }
        public class WithNode
        {
            public string str;
            public Vector3 vecA;
        }
    }

    /// <summary>
    /// One step of a sequence. data normally has a single action populated by EventData.FromLib,
    /// start is an optional start offset, and the internal fields carry the chain link and, for If
    /// events, the block's contents.
    /// </summary>
    [Serializable]
    public class Event  // will map to ANIM_EVENT
    {
        public AnimDef.SeqDef owner { get; set; }
        /// <summary>
        /// True for If, Elseif, Else and Endif markers; IfElifEndif_Core uses it to separate
        /// markers from branch contents.
        /// </summary>
        public bool isConditional { get { return data.IfC != null || data.elifC != null || data.elseC != null || data.endifC != null; } }
        public EventData data;
        public StartOffsetVar start;

        /// <summary>
        /// Multicast delegate attached by SeqDef.FromLib: it moves to the next event, loops back to
        /// the root, or launches an If block. Execute invokes it when the event finishes, and
        /// CurrentEventStart invokes it immediately for If events.
        /// </summary>
        internal UnityAction FlowToNextEvent;
        /// <summary>
        /// Only set on If events: every event after the If up to and including its Endif, in source
        /// order.
        /// </summary>
        internal List<Event> nestedEvents;
        /// <summary>
        /// Branch tables built by IfElifEndif_Core, keyed by the marker event that opened each
        /// branch.
        /// </summary>
        internal Dictionary<Event, List<Event>> ifs;
        internal Dictionary<Event, List<Event>> elifs;
        internal Dictionary<Event, List<Event>> elses;

        /// <summary>
        /// Calls Execute on every populated action. Because it runs each frame during an event's
        /// runtime, state actions reapply the same values every frame while motion actions keep
        /// integrating. Markers and actions without an Execute method do nothing here.
        /// </summary>
        public void ExecuteEventData()
        {
            if (data.object_active_state != null)
                data.object_active_state.Execute();
            if (data.object_scale_state != null)
                data.object_scale_state.Execute();
            if (data.object_translate_state != null)
                data.object_translate_state.Execute();
            if (data.call_animation != null)
                data.call_animation.Execute();
            if (data.stopAnimation != null)
                data.stopAnimation.Execute();
            if (data.invalidateAnimation != null)
                data.invalidateAnimation.Execute();
            if (data.callSequence != null)
                data.callSequence.Execute();
            if (data.stopSequence != null)
                data.stopSequence.Execute();
            if (data.resetAnimation != null)
                data.resetAnimation.Execute();
            if (data.fog_state != null)
                data.fog_state.Execute();
            if (data.object_motion != null)
                data.object_motion.Execute();
            if (data.object_motion_from_to != null)
                data.object_motion_from_to.Execute();
            if (data.object_add_child != null)
                data.object_add_child.Execute();
            if (data.sound != null)
                data.sound.Execute();
            if (data.sound_node != null)
                data.sound_node.Execute();
            if (data.loop != null)
                data.loop.Execute();
            if (data.object_opacity_state != null)
                data.object_opacity_state.Execute();
            if (data.object_opacity_from_to != null)
                data.object_opacity_from_to.Execute();
            if (data.light_state != null)
                data.light_state.Execute();
        }


        /// <summary>
        /// Animation and Sequence are both measured against the sequence's elapsed time in
        /// SeqDef.Execute; Event counts down from the moment the event became current.
        /// </summary>
        public enum StartOffset
        {
            Animation = 1,
            Sequence,
            Event
        }

        /// <summary>
        /// Start offset of an event: which clock to use and how many seconds to wait.
        /// </summary>
        public class StartOffsetVar
        {
            public StartOffset startOffset;
            public float duration;


            /// <summary>
            /// Returns null for a missing start. An unknown offset logs an error and leaves
            /// startOffset at its default 0, which matches no case in SeqDef.Execute, so such an
            /// event never passes its start gate.
            /// </summary>
            public static StartOffsetVar FromLib(EventStart? data)
            {
                StartOffsetVar fin = null;

                if (data != null)
                {
                    fin = new StartOffsetVar();
                    var dta = (EventStart)data;
                    switch (dta.offset)
                    {
                        case Mech3DotNet.Types.Anim.Events.StartOffset.Animation:
                            fin.startOffset = AnimDef.Event.StartOffset.Animation;
                            break;
                        case Mech3DotNet.Types.Anim.Events.StartOffset.Event:
                            fin.startOffset = AnimDef.Event.StartOffset.Event;
                            break;
                        case Mech3DotNet.Types.Anim.Events.StartOffset.Sequence:
                            fin.startOffset = AnimDef.Event.StartOffset.Sequence;
                            break;
                        default:
                            Debug.LogError("that's...weird");
                            break;
                    }
                    fin.duration = dta.time;
                }

                return fin;
            }
        }


        /// <summary>
        /// Holds the action of one event as typed fields; EventData.FromLib fills exactly one of
        /// them, or none for variants it has no case for.
        /// </summary>
        [Serializable]
        public class EventData
        {
            public Sound sound;
            public SoundNode sound_node;
            public LightState light_state;
            public ObjectActiveState object_active_state;
            public ObjectTranslateState object_translate_state;
            public ObjectScaleState object_scale_state;
            public ObjectRotateState object_rotate_state;
            public ObjectMotion object_motion;
            public ObjectMotionFromTo object_motion_from_to;
            public ObjectMotionSIScript object_motion_si_script;
            public ObjectOpacityState object_opacity_state;
            public ObjectOpacityFromTo object_opacity_from_to;
            public ObjectAddChild object_add_child;
            public ObjectConnector object_connector;
            public CallObjectConnector call_object_connector;
            public CallSequence callSequence;
            public StopSequence stopSequence;
            public CallAnimation call_animation;
            public StopAnimation stopAnimation;
            public ResetAnimation resetAnimation;
            public InvalidateAnimation invalidateAnimation;
            public FogState fog_state;
            public Loop loop;


            /// <summary>
            /// Conditional markers: IfC carries the condition for an If, elifC wraps the condition
            /// of an Elseif, while Else and Endif carry no data.
            /// </summary>
            public If IfC;
            public If.Else elseC;
            public If.Elseif elifC;
            public Endif endifC;

            /// <summary>
            /// Back pointer used by CommonExt and FogState to walk EventData to Event to SeqDef to
            /// AnimDef.
            /// </summary>
            public Event ownerEvent { get; set; }

            #region RUNTIME
            /// <summary>
            /// Only from-to motion, from-to opacity and free motion events have a duration; all
            /// other events report 0 and finish on the first frame they run.
            /// </summary>
            public float runtime
            {
                get
                {
                    if (object_motion_from_to != null)
                    {
                        return object_motion_from_to.run_time;
                    }
                    else if (object_opacity_from_to != null)
                    {
                        return object_opacity_from_to.runtime;
                    }
                    else if (object_motion != null)
                    {
                        return object_motion.runtime;
                    }
                    return 0;
                }
            }
            #endregion
            // Factory for event conversion
            public static EventData FromLib(Mech3DotNet.Types.Anim.Events.EventData data, Event owner)
            {
                // ownerEvent is assigned before any sub-factory runs because those factories reach
                // topParent through it. Variants without a case here leave every field null and
                // become events that do nothing.
                if (data == null)
                    return null;

                var eventData = new EventData();
                eventData.ownerEvent = owner;
                switch (data.Variant)
                {
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Sound:
                        eventData.sound = Sound.FromLib(data.AsSound(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.SoundNode:
                        eventData.sound_node = SoundNode.FromLib(data.AsSoundNode(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.LightState:
                        eventData.light_state = LightState.FromLib(data.AsLightState(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectActiveState:
                        eventData.object_active_state = ObjectActiveState.FromLib(data.AsObjectActiveState(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectTranslateState:
                        eventData.object_translate_state = ObjectTranslateState.FromLib(data.AsObjectTranslateState(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectScaleState:
                        eventData.object_scale_state = ObjectScaleState.FromLib(data.AsObjectScaleState(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotion:
                        eventData.object_motion = ObjectMotion.FromLib(data.AsObjectMotion(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectMotionFromTo:
                        eventData.object_motion_from_to = ObjectMotionFromTo.FromLib(data.AsObjectMotionFromTo(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityState:
                        eventData.object_opacity_state = ObjectOpacityState.FromLib(data.AsObjectOpacityState(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectOpacityFromTo:
                        eventData.object_opacity_from_to = ObjectOpacityFromTo.FromLib(data.AsObjectOpacityFromTo(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ObjectAddChild:
                        eventData.object_add_child = ObjectAddChild.FromLib(data.AsObjectAddChild(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallSequence:
                        eventData.callSequence = CallSequence.FromLib(data.AsCallSequence(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopSequence:
                        eventData.stopSequence = StopSequence.FromLib(data.AsStopSequence(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.CallAnimation:
                        eventData.call_animation = CallAnimation.FromLib(data.AsCallAnimation(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.StopAnimation:
                        eventData.stopAnimation = StopAnimation.FromLib(data.AsStopAnimation(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ResetAnimation:
                        eventData.resetAnimation = ResetAnimation.FromLib(data.AsResetAnimation(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.InvalidateAnimation:
                        eventData.invalidateAnimation = InvalidateAnimation.FromLib(data.AsInvalidateAnimation(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.FogState:
                        eventData.fog_state = FogState.FromLib(data.AsFogState(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Loop:
                        eventData.loop = Loop.FromLib(data.AsLoop(), eventData);
                        break;


                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.If:
                        eventData.IfC = If.FromLib(data.AsIf(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Else:
                        // Else and Endif are plain markers; their position in nestedEvents is what
                        // defines the branches.
                        eventData.elseC = new If.Else();
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.ElseIf:

                        eventData.elifC = If.Elseif.FromLib(data.AsElif(), eventData);
                        break;
                    case Mech3DotNet.Types.Anim.Events.EventData.Variants.Endif:
                        eventData.endifC = new Endif();
                        break;



                    default:
                        break;
                }



                return eventData;
            }
            // Simple class representing ANIM_CALL_OBJECT_CONNECTOR
            public class CallObjectConnector
            {
                /// <summary>
                /// Plain data copy of a call-object-connector event; it has no Execute, so it never
                /// acts at runtime.
                /// </summary>
                public string node;
                public string from_node;
                public string to_node;
                public Vector3 to_pos;

                public static CallObjectConnector FromLib(Mech3DotNet.Types.Anim.Events.CallObjectConnector data, Event.EventData owner)
                {
                    return new CallObjectConnector
                    {
                        node = data.node,
                        from_node = data.fromNode,
                        to_node = data.toNode,
                        to_pos = Conversions.ToUnity(data.toPos),
                    };
                }
            }

            // Simple class representing ANIM_CALL_SOUND
            public class Sound
            {
                /// <summary>
                /// One-shot positional sound. FromLib resolves the clip name, and Execute plays it
                /// at the resolved position with the volume from quickSettings.
                /// </summary>
                public CommonExt common;


                /// <summary>
                /// Loaded clip wrapper; stays null when no sound definition names this event, and
                /// Execute then does nothing.
                /// </summary>
                public ZSound cached;
                public Parameters.AtNode at_node;

                public static Sound FromLib(Mech3DotNet.Types.Anim.Events.Sound data, Event.EventData owner)
                {
                    var sd = new Sound();
                    sd.common = new CommonExt(sd, owner);
                    // The at-node is resolved before common.name is set; it uses only
                    // topParent.nodes and the library node name.
                    sd.at_node = sd.common.AtNodeNoTransform(data.atNode);
                    sd.common.name = data.name;

                    // preload the audio tracking
                    string soundName = null;
                    // Searches the current world's set first and falls back to the common set; the
                    // first row whose first column equals the event name supplies the file, minus
                    // directory and extension. Example: a second column of "sounds/boom.wav"
                    // yields "boom".
                    foreach (JSONNode root in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/" + Main.reader.cWorld))
                    {
                        if (root[0] == sd.common.name)
                        {
                            soundName = Path.GetFileNameWithoutExtension((string)root[1]);
                            break;
                        }
                    }
                    // do common now
                    if (soundName == null)
                    {
                        foreach (JSONNode root in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/common"))
                        {
                            if (root[0] == sd.common.name)
                            {
                                soundName = Path.GetFileNameWithoutExtension((string)root[1]);
                                break;
                            }
                        }
                    }
                    if (soundName != null)
                    {
                        sd.cached = ZSound.FromFile(soundName);
                    }

                    return sd;
                }
                public void Execute()
                {
                    if (cached != null)
                    {
                        // Position is the pointed node's world position plus at_node.translation;
                        // if the pointer cannot be followed to a Unity object, the event's own
                        // node position is used instead, and with neither the world origin plus
                        // the translation.
                        bool validPosition = false;
                        Vector3 worldPosition = Vector3.zero;
                        Vector3 tfromVec3 = Vector3.zero;
                        if (at_node != null)
                        {
                            if (at_node.ptr != null)
                            {
                                if (at_node.ptr.node != null)
                                {
                                    if (at_node.ptr.node.unityOb != null)
                                    {
                                        worldPosition = at_node.ptr.node.unityOb.transform.position;
                                        validPosition = true;
                                    }
                                }
                            }
                            tfromVec3 = at_node.translation;
                        }

                        if (!validPosition)
                        {
                            if (common.actualNode != null)
                            {
                                worldPosition = common.actualNode.transform.position;
                            }
                        }
                        Vector3 mainPosition = worldPosition + tfromVec3;
                        for (int i = 0; i < 10; i++)
                        {
                            AudioSource.PlayClipAtPoint(cached.clip, mainPosition, Main.reader.quickSettings.soundVolume);
                        }
                    }
                }
            }
            /// <summary>
            /// Looping-capable sound attached to its own node: FromLib prepares an AudioSource on
            /// the node, and Execute moves the node and plays the clip from it.
            /// </summary>
            public class SoundNode
            {
                public CommonExt common;
                public bool active_state;
                public Parameters.AtNode at_node;
                public ZSound cached;

                public AudioSource aSource;

                public static SoundNode FromLib(Mech3DotNet.Types.Anim.Events.SoundNode data, Event.EventData owner)
                {
                    var sd = new SoundNode();
                    sd.common = new CommonExt(sd, owner);

                    sd.at_node = sd.common.AtNodeNoTransform(data.atNode);
                    sd.common.name = data.name;

                    // Every pointer named like the sound that has no bound node gets an empty
                    // ZNode and GameObject, parented under world node 0 and carrying ZNodeInstance
                    // and ZAnimDefRefNode, so actualNode can resolve it right after.
                    foreach (var nptrs in sd.common.topParent.nodes)
                    {
                        if (nptrs.name == sd.common.name)
                        {
                            if (nptrs.node == null)
                            {
                                var et = new ZEmpty();
                                et.name = nptrs.name;
                                et.parent = -1;
                                var zn = new ZNode();
                                zn.abstractNodeType = ZNode.NodeType.Empty;
                                zn.obj = et;
                                zn.name = nptrs.name;
                                zn.unityOb = new GameObject(zn.name);
                                var inst = zn.unityOb.AddComponent<ZNodeInstance>();
                                inst.zNode = zn;
                                var refNode = zn.unityOb.AddComponent<ZAnimDefRefNode>();
                                refNode.parentAnimDef = sd.common.topParent;
                                nptrs.node = zn;
                                zn.unityOb.transform.SetParent(Main.reader.world.nodes[0].unityOb.transform);
                            }
                        }
                    }
                    if (sd.common.actualNode != null)
                    {
                        // spatialBlend 1 makes the AudioSource fully 3D, so its volume follows the
                        // node's position.
                        sd.aSource = sd.common.actualNode.AddComponent<AudioSource>();
                        sd.aSource.spatialBlend = 1f;

                    }
                    string soundName = null;
                    bool looped = false;
                    // The world set is searched first, then the common set. Only a match found in
                    // the common set is scanned for a "LOOPED" column, so a match in the world set
                    // leaves looped false.
                    foreach (JSONNode root in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/" + Main.reader.cWorld))
                    {
                        if (root[0] == sd.common.name)
                        {
                            soundName = Path.GetFileNameWithoutExtension((string)root[1]);
                            break;
                        }
                    }
                    // do common now
                    if (soundName == null)
                    {
                        foreach (JSONNode root in ZMechDFN.ZRDnode(Main.reader.mainReaderSoundDefs[0], "SETS/common"))
                        {
                            if (root[0] == sd.common.name)
                            {
                                soundName = Path.GetFileNameWithoutExtension((string)root[1]);
                                foreach (JSONNode qw in root)
                                {
                                    if (qw == "LOOPED")
                                    {
                                        looped = true;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    if (soundName != null)
                    {
                        sd.cached = ZSound.FromFile(soundName);
                        // The looped flag is kept on the clip wrapper and copied to the
                        // AudioSource on every Execute.
                        if (sd.cached != null)
                        {
                            sd.cached.looped = looped;
                        }
                    }


                    return sd;
                }
                public void Execute()
                {
                    if (cached != null)
                    {
                        bool validPosition = false;
                        Vector3 worldPosition = Vector3.zero;
                        Vector3 tfromVec3 = Vector3.zero;
                        if (at_node != null)
                        {
                            if (at_node.ptr != null)
                            {
                                if (at_node.ptr.node != null)
                                {
                                    worldPosition = at_node.ptr.node.unityOb.transform.position;
                                    validPosition = true;
                                }
                            }
                            tfromVec3 = at_node.translation;
                        }

                        // Falls back to the node's current position when the at-node pointer is
                        // not bound, then moves the node to that position plus translation.
                        if (!validPosition)
                        {
                            if (common.actualNode != null)
                            {
                                worldPosition = common.actualNode.transform.position;
                            }
                        }
                        if (common.actualNode != null)
                        {
                            common.actualNode.transform.position = (worldPosition + tfromVec3);
                            if (aSource != null)
                            {
                                // The clip is only reassigned when it differs; Play still restarts
                                // playback each time Execute runs.
                                if (aSource.clip != cached.clip)
                                {
                                    aSource.clip = cached.clip;
                                }

                                aSource.loop = cached.looped;
                                aSource.volume = Main.reader.quickSettings.soundVolume;
                                aSource.Play();
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Light toggle event. FromLib points its CommonExt at the definition's lights list,
            /// and Execute creates or updates a Unity Light on that node.
            /// </summary>
            public class LightState
            {
                public CommonExt common;
                public bool active_state;
                public bool directional;
                public bool saturated;
                public bool subdivide;
                public bool static_;
                public Parameters.AtNode at_node;
                public Vector2 range;
                public Color color;
                public float ambient;
                public float diffuse;

                public static LightState FromLib(Mech3DotNet.Types.Anim.Events.LightState data, Event.EventData owner)
                {
                    var sd = new LightState();
                    sd.common = new CommonExt(sd, owner);
                    // Lights mode must be set before AtNodeTransform, because that call reads
                    // actualNode, which caches the first object it resolves; in Lights mode
                    // resolving also creates a missing light node.
                    sd.common.onList = EventData.CommonExt.OnList.Lights;
                    sd.common.name = data.name;
                    // Resolves the at-node and, when it is bound, moves the light node to the
                    // node's position plus translation at load time.
                    sd.at_node = sd.common.AtNodeTransform(data.atNode);
                    sd.active_state = data.activeState;
                    // Each optional library field overrides the default only when present.
                    if (data.ambient != null)
                    {
                        sd.ambient = (float)data.ambient;
                    }
                    if (data.color != null)
                    {
                        sd.color = Conversions.ToUnity(data.color.Value);
                    }
                    if (data.directional != null)
                    {
                        sd.directional = (bool)data.directional;
                    }
                    if (data.directional != null)
                    {
                        sd.directional = (bool)data.directional;
                    }
                    if (data.range != null)
                    {
                        sd.range = Conversions.ToUnity(data.range.Value);
                    }
                    if (data.saturated != null)
                    {
                        sd.saturated = (bool)data.saturated;
                    }
                    if (data.static_ != null)
                    {
                        sd.static_ = (bool)data.static_;
                    }
                    if (data.subdivide != null)
                    {
                        sd.subdivide = (bool)data.subdivide;
                    }

                    return sd;
                }
                public void Execute()
                {
                    // Nothing happens when the light node cannot be resolved.
                    if (common.actualNode != null)
                    {
                        Light l = common.actualNode.GetComponent<Light>();
                        // A Light component is added on first use and reused afterwards.
                        if (l == null)
                        {
                            l = common.actualNode.AddComponent<Light>();
                        }
                        if (directional)
                        {
                            l.type = LightType.Directional;
                        }
                        else
                        {
                            l.type = LightType.Point;
                        }
                        l.color = color;
                        // Unity range is the second component of range multiplied by 8.
                        l.range = range.y * 8;
                        // The light follows its at-node every time the event runs, not just at
                        // load.
                        if(at_node != null && at_node.ptr != null && at_node.ptr.node != null)
                        {
                            common.actualNode.transform.position = (at_node.ptr.node.unityOb.transform.position + at_node.translation);
                        }

                        // active_state drives both the GameObject's active flag and the shadow
                        // mode: hard shadows when on, none when off.
                        common.actualNode.SetActive(active_state);


                        if (active_state)
                        {
                            l.shadows = LightShadows.Hard;
                        }
                        else
                        {
                            l.shadows = LightShadows.None;
                        }
                    }
                }

            }
            /// <summary>
            /// Free motion of a node integrated every frame: optional gravity, a randomly chosen
            /// launch direction and speed, forward tumbling, axis rotation, velocity easing, scale
            /// growth, and a bounce test that can start another sequence.
            /// </summary>
            public class ObjectMotion
            {
                public bool impact_force;
                public Gravity gravity;
                /// <summary>
                /// Per-component lower and upper limits; one random value per component is drawn
                /// between them on the first Execute.
                /// </summary>
                public Vector4 translation_range_min;
                public Vector4 translation_range_max;

                /// <summary>
                /// Chosen launch values: x is degrees of rotation about the world Y axis, y is
                /// degrees of pitch (negated), z is speed, and w is added to that speed over time.
                /// </summary>
                bool _translation_range_chosen;
                Vector4 _translation_range_sel;

                /// <summary>
                /// a is the library delta and also the easing rate, b is the current velocity
                /// (seeded from a), and c is the value b eases toward.
                /// </summary>
                public FixedTriVector3 translation;
                public ForwardRotation forward_rotation;
                public FixedBiVector3 xyz_rotation;
                public FixedBiVector3 scale;
                public FixedTriString bounce_sequence;
                public string bounce_sound; //BY BOUNCE
                /// <summary>
                /// Seconds the event runs, or PositiveInfinity when the library gives none.
                /// </summary>
                public float runtime;


                float _runtime;
                public CommonExt common;

                /// <summary>
                /// Velocity accumulated from gravity, in world units per second.
                /// </summary>
                public Vector3 custom1;
                public Vector3 custom2;
                public Vector3 custom3;

                /// <summary>
                /// Random vectors in [0,1] drawn at load; only randomB.x is read, as the blend
                /// factor for scale.
                /// </summary>
                Vector3 randomA, randomB, randomC;

                /// <summary>
                /// Copy of runtime taken at load; xyz rotation is applied only when it is finite.
                /// </summary>
                float maxRuntime;



                #region PUBLIC CLASSES
                public enum GravityMode
                {
                    Local = 0,
                    Complex = 1,
                    NoAltitude = 2
                }
                public class Gravity
                {
                    public GravityMode mode;
                    public float value;
                }
                public class ForwardRotation
                {
                    public Vector2 Time;
                    public float distance;
                }
                public class BounceSound
                {
                    public string name;
                    public float volume;
                }
                public class FixedTriVector3
                {
                    public Vector3 a;
                    public Vector3 b;
                    public Vector3 c;
                }
                public class FixedBiVector3
                {
                    public Vector3 a;
                    public Vector3 b;
                }
                public class FixedTriString
                {
                    public string a;
                    public string b;
                    public string c;
                }
                #endregion

                /// <summary>
                /// Converts library motion data. Rotations are turned from radians to degrees
                /// (57.29578 is 180/pi) and passed through EulerHack; nullable range components are
                /// cast to floats.
                /// </summary>
                public static ObjectMotion FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotion data, Event.EventData owner)
                {
                    var sd = new ObjectMotion();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    sd.impact_force = data.impactForce;
                    // Gravity modes map one to one; a missing gravity leaves the field null and no
                    // gravity is applied.
                    if (data.gravity.HasValue)
                    {
                        var gr = data.gravity.GetValueOrDefault();
                        sd.gravity = new Gravity();
                        switch (gr.mode)
                        {
                            case Mech3DotNet.Types.Anim.Events.GravityMode.Local:
                                sd.gravity.mode = GravityMode.Local;
                                break;
                            case Mech3DotNet.Types.Anim.Events.GravityMode.Complex:
                                sd.gravity.mode = GravityMode.Complex;
                                break;
                            case Mech3DotNet.Types.Anim.Events.GravityMode.NoAltitude:
                                sd.gravity.mode = GravityMode.NoAltitude;
                                break;
                        }
                        sd.gravity.value = gr.value;
                    }
                    if (data.xyzRotation != null)
                    {
                        sd.xyz_rotation = new FixedBiVector3();
                        sd.xyz_rotation.a = Conversions.ToUnity(data.xyzRotation.value);
                        sd.xyz_rotation.b = Conversions.ToUnity(data.xyzRotation.unk);
                        sd.xyz_rotation.a *= 57.29578f;
                        sd.xyz_rotation.b *= 57.29578f;
                        sd.xyz_rotation.a = ObjectMotionFromTo.EulerHack(sd.xyz_rotation.a);
                        sd.xyz_rotation.b = ObjectMotionFromTo.EulerHack(sd.xyz_rotation.b);
                    }
                    if (data.scale != null)
                    {
                        sd.scale = new FixedBiVector3();
                        sd.scale.a = Conversions.ToUnity(data.scale.value);
                        sd.scale.b = Conversions.ToUnity(data.scale.unk);
                    }
                    if (data.translation != null)
                    {
                        sd.translation = new FixedTriVector3();
                        sd.translation.a = Conversions.ToUnity(data.translation.delta);
                        sd.translation.b = Conversions.ToUnity(data.translation.initial);
                        sd.translation.c = Conversions.ToUnity(data.translation.unk);

                        // The current velocity starts equal to the delta, discarding the library
                        // initial value.
                        sd.translation.b = sd.translation.a;
                    }

                    if (data.translationRangeMin != null)
                    {
                        sd.translation_range_min = new Vector4((float)data.translationRangeMin?.x,
                            (float)data.translationRangeMin?.y, (float)data.translationRangeMin?.z,
                            (float)data.translationRangeMin?.w);
                    }
                    if (data.translationRangeMax != null)
                    {
                        sd.translation_range_max = new Vector4((float)data.translationRangeMax?.x,
                            (float)data.translationRangeMax?.y, (float)data.translationRangeMax?.z,
                            (float)data.translationRangeMax?.w);
                    }

                    if (data.forwardRotation != null)
                    {
                        sd.forward_rotation = new ForwardRotation();
                        if (data.forwardRotation.IsTime())
                        {
                            var dta = data.forwardRotation.AsTime();
                            sd.forward_rotation.Time = new Vector2(dta.v1, dta.v2);
                        }
                        if (data.forwardRotation.IsDistance())
                        {
                            var dta = data.forwardRotation.AsDistance();
                            sd.forward_rotation.distance = dta.v1;
                        }
                    }
                    if (data.runtime != null)
                    {
                        var t = (float)data.runtime;
                        sd.runtime = t;
                    }
                    else
                    {
                        // A missing runtime makes the event endless and also disables xyz rotation
                        // in Execute.
                        sd.runtime = float.PositiveInfinity;
                    }
                    sd.maxRuntime = sd.runtime;

                    if (data.bounceSequence != null)
                    {
                        sd.bounce_sequence = new FixedTriString();
                        sd.bounce_sequence.a = data.bounceSequence.seqName0;
                        sd.bounce_sequence.b = data.bounceSequence.seqName1;
                        sd.bounce_sequence.c = data.bounceSequence.seqName2;
                    }

                    sd.randomA = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                    sd.randomB = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                    sd.randomC = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));

                    return sd;
                }
                /// <summary>
                /// Applies one frame of motion to the event's node in world space, then, unless
                /// gravity is NoAltitude, raycasts from the old position to the new one to detect a
                /// bounce.
                /// </summary>
                public void Execute()
                {
                    if (common != null)
                    {
                        if (common.actualNode != null)
                        {
                            var oldPos = common.actualNode.transform.position;
                            bool ignoringGravity = false;

                            if (gravity != null)
                            {
                                switch (gravity.mode)
                                {
                                    // Gravity adds gravity.value times dt to the upward velocity
                                    // each frame, then moves by that velocity. Example: value -9.8
                                    // and dt 0.02 give custom1.y -0.196 after the first frame and
                                    // a drop of about 0.0039. NoAltitude moves the same way but
                                    // skips the bounce test.
                                    case GravityMode.Local:
                                    case GravityMode.Complex:
                                        custom1 += Vector3.up * gravity.value * Time.deltaTime;
                                        common.actualNode.transform.Translate(custom1 * Time.deltaTime, Space.World);
                                        break;
                                    case GravityMode.NoAltitude:
                                        custom1 += Vector3.up * gravity.value * Time.deltaTime;
                                        common.actualNode.transform.Translate(custom1 * Time.deltaTime, Space.World);
                                        ignoringGravity = true;
                                        break;
                                }
                            }

                            Vector3 combined = Vector3.forward;

                            float dt = Time.deltaTime; // make scale of dt matter


                            // The launch values are drawn once per event object, so later frames
                            // and later runs keep the same direction.
                            if (_translation_range_chosen == false)
                            {
                                _translation_range_chosen = true;
                                _translation_range_sel = new Vector4(UnityEngine.Random.Range(translation_range_min.x, translation_range_max.x),
                                    UnityEngine.Random.Range(translation_range_min.y, translation_range_max.y),
                                    UnityEngine.Random.Range(translation_range_min.z, translation_range_max.z),
                                    UnityEngine.Random.Range(translation_range_min.w, translation_range_max.w));
                            }

                            // Forward is pitched by -y about X, then turned by x about Y. Example:
                            // x 90, y 0 turns forward into +X; with z 10 and w 0 the node moves 10
                            // units per second along X.
                            combined = Quaternion.Euler(-_translation_range_sel.y, 0, 0) * combined;
                            combined = Quaternion.Euler(0, _translation_range_sel.x, 0) * combined;

                            // Speed grows by w times twice the frame time, then the unit direction
                            // is scaled to that speed.
                            _translation_range_sel.z += _translation_range_sel.w * (dt * 2);
                            combined = combined.normalized * _translation_range_sel.z;
                            common.actualNode.transform.Translate(combined * dt, Space.World);

                            if (forward_rotation != null)
                            {
                                // Tumbling needs a parent; the axis is perpendicular to world up
                                // and the launch direction, and the angle per frame is Time.x
                                // converted to degrees times a third of dt.
                                if (common.actualNode.transform.parent != null)
                                {
                                    var rotateAxis = Vector3.Cross(Vector3.up, combined).normalized * combined.magnitude;
                                    common.actualNode.transform.rotation *= UnityEngine.Quaternion.AngleAxis(57.29578f * forward_rotation.Time.x * (Time.deltaTime / 3f), rotateAxis);
                                }
                            }
                            if (xyz_rotation != null)
                            {
                                if (maxRuntime < float.PositiveInfinity)
                                {
                                    // Transform.Rotate with an axis and angle: a and b are used as
                                    // rotation axes, each turned by 30 degrees per second.
                                    common.actualNode.transform.Rotate(xyz_rotation.a, Time.deltaTime * 30);
                                    common.actualNode.transform.Rotate(xyz_rotation.b, Time.deltaTime * 30);
                                }
                            }
                            if (translation != null)
                            {
                                // Each velocity component eases toward c at |a| units per second,
                                // then the node moves by the velocity; mirrored data reflects it
                                // across X.
                                translation.b.x = Mathf.MoveTowards(translation.b.x, translation.c.x, Mathf.Abs(translation.a.x) * Time.deltaTime);
                                translation.b.y = Mathf.MoveTowards(translation.b.y, translation.c.y, Mathf.Abs(translation.a.y) * Time.deltaTime);
                                translation.b.z = Mathf.MoveTowards(translation.b.z, translation.c.z, Mathf.Abs(translation.a.z) * Time.deltaTime);

                                if (Main.mirrorData)
                                {
                                    common.actualNode.transform.Translate(Vector3.Reflect(translation.b, Vector3.right) * Time.deltaTime, Space.World);
                                }
                                else
                                {
                                    common.actualNode.transform.Translate(translation.b * Time.deltaTime, Space.World);
                                }
                            }

                            if (scale != null)
                            {
                                // Scale grows each second by a fixed blend of a and b picked at
                                // load.
                                common.actualNode.transform.localScale += Vector3.Lerp(scale.a, scale.b, randomB.x) * Time.deltaTime;
                            }

                            if (!ignoringGravity)
                            {
                                if (RaycastCheck(oldPos))
                                {
                                    Bounce();
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// Starts every sequence named bounce_sequence.a with OnCall activation, so only
                /// OnCall sequences respond, then clears gravity, translation, scale and both
                /// rotations; the launch motion keeps running. With no matching name nothing
                /// changes.
                /// </summary>
                void Bounce()
                {
                    if (bounce_sequence != null)
                    {
                        object sequence = null;
                        if (common.topParent.sequences.TryGetValue(bounce_sequence.a, out sequence))
                        {
                            if (sequence is List<SeqDef>)
                            {
                                foreach (var z in sequence as List<SeqDef>)
                                {
                                    z.Start(SeqActivation.OnCall);
                                    gravity = null;
                                    translation = null;
                                    scale = null;
                                    xyz_rotation = null;
                                    forward_rotation = null;
                                }
                            }
                            else if (sequence is SeqDef)
                            {
                                (sequence as SeqDef).Start(SeqActivation.OnCall);
                                gravity = null;
                                translation = null;
                                scale = null;
                                xyz_rotation = null;
                                forward_rotation = null;
                            }
                        }
                    }
                }

                /// <summary>
                /// Only with a bounce sequence. The parent object is deactivated for the cast so
                /// colliders in that hierarchy cannot be hit, then its previous state is restored.
                /// The ray covers exactly the distance moved this frame, and a bounce counts only
                /// if the hit object is a ZNode whose object3D is flagged altitude_surface.
                /// </summary>
                bool RaycastCheck(Vector3 oldPosition)
                {
                    bool bounced = false;
                    if (bounce_sequence != null)
                    {
                        RaycastHit hit;


                        bool preCache = common.actualNode.transform.parent.gameObject.activeInHierarchy;
                        common.actualNode.transform.parent.gameObject.SetActive(false);


                        if (Physics.Raycast(oldPosition, common.actualNode.transform.position - oldPosition, out hit, Vector3.Distance(common.actualNode.transform.position, oldPosition)))
                        {
                            ZNodeInstance _zn = hit.collider.gameObject.GetComponent<ZNodeInstance>();

                            if (_zn != null)
                            {
                                if (_zn.zNode.object3D != null)
                                {
                                    bounced = _zn.zNode.object3D.flags.altitude_surface;
                                }
                            }
                        }

                        common.actualNode.transform.parent.gameObject.SetActive(preCache);

                    }
                    return bounced;
                }
            }

            /// <summary>
            /// Eases a node's local position, scale and Euler rotation toward target values at
            /// per-axis speeds given by delta, writing them directly on each Execute.
            /// </summary>
            public class ObjectMotionFromTo
            {
                public CommonExt common;

                /// <summary>
                /// Becomes the event's runtime, so it decides how long Execute is called; a
                /// run_time shorter than distance over speed stops before reaching the target.
                /// </summary>
                public float run_time;

                public FloatFromTo morph;
                public Vec3FromTo translate;
                public Vec3FromTo rotate;
                public Vec3FromTo scale;


                /// <summary>
                /// Working values: custom1 holds the rotation, custom2 the position and custom3 the
                /// scale. Only this object keeps them, so running the event again continues from
                /// where it last stopped.
                /// </summary>
                public Vector3 custom1;
                public Vector3 custom2;
                public Vector3 custom3;


                public class FloatFromTo
                {
                    public float from;
                    public float to;
                    public float delta;
                }
                public class Vec3FromTo
                {
                    public Vector3 from;
                    public Vector3 to;
                    public Vector3 delta;
                }
                /// <summary>
                /// Translate and scale vectors are mirrored through VectorHack; rotation vectors
                /// are converted from radians to degrees, with from and to also passed through
                /// EulerHack.
                /// </summary>
                public static ObjectMotionFromTo FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotionFromTo data, Event.EventData owner)
                {
                    var sd = new ObjectMotionFromTo();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    sd.run_time = data.runTime;
                    if (data.morph != null)
                    {
                        sd.morph = new FloatFromTo();
                        sd.morph.from = data.morph.from;
                        sd.morph.to = data.morph.to;
                        sd.morph.delta = data.morph.delta;
                    }
                    if (data.translate != null)
                    {
                        sd.translate = new Vec3FromTo();
                        sd.translate.from = Conversions.ToUnity(data.translate.from);
                        sd.translate.to = Conversions.ToUnity(data.translate.to);
                        sd.translate.delta = Conversions.ToUnity(data.translate.delta);

                        sd.translate.from = VectorHack(sd.translate.from);
                        sd.translate.to = VectorHack(sd.translate.to);
                        sd.translate.delta = VectorHack(sd.translate.delta);
                        // Position starts at translate.from.
                        sd.custom2 = new Vector3(
                            sd.translate.from.x,
                                    sd.translate.from.y,
                                    sd.translate.from.z);
                    }
                    if (data.rotate != null)
                    {
                        sd.rotate = new Vec3FromTo();
                        sd.rotate.from = Conversions.ToUnity(data.rotate.from);
                        sd.rotate.to = Conversions.ToUnity(data.rotate.to);
                        sd.rotate.delta = Conversions.ToUnity(data.rotate.delta);
                        sd.rotate.to *= 57.29578f;
                        sd.rotate.from *= 57.29578f;
                        sd.rotate.delta *= 57.29578f;
                        sd.rotate.to = EulerHack(sd.rotate.to);
                        sd.rotate.from = EulerHack(sd.rotate.from);
                        // Rotation starts at rotate.from.
                        sd.custom1 = new Vector3(sd.rotate.from.x,
                                    sd.rotate.from.y,
                                    sd.rotate.from.z);
                    }

                    if (data.scale != null)
                    {
                        sd.scale = new Vec3FromTo();
                        sd.scale.from = Conversions.ToUnity(data.scale.from);
                        sd.scale.to = Conversions.ToUnity(data.scale.to);
                        sd.scale.delta = Conversions.ToUnity(data.scale.delta);
                        sd.scale.from = VectorHack(sd.scale.from);
                        sd.scale.to = VectorHack(sd.scale.to);
                        sd.scale.delta = VectorHack(sd.scale.delta);
                    }
                    return sd;
                }

                /// <summary>
                /// Round-trips the angles through angle-axis form with the axis z negated, then
                /// negates z again when data is mirrored. Example: (0,0,90) becomes 90 degrees
                /// about (0,0,-1), which reads back as (0,0,270); with mirrorData the result is
                /// (0,0,-270).
                /// </summary>
                public static UnityEngine.Vector3 EulerHack(UnityEngine.Vector3 eulerDegrees)
                {
                    float angle;
                    Vector3 axis;
                    UnityEngine.Quaternion.Euler(eulerDegrees).ToAngleAxis(out angle, out axis);
                    axis.z *= -1;
                    eulerDegrees = UnityEngine.Quaternion.AngleAxis(angle, axis).eulerAngles;

                    if (Main.mirrorData)
                    {
                        eulerDegrees.z *= -1;
                    }
                    return eulerDegrees;
                }
                /// <summary>
                /// With mirrored data, reflecting across a plane whose normal is right negates x:
                /// (1,2,3) becomes (-1,2,3); otherwise the vector is returned unchanged.
                /// </summary>
                public static Vector3 VectorHack(Vector3 inputVector)
                {
                    if (Main.mirrorData)
                    {
                        inputVector = Vector3.Reflect(inputVector, Vector3.right);
                    }
                    return inputVector;
                }

                /// <summary>
                /// Each axis moves toward its target by the delta magnitude times dt. Example: from
                /// (0,0,0) to (0,4,0) with delta y 2 at 0.5 s frames gives y 1, 2, 3, 4 and then
                /// holds, taking 2 s.
                /// </summary>
                public void Execute()
                {
                    if (translate != null)
                    {
                        custom2.x = Mathf.MoveTowards(custom2.x, translate.to.x, Mathf.Abs(translate.delta.x) * Time.deltaTime);
                        custom2.y = Mathf.MoveTowards(custom2.y, translate.to.y, Mathf.Abs(translate.delta.y) * Time.deltaTime);
                        custom2.z = Mathf.MoveTowards(custom2.z, translate.to.z, Mathf.Abs(translate.delta.z) * Time.deltaTime);
                        common.actualNode.transform.localPosition = custom2;
                    }
                    if (scale != null)
                    {
                        custom3.x = Mathf.MoveTowards(custom3.x, scale.to.x, Mathf.Abs(scale.delta.x) * Time.deltaTime);
                        custom3.y = Mathf.MoveTowards(custom3.y, scale.to.y, Mathf.Abs(scale.delta.y) * Time.deltaTime);
                        custom3.z = Mathf.MoveTowards(custom3.z, scale.to.z, Mathf.Abs(scale.delta.z) * Time.deltaTime);
                        common.actualNode.transform.localScale = custom3;
                    }
                    if (rotate != null)
                    {
                        custom1.x = Mathf.MoveTowards(custom1.x, rotate.to.x, rotate.delta.x * Time.deltaTime);
                        custom1.y = Mathf.MoveTowards(custom1.y, rotate.to.y, rotate.delta.y * Time.deltaTime);
                        custom1.z = Mathf.MoveTowards(custom1.z, rotate.to.z, rotate.delta.z * Time.deltaTime);
                        common.actualNode.transform.localEulerAngles = custom1;
                    }
                }
            }
            /// <summary>
            /// Library SI-script motion converted into frames with start and end times and optional
            /// translation, rotation and scale values.
            /// </summary>
            public class ObjectMotionSIScript
            {
                public string node;

                public ObjectMotionSiFrame[] frames;

                public static ObjectMotionSIScript FromLib(Mech3DotNet.Types.Anim.Events.ObjectMotionSiScript data, Event.EventData owner)
                {
                    var sd = new ObjectMotionSIScript();
                    sd.node = data.node;
                    sd.frames = new ObjectMotionSiFrame[data.frames.Count];
                    for (int i = 0; i < data.frames.Count; i++)
                    {
                        var frame = data.frames[i];
                        var nFrame = new ObjectMotionSiFrame()
                        {
                            start_time = frame.startTime,
                            end_time = frame.endTime,
                        };
                        if (frame.translation != null)
                        {
                            nFrame.translation = new ZTranslation()
                            {
                                value = Conversions.ToUnity(frame.translation.value)
                            };
                        }
                        if (frame.rotation != null)
                        {
                            nFrame.rotation = new ZRotation()
                            {
                                value = Conversions.ToUnity(frame.rotation.value)
                            };
                        }
                        if (frame.scale != null)
                        {
                            nFrame.scale = new ZScale()
                            {
                                value = Conversions.ToUnity(frame.scale.value)
                            };
                        }


                        sd.frames[i] = nFrame;
                    }
                    return sd;
                }
                #region CLASSES
                public class ObjectMotionSiFrame
                {
                    public float start_time;
                    public float end_time;
                    public ZTranslation translation;
                    public ZRotation rotation;
                    public ZScale scale;
                }
                public class ZTranslation
                {
                    public Vector3 value { get; set; }
                }
                public class ZRotation
                {
                    public UnityEngine.Quaternion value { get; set; }
                }
                public class ZScale
                {
                    public Vector3 value { get; set; }
                }
                #endregion
            }
            /// <summary>
            /// Plain data copy of an object connector; max_length is 0 when the library gives none.
            /// </summary>
            public class ObjectConnector
            {
                public string node;
                public string from_node;
                public string to_node;
                public Vector3 from_pos;
                public Vector3 to_pos;
                public float max_length;

                public static ObjectConnector FromLib(Mech3DotNet.Types.Anim.Events.ObjectConnector data, Event.EventData owner)
                {
                    return new ObjectConnector
                    {
                        node = data.node,
                        from_node = data.fromNode,
                        from_pos = Conversions.ToUnity(data.fromPos),
                        to_pos = Conversions.ToUnity(data.toPos),
                        max_length = data.maxLength ?? 0
                    };
                }
            }
            /// <summary>
            /// Sets the target node's active state each time the event runs; nothing happens when
            /// the node cannot be resolved.
            /// </summary>
            public class ObjectActiveState
            {
                public CommonExt common;

                public bool state;

                public static ObjectActiveState FromLib(Mech3DotNet.Types.Anim.Events.ObjectActiveState data, Event.EventData owner)
                {
                    var sd = new ObjectActiveState();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    sd.state = data.state;
                    return sd;
                }
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.SetActive(state);
                    }
                }
            }
            /// <summary>
            /// Sets the target node's local scale to a fixed value each time the event runs.
            /// </summary>
            public class ObjectScaleState
            {
                public CommonExt common;

                public Vector3 scale;

                public static ObjectScaleState FromLib(Mech3DotNet.Types.Anim.Events.ObjectScaleState data, Event.EventData owner)
                {
                    var sd = new ObjectScaleState();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    sd.scale = Conversions.ToUnity(data.scale);
                    return sd;
                }

                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.transform.localScale = scale;
                    }
                }
            }

            /// <summary>
            /// Helper shared by the event actions: it holds the target name and resolves the owning
            /// AnimDef, sequence and target GameObject through the EventData back pointers.
            /// </summary>
            public class CommonExt
            {
                public enum OnList
                {
                    Nodes,
                    Lights
                }
                /// <summary>
                /// Defaults to Nodes; LightState switches to Lights, which changes where actualNode
                /// searches.
                /// </summary>
                public OnList onList;
                public string name;

                /// <summary>
                /// Without parentData, topParent stays null and actualNode returns null in Nodes
                /// mode.
                /// </summary>
                public CommonExt(object owner)
                {
                    obj = owner;
                }
                public CommonExt(object owner, Event.EventData parent)
                {
                    obj = owner;
                    parentData = parent;
                }
                public Event.EventData parentData { get; set; }
                public object obj { get; set; }

                GameObject _overrideNode;
                GameObject _actualNode;
                AnimDef.SeqDef _sequence;

                /// <summary>
                /// In Nodes mode a non-null result is cached; a failed search is retried on every
                /// access. A destroyed Unity object compares equal to null, so the cached entry is
                /// looked up again after destruction.
                /// </summary>
                public GameObject actualNode
                {
                    get
                    {

                        switch (onList)
                        {
                            case OnList.Nodes:
                                if (topParent != null)
                                {
                                    // Without override objects, the first bound pointer whose name
                                    // matches supplies the GameObject.
                                    if (topParent.overrideNodes == null)
                                    {
                                        if (_actualNode == null)
                                        {
                                            foreach (var i in topParent.nodes)
                                            {
                                                if (i.node != null)
                                                {
                                                    if (i.name == name)
                                                    {
                                                        _actualNode = i.node.unityOb;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // The override cache is cleared whenever the normal list
                                        // is used, so both caches never hold values at once.
                                        _overrideNode = null;
                                        return _actualNode;
                                    }
                                    else
                                    {
                                        // With override objects, matching is by GameObject name
                                        // and the result is cached in _overrideNode.
                                        if (_overrideNode == null)
                                        {
                                            foreach (var i in topParent.overrideNodes)
                                            {
                                                if (i.name == name)
                                                {
                                                    _overrideNode = i;
                                                    break;
                                                }
                                            }
                                        }
                                        return _overrideNode;
                                    }
                                }
                                else
                                {
                                    _actualNode = null;
                                    return null;
                                }
                            case OnList.Lights:
                                if (_actualNode == null)
                                {
                                    if (topParent != null)
                                    {
                                        if (topParent.lights != null)
                                        {
                                            foreach (var i in topParent.lights)
                                            {
                                                if (i.name == name)
                                                {
                                                    // A named light with no bound node gets an empty
                                                    // node created under world node 0 with ZNodeInstance
                                                    // and ZAnimDefRefNode, so the light always has an
                                                    // object to live on.
                                                    if (i.node == null)
                                                    {
                                                        var et = new ZEmpty();
                                                        et.name = i.name;
                                                        et.parent = -1;
                                                        var zn = new ZNode();
                                                        zn.abstractNodeType = ZNode.NodeType.Empty;
                                                        zn.obj = et;
                                                        zn.name = i.name;
                                                        zn.unityOb = new GameObject(zn.name);
                                                        var inst = zn.unityOb.AddComponent<ZNodeInstance>();
                                                        inst.zNode = zn;
                                                        var refNode = zn.unityOb.AddComponent<ZAnimDefRefNode>();
                                                        refNode.parentAnimDef = topParent;
                                                        i.node = zn;
                                                        zn.unityOb.transform.SetParent(Main.reader.world.nodes[0].unityOb.transform);
                                                    }
                                                    _actualNode = i.node.unityOb;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            return _actualNode;
                                        }
                                    }
                                    else
                                    {
                                        return _actualNode;
                                    }
                                }
                                return _actualNode;
                            default:
                                return _actualNode;
                        }
                    }
                }

                /// <summary>
                /// Recomputed on every access by walking parentData, its Event, that Event's SeqDef
                /// and the SeqDef's owner; any missing link gives null.
                /// </summary>
                public AnimDef topParent
                {
                    get
                    {
                        AnimDef parent = null;
                        if (parentData != null)
                        {
                            if (parentData.ownerEvent != null)
                            {
                                if (parentData.ownerEvent.owner != null)
                                {
                                    if (parentData.ownerEvent.owner.owner != null)
                                    {
                                        parent = parentData.ownerEvent.owner.owner;
                                    }
                                }
                            }
                        }
                        return parent;
                    }
                }
                /// <summary>
                /// Cached after the first successful lookup, unlike topParent.
                /// </summary>
                public AnimDef.SeqDef sequence
                {
                    get
                    {
                        if (_sequence == null)
                        {
                            if (parentData != null)
                            {
                                if (parentData.ownerEvent != null)
                                {
                                    _sequence = parentData.ownerEvent.owner;
                                }
                            }
                        }
                        return _sequence;
                    }
                }
                /// <summary>
                /// Wraps the first pointer in topParent.nodes whose name matches, with its
                /// translation. ptr is set directly, so the AtNode's name stays null. Exceptions
                /// such as a missing topParent or node list are logged and give null, as does a
                /// name with no match.
                /// </summary>
                public Parameters.AtNode AtNodeNoTransform(Mech3DotNet.Types.Anim.Events.AtNode atNode)
                {
                    if (atNode == null)
                        return null;


                    try
                    {
                        foreach (var i in topParent.nodes)
                        {
                            if (i.name == atNode.node)
                            {
                                return new Parameters.AtNode(topParent) { ptr = i, translation = Conversions.ToUnity(atNode.translation) };
                            }
                        }
                    }
                    catch
                    {
                        Debug.Log("Error parsing AtNode entry.");
                    }
                    return null;
                }
                /// <summary>
                /// Same lookup, but when the pointer is bound it also moves this event's own node
                /// to that node's world position plus the translation, at load time.
                /// </summary>
                public Parameters.AtNode AtNodeTransform(Mech3DotNet.Types.Anim.Events.AtNode atNode)
                {
                    if (atNode == null)
                        return null;


                    try
                    {
                        foreach (var i in topParent.nodes)
                        {
                            if (i.name == atNode.node)
                            {
                                var atn = new Parameters.AtNode(topParent) { ptr = i, translation = Conversions.ToUnity(atNode.translation) };
                                if (i.node != null)
                                {
                                    actualNode.transform.position = i.node.unityOb.transform.position + atn.translation;
                                }
                                return atn;
                            }
                        }
                    }
                    catch
                    {
                        Debug.Log("Error parsing AtNode entry.");
                    }
                    return null;
                }
            }
            // Simple class representing an Animation Stop event.
            public class StopAnimation
            {
                /// <summary>
                /// Stops every sequence of the named animation when executed.
                /// </summary>
                public CommonExt common;
                public string name;

                /// <summary>
                /// Filled by Recache during SetupWorldAnimMachine; null when the name is not a
                /// known anim_name.
                /// </summary>
                public AnimDef cachedAnimDef;



                public static StopAnimation FromLib(Mech3DotNet.Types.Anim.Events.StopAnimation data, Event.EventData owner)
                {
                    var sd = new StopAnimation();
                    sd.common = new CommonExt(sd, owner);
                    sd.name = data.name;
                    // Queued so the name is resolved after every definition exists.
                    Main.reader.fineTuneCallAnimEvents.AddLast(sd);
                    return sd;
                }
                public void Recache()
                {
                    if (name != null)
                    {
                        Main.reader.world.worldAnimation.TryGetValue(name, out cachedAnimDef);
                    }
                }
                public void Execute()
                {
                    // AnimDef.Stop only flags each sequence; the sequences end on their next
                    // Execute.
                    if (cachedAnimDef != null)
                    {
                        cachedAnimDef.Stop();
                    }
                }
            }
            public class ResetAnimation
            {
                public CommonExt common;
                public AnimDef cachedAnimDef;
                public string name;

                /// <summary>
                /// Queued in fineTuneCallAnimEvents so the target name is resolved after every
                /// definition exists.
                /// </summary>
                public static ResetAnimation FromLib(Mech3DotNet.Types.Anim.Events.ResetAnimation data, Event.EventData owner)
                {
                    var sd = new ResetAnimation();
                    sd.common = new CommonExt(sd, owner);
                    sd.name = data.name;
                    Main.reader.fineTuneCallAnimEvents.AddLast(sd);
                    return sd;
                }
                public void Recache()
                {
                    if (name != null)
                    {
                        Main.reader.world.worldAnimation.TryGetValue(name, out cachedAnimDef);
                    }
                }

                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        Debug.LogError("resetting...  " + cachedAnimDef.anim_name + " from " + common.sequence.name + " on " + common.topParent.file_name);
                    }
                }
            }
            /// <summary>
            /// Disables the named animation: Execute marks its activation, its reset sequence, and
            /// any of its sequences keyed by that same name as Invalid. Nothing in this code sets
            /// them back.
            /// </summary>
            public class InvalidateAnimation
            {
                public CommonExt common;
                public AnimDef cachedAnimDef;
                public string name;

                public static InvalidateAnimation FromLib(Mech3DotNet.Types.Anim.Events.InvalidateAnimation data, Event.EventData owner)
                {
                    var sd = new InvalidateAnimation();
                    sd.common = new CommonExt(sd, owner);
                    sd.name = data.name;
                    // Queued for Recache like the other cross-animation events.
                    Main.reader.fineTuneCallAnimEvents.AddLast(sd);
                    return sd;
                }

                public void Recache()
                {
                    if (name != null)
                    {
                        Main.reader.world.worldAnimation.TryGetValue(name, out cachedAnimDef);
                    }
                }

                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        // With activation Invalid, SetHealthProcess no longer starts the animation
                        // on hits.
                        cachedAnimDef.activation = AnimActivation.Invalid;
                        if (cachedAnimDef.reset_sequence != null)
                        {
                            cachedAnimDef.reset_sequence.activation = SeqActivation.Invalid;
                        }
                        object item = null;
                        // The animation name doubles as the sequence key, so only a sequence
                        // sharing the animation's name is invalidated.
                        if (cachedAnimDef.sequences.TryGetValue(name, out item))
                        {
                            if (item is SeqDef)
                            {
                                (item as SeqDef).activation = SeqActivation.Invalid;
                            }
                            else if (item is List<SeqDef>)
                            {
                                foreach (var l in item as List<SeqDef>)
                                {
                                    l.activation = SeqActivation.Invalid;
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Fog settings from the library. Execute publishes the color and the two range
            /// components as the global shader properties _FogColor, _FogStart and _FogEnd.
            /// </summary>
            public class FogState
            {
                public EventData owner;
                public string name;

                public enum FogType
                {
                    Off,
                    Linear,
                    Exponential
                }

                public FogType fog_type;
                public Color color;
                public Vector2 altitude;
                public Vector2 range;

                /// <summary>
                /// Walks owner, its Event, that Event's SeqDef and the SeqDef's owner; any missing
                /// link gives null.
                /// </summary>
                public AnimDef topParent
                {
                    get
                    {
                        AnimDef parent = null;
                        if (owner != null)
                        {
                            if (owner.ownerEvent != null)
                            {
                                if (owner.ownerEvent.owner != null)
                                {
                                    if (owner.ownerEvent.owner.owner != null)
                                    {
                                        parent = owner.ownerEvent.owner.owner;
                                    }
                                }
                            }
                        }
                        return parent;
                    }
                }

                public static FogState FromLib(Mech3DotNet.Types.Anim.Events.FogState data, Event.EventData owner)
                {
                    var sd = new FogState();
                    sd.owner = owner;
                    sd.name = data.name;
                    switch (data.fogType)
                    {
                        case Mech3DotNet.Types.Anim.Events.FogType.Off:
                            sd.fog_type = FogType.Off;
                            break;
                        case Mech3DotNet.Types.Anim.Events.FogType.Linear:
                            sd.fog_type = FogType.Linear;
                            break;
                        case Mech3DotNet.Types.Anim.Events.FogType.Exponential:
                            sd.fog_type = FogType.Exponential;
                            break;
                    }
                    sd.color = Conversions.ToUnity(data.color);
                    sd.altitude = Conversions.ToUnity(data.altitude);
                    sd.range = Conversions.ToUnity(data.range);

                    return sd;
                }

                public void Execute()
                {
                    Shader.SetGlobalColor("_FogColor", color);
                    Shader.SetGlobalFloat("_FogStart", range.x);
                    Shader.SetGlobalFloat("_FogEnd", range.y);
                }
            }

            // Simple class representing a Loop event.
            public class Loop
            {
                /// <summary>
                /// Loop marker. Execute does nothing; the jump back is done by the delegate that
                /// SeqDef.FromLib attaches to loop events, which reads loop_count and maxLoopCount.
                /// </summary>
                public CommonExt common;
                public int start;
                /// <summary>
                /// Incremented by the loop-back delegate on each jump back to the root; it is not
                /// reset in the code shown here.
                /// </summary>
                public int loop_count;

                public int maxLoopCount;

                public static Loop FromLib(Mech3DotNet.Types.Anim.Events.Loop data, Event.EventData owner)
                {
                    var sd = new Loop();
                    sd.common = new CommonExt(sd, owner);
                    sd.start = data.start;
                    sd.maxLoopCount = data.loopCount;


                    return sd;
                }

                public void Execute()
                {
                }
            }

            /// <summary>
            /// Condition of an If or Elseif marker, evaluated by FlowCheck each time the block
            /// runs.
            /// </summary>
            public class If
            {
                public enum ConditionType
                {
                    RandomWeight,   //weighted coin flip
                    PlayerRange,    //absolute model units
                    AnimationLod,   
                    HwRender,       //check to see whether the user renders names using software (using the gui in the main menu)
                    PlayerFirstPerson //check whether the character is in first person mode

                }
                public CommonExt common;
                public ConditionType conditionType;
                public float randomWeight;
                public float playerRange;
                public int animationLod;
                public bool hwRender;
                public bool playerFirstPerson;
                List<Elseif> _elseIfs;
                Else _finalElse;
                List<Event> _events;
                public List<Elseif> elseIfs { get { if (_elseIfs == null) _elseIfs = new List<Elseif>(); return _elseIfs; } }

                public Else finalElse { get { if (_finalElse == null) _finalElse = new Else(); return _finalElse; } }

                public List<Event> events { get { if (_events == null) _events = new List<Event>(); return _events; } }

                /// <summary>
                /// RandomWeight passes when a roll in [0,1] is at least randomWeight, so 0.25
                /// passes about three times in four. PlayerFirstPerson passes in first-person
                /// camera mode. PlayerRange passes when the player mech is within playerRange of
                /// the manager node. HwRender passes when hwRender is false, and AnimationLod only
                /// when it equals 2. Any missing player or manager node gives false.
                /// </summary>
                internal bool FlowCheck()
                {
                    bool endPass = false;
                    switch (conditionType)
                    {
                        case ConditionType.RandomWeight:
                            var roll = UnityEngine.Random.Range(0, 1f);
                            if (roll >= randomWeight)
                            {
                                endPass = true;
                            }
                            break;
                        case ConditionType.PlayerFirstPerson:
                            if (Main.reader.playerMech != null)
                            {
                                if (Main.reader.playerMech.cameraMode == Mech.CameraMode.First)
                                    endPass = true;
                            }
                            break;
                        case ConditionType.PlayerRange:
                            if (common.topParent.mainManagerNode != null)
                            {
                                if (Main.reader.playerMech != null)
                                {
                                    if (Vector3.Distance(Main.reader.playerMech.mNode.transform.position, common.topParent.mainManagerNode.unityOb.transform.position) <= playerRange)
                                    {
                                        endPass = true;
                                    }
                                }
                            }
                            break;
                        case ConditionType.HwRender:
                            endPass = !hwRender;
                            break;
                        case ConditionType.AnimationLod:
                            endPass = animationLod == 2;
                            break;
                    }
                    return endPass;
                }

                /// <summary>
                /// An unrecognised variant keeps the defaults: RandomWeight with weight 0, which
                /// always passes because every roll is at least 0.
                /// </summary>
                public static If FromLib(Mech3DotNet.Types.Anim.Events.If data, Event.EventData owner)
                {
                    var sd = new If();
                    sd.common = new CommonExt(sd, owner);
                    switch (data.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.If.Variants.RandomWeight:
                            sd.conditionType = ConditionType.RandomWeight;
                            sd.randomWeight = data.AsRandomWeight().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.PlayerRange:
                            sd.conditionType = ConditionType.PlayerRange;
                            sd.playerRange = data.AsPlayerRange().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.PlayerFirstPerson:
                            sd.conditionType = ConditionType.PlayerFirstPerson;
                            sd.playerFirstPerson = data.AsPlayerFirstPerson().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.AnimationLod:
                            sd.conditionType = ConditionType.AnimationLod;
                            sd.animationLod = (int)data.AsAnimationLod().value;
                            break;
                        case Mech3DotNet.Types.Anim.Events.If.Variants.HwRender:
                            sd.conditionType = ConditionType.HwRender;
                            sd.hwRender = data.AsHwRender().value;
                            break;
                    }
                    return sd;
                }

                public class Else
                {
                    List<Event> _events;
                    public List<Event> events { get { if (_events == null) _events = new List<Event>(); return _events; } }
                }
                /// <summary>
                /// Elseif marker data: it wraps an If holding the condition, and ifC creates an
                /// empty If on first access when none was set.
                /// </summary>
                public class Elseif
                {
                    If _ifC;
                    public If ifC { get { if (_ifC == null) _ifC = new If(); return _ifC; } }

                    /// <summary>
                    /// Maps the ElseIf variants exactly as If.FromLib does, then stores the result
                    /// as the wrapped condition.
                    /// </summary>
                    public static Elseif FromLib(Mech3DotNet.Types.Anim.Events.ElseIf data, Event.EventData owner)
                    {
                        var sd = new If();
                        sd.common = new CommonExt(sd, owner);
                        switch (data.Variant)
                        {
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.RandomWeight:
                                sd.conditionType = ConditionType.RandomWeight;
                                sd.randomWeight = data.AsRandomWeight().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.PlayerRange:
                                sd.conditionType = ConditionType.PlayerRange;
                                sd.playerRange = data.AsPlayerRange().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.PlayerFirstPerson:
                                sd.conditionType = ConditionType.PlayerFirstPerson;
                                sd.playerFirstPerson = data.AsPlayerFirstPerson().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.AnimationLod:
                                sd.conditionType = ConditionType.AnimationLod;
                                sd.animationLod = (int)data.AsAnimationLod().value;
                                break;
                            case Mech3DotNet.Types.Anim.Events.ElseIf.Variants.HwRender:
                                sd.conditionType = ConditionType.HwRender;
                                sd.hwRender = data.AsHwRender().value;
                                break;
                        }
                        return new Elseif
                        {
                            _ifC = sd
                        };
                    }
                }
            }
            /// <summary>
            /// Marker with no data; its position in the event list closes an If block.
            /// </summary>
            public class Endif
            {

            }

            // Simple class representing an Animation Call event.
            public class CallAnimation
            {
                /// <summary>
                /// Starts another animation, optionally repositioning it or starting animation
                /// instances found on a target node.
                /// </summary>
                public CommonExt common;
                public string name;

                public AnimDef cachedAnimDef;

                /// <summary>
                /// Copied from the library when present, otherwise 0.
                /// </summary>
                public ushort wait_for_completion;

                public Parameters parameters;

                public static CallAnimation FromLib(Mech3DotNet.Types.Anim.Events.CallAnimation data, Event.EventData owner)
                {
                    var sd = new CallAnimation();
                    sd.common = new CommonExt(sd, owner);
                    sd.name = data.name;
                    if (data.waitForCompletion != null)
                    {
                        sd.wait_for_completion = (ushort)data.waitForCompletion;
                    }
                    sd.parameters = new Parameters();
                    switch (data.parameters.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.AtNode:
                            var qq = data.parameters.AsAtNode();
                            // Assigning name runs the AtNode setter, which matches against the
                            // caller's bound node names; this works because scene binding ran
                            // before sequences were built.
                            sd.parameters.atNode = new Parameters.AtNode(sd.common.topParent);
                            sd.parameters.atNode.name = qq.node;
                            sd.parameters.atNode.translation = Conversions.ToUnity(qq.translation);
                            break;
                        case Mech3DotNet.Types.Anim.Events.CallAnimationParameters.Variants.TargetNode:
                            var plm = data.parameters.AsTargetNode();
                            sd.parameters.TargetNode = new Parameters.AtNode(sd.common.topParent);
                            sd.parameters.TargetNode.name = plm.operandNode;
                            break;
                    }

                    // Queued so the called animation's name is resolved after every definition
                    // exists.
                    Main.reader.fineTuneCallAnimEvents.AddLast(sd);
                    return sd;
                }

                public void Recache()
                {
                    if (name != null)
                    {
                        Main.reader.world.worldAnimation.TryGetValue(name, out cachedAnimDef);
                    }
                }

                /// <summary>
                /// Only runs when the target resolved. With a manager node, an at-node moves the
                /// target's manager node to the pointed node's position. A bound target node
                /// instead starts the Initial sequences of every ZAnimDefInstance on it whose
                /// anim_name equals the pointer's name, and then skips the plain start. In every
                /// other case the target's Initial sequences start.
                /// </summary>
                public void Execute()
                {
                    if (cachedAnimDef != null)
                    {
                        bool startInitialSequence = false;
                        if (cachedAnimDef.mainManagerNode != null)
                        {
                            if (parameters.atNode != null)
                            {
                                if (parameters.atNode.ptr != null)
                                {
                                    cachedAnimDef.mainManagerNode.unityOb.transform.position = parameters.atNode.ptr.node.unityOb.transform.position;
                                }
                            }

                            if (parameters.TargetNode != null)
                            {
                                if (parameters.TargetNode.ptr != null)
                                {
                                    startInitialSequence = true;
                                    var animDefinstances = parameters.TargetNode.ptr.node.unityOb.GetComponents<ZAnimDefInstance>();
                                    if (animDefinstances != null)
                                    {
                                        foreach (var vm in animDefinstances)
                                        {
                                            if (vm.def.anim_name == parameters.TargetNode.ptr.name)
                                            {
                                                vm.def.Start(SeqActivation.Initial);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!startInitialSequence)
                        {
                            cachedAnimDef.Start();
                        }
                    }
                }
            }

            /// <summary>
            /// Sets the target node's local position to a fixed value each time the event runs.
            /// </summary>
            public class ObjectTranslateState
            {
                public CommonExt common;

                public Vector3 translate;
                public string at_node;

                public static ObjectTranslateState FromLib(Mech3DotNet.Types.Anim.Events.ObjectTranslateState data, Event.EventData owner)
                {
                    var sd = new ObjectTranslateState();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    // The library position is converted with Main.ToUnityPosition rather than
                    // Conversions.ToUnity.
                    sd.translate = Main.ToUnityPosition(data.translate);
                    return sd;
                }

                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        common.actualNode.transform.localPosition = translate;
                    }
                }
            }
            /// <summary>
            /// Library rotate-state data converted to a type tag; only the Absolute variant keeps a
            /// value.
            /// </summary>
            public class ObjectRotateState
            {
                public string node;

                public RotateState rotate;


                public class RotateState
                {
                    public enum RotateStateType
                    {
                        Absolute,
                        AtNodeXYZ,
                        AtNodeMatrix
                    }
                    public RotateStateType rotateState;
                    public Vector3 absolute;
                    public int atNodeXYZ;
                    public int atNodeMatrix;
                }

                public static ObjectRotateState FromLib(Mech3DotNet.Types.Anim.Events.ObjectRotateState data, Event.EventData owner)
                {
                    var sd = new ObjectRotateState();
                    sd.node = data.node;
                    switch (data.rotate.Variant)
                    {
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.Absolute:
                            var qq = data.rotate.AsAbsolute();
                            sd.rotate = new RotateState
                            {
                                rotateState = RotateState.RotateStateType.Absolute,
                                absolute = Conversions.ToUnity(qq)
                            };
                            break;
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeMatrix:
                            sd.rotate = new RotateState
                            {
                                rotateState = RotateState.RotateStateType.AtNodeMatrix
                            };
                            break;
                        case Mech3DotNet.Types.Anim.Events.RotateState.Variants.AtNodeXYZ:
                            sd.rotate = new RotateState
                            {
                                rotateState = RotateState.RotateStateType.AtNodeXYZ
                            };
                            break;
                    }
                    return sd;
                }
            }

            /// <summary>
            /// Reparents one node under another when executed. Both pointers are looked up by
            /// NamePtr.name at load, first match each.
            /// </summary>
            public class ObjectAddChild
            {
                private CommonExt common;
                public NamePtr parent;
                public NamePtr child;

                public static ObjectAddChild FromLib(Mech3DotNet.Types.Anim.Events.ObjectAddChild data, Event.EventData owner)
                {
                    var sd = new ObjectAddChild();
                    sd.common = new CommonExt(sd, owner);

                    foreach (var i in sd.common.topParent.nodes)
                    {
                        if (i.name == data.parent)
                        {
                            sd.parent = i;
                            break;
                        }
                    }

                    foreach (var i in sd.common.topParent.nodes)
                    {
                        if (i.name == data.child)
                        {
                            sd.child = i;
                            break;
                        }
                    }

                    return sd;
                }

                public void Execute()
                {
                    if (parent != null)
                    {
                        if (child != null)
                        {
                            // When parent and child are different pointers, the child is attached
                            // and its local position, rotation and scale are reset, so it sits
                            // exactly on the parent's origin.
                            if (parent != child)
                            {
                                child.node.unityOb.transform.SetParent(parent.node.unityOb.transform);
                                child.node.unityOb.transform.localPosition = Vector3.zero;
                                child.node.unityOb.transform.localRotation = Quaternion.identity;
                                child.node.unityOb.transform.localScale = Vector3.one;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Starts named sequences of the same definition when executed.
            /// </summary>
            public class CallSequence
            {
                public CommonExt common;
                public string name;

                public static CallSequence FromLib(Mech3DotNet.Types.Anim.Events.CallSequence data, Event.EventData owner)
                {
                    var sd = new CallSequence();
                    sd.common = new CommonExt(sd, owner);
                    sd.name = data.name;
                    return sd;
                }

                public void Execute()
                {
                    if (common != null)
                    {
                        if (name != null)
                        {
                            object item = null;
                            // StartRoot ignores the activation type, so both Initial and OnCall
                            // sequences start; ones already executing ignore the call.
                            if (common.topParent.sequences.TryGetValue(name, out item))
                            {
                                if (item is SeqDef)
                                {
                                    (item as SeqDef).StartRoot();
                                }
                                else if (item is List<SeqDef>)
                                {
                                    foreach (var l in item as List<SeqDef>)
                                    {
                                        l.StartRoot();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Flags the named sequences of the same definition to stop on their next Execute.
            /// </summary>
            public class StopSequence
            {
                public CommonExt common;
                public string name;

                public static StopSequence FromLib(Mech3DotNet.Types.Anim.Events.StopSequence data, Event.EventData owner)
                {
                    var sd = new StopSequence();
                    sd.common = new CommonExt(sd, owner);
                    sd.name = data.name;
                    return sd;
                }

                public void Execute()
                {
                    object item = null;
                    if (common.topParent.sequences.TryGetValue(name, out item))
                    {
                        if (item is List<SeqDef>)
                        {
                            foreach (var l in item as List<SeqDef>)
                            {
                                l.Stop();
                            }
                        }
                        else if (item is SeqDef)
                        {
                            (item as SeqDef).Stop();
                        }
                    }
                }
            }
            /// <summary>
            /// Fades the alpha of the node's materials from one opacity to another over runtime
            /// seconds.
            /// </summary>
            public class ObjectOpacityFromTo
            {
                public CommonExt common;

                public string node;
                public FloatInt opacity_from;
                public FloatInt opacity_to;
                /// <summary>
                /// Also the event's runtime, so it decides how long Execute keeps being called.
                /// </summary>
                public float runtime;
                /// <summary>
                /// Elapsed seconds of the fade, carried between calls.
                /// </summary>
                float _runtime;

                public class FloatInt
                {
                    public float f;
                    public short i;
                }

                public static ObjectOpacityFromTo FromLib(Mech3DotNet.Types.Anim.Events.ObjectOpacityFromTo data, Event.EventData owner)
                {
                    var sd = new ObjectOpacityFromTo();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    sd.runtime = data.runtime;
                    sd.opacity_from = new FloatInt() { f = data.opacityFrom.value, i = data.opacityFrom.state };
                    sd.opacity_to = new FloatInt() { f = data.opacityTo.value, i = data.opacityTo.state };

                    return sd;
                }

                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        // Elapsed time climbs toward runtime and the alpha is the matching blend.
                        // Example: runtime 2 after 0.5 s gives a blend factor of 0.25, so alpha is
                        // a quarter of the way from opacity_from.f to opacity_to.f.
                        _runtime = Mathf.MoveTowards(_runtime, runtime, Time.deltaTime);
                        MeshRenderer foundMat = common.actualNode.GetComponent<MeshRenderer>();
                        if (opacity_to != null)
                        {
                            if (opacity_from != null)
                            {
                                if (foundMat != null)
                                {
                                    foreach (var i in foundMat.materials)
                                    {
                                        i.color = new Color(i.color.r, i.color.g, i.color.b, Mathf.Lerp(opacity_from.f, opacity_to.f, _runtime / runtime));
                                    }
                                }
                            }
                        }
                    }
                }

            }

            /// <summary>
            /// Sets a fixed alpha on the node's materials each time the event runs.
            /// </summary>
            public class ObjectOpacityState
            {
                public CommonExt common;

                public bool is_set;
                public bool state;
                public float opacity;

                public static ObjectOpacityState FromLib(Mech3DotNet.Types.Anim.Events.ObjectOpacityState data, Event.EventData owner)
                {
                    var sd = new ObjectOpacityState();
                    sd.common = new CommonExt(sd, owner);
                    sd.common.name = data.node;
                    sd.opacity = data.opacity;
                    sd.state = data.state;
                    sd.is_set = data.isSet;
                    return sd;
                }
                public void Execute()
                {
                    if (common.actualNode != null)
                    {
                        MeshRenderer foundMat = common.actualNode.GetComponent<MeshRenderer>();

                        if (foundMat != null)
                        {
                            foreach (var i in foundMat.materials)
                            {
                                // Only materials that expose a _Color property are changed; the
                                // RGB values are kept.
                                if (i.HasProperty("_Color"))
                                {
                                    i.color = new Color(i.color.r, i.color.g, i.color.b, opacity);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activation kinds of a definition: the three hit kinds start it from SetHealthProcess, and
    /// Invalid is set by InvalidateAnimation.
    /// </summary>
    public enum AnimActivation
    {
        Invalid = -1,
        WeaponHit = 0,
        CollideHit,
        WeaponOrCollideHit,
        OnCall,
        OnStartup,
    }

    /// <summary>
    /// Activation kinds of a sequence; Invalid matches no Start call made in this code, so
    /// invalidated sequences never start through Start.
    /// </summary>
    public enum SeqActivation
    {
        Invalid = -1,
        Initial = 0,
        OnCall = 3,
    }
}
