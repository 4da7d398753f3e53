// Stand-in for PlayMaker's PlayMakerFSM component, PlayMakerGlobals and helpers (the real library can't be had here).
// See stubs/PlayMaker/Fsm.cs for how code builds and runs an FSM.
using System;
using System.Collections.Generic;
using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// The component that runs one Fsm on its game object: Awake binds it, Start starts it, and each frame
/// runs the active state's actions. Disabling stops it when Fsm.RestartOnEnable is set (the default);
/// enabling again starts it from its start state.
/// </summary>
public partial class PlayMakerFSM : MonoBehaviour, ISerializationCallbackReceiver
{
    private static readonly List<PlayMakerFSM> fsmList = new List<PlayMakerFSM>();

    [SerializeField]
    private Fsm fsm = new Fsm();
    [NonSerialized]
    private bool startCalled;

    public PlayMakerFSM()
    {
        fsm.Owner = this;
    }

    public Fsm Fsm
    {
        get { return fsm; }
    }

    public FsmVariables FsmVariables
    {
        get { return fsm.Variables; }
    }

    public FsmState[] FsmStates
    {
        get { return fsm.States; }
    }

    public string ActiveStateName
    {
        get { return fsm.ActiveStateName; }
    }

    /// <summary>Calls OnPreprocess of every action once.</summary>
    public void Preprocess()
    {
        Fsm.Preprocess();
    }

    /// <summary>Sends an event by name to this FSM.</summary>
    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }

    private void Awake()
    {
        fsm.Init(this);
    }

    public void OnBeforeSerialize()
    {
    }

    /// <summary>On a copy (Instantiate) the field still holds the original's Fsm: take a copy of it.</summary>
    public void OnAfterDeserialize()
    {
        if (fsm != null && fsm.Owner != this)
        {
            fsm = fsm.CloneFor(this);
        }
    }

    private void OnEnable()
    {
        if (!fsmList.Contains(this))
        {
            fsmList.Add(this);
        }
        if (startCalled && !fsm.Started)
        {
            fsm.Start();
        }
    }

    private void Start()
    {
        startCalled = true;
        if (!fsm.Started || fsm.ActiveState == null)
        {
            fsm.Start();
        }
    }

    private void Update()
    {
        fsm.Update();
    }

    private void FixedUpdate()
    {
        fsm.FixedUpdate();
    }

    private void LateUpdate()
    {
        fsm.LateUpdate();
    }

    private void OnDisable()
    {
        fsmList.Remove(this);
        if (fsm.RestartOnEnable)
        {
            fsm.Stop();
        }
    }

    private void OnDestroy()
    {
        fsmList.Remove(this);
    }
}

/// <summary>The global FSM variables (a plain object here; the real one is an asset).</summary>
public partial class PlayMakerGlobals
{
    private static PlayMakerGlobals instance;
    private FsmVariables variables = new FsmVariables();

    public static PlayMakerGlobals Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PlayMakerGlobals();
            }
            return instance;
        }
    }

    public FsmVariables Variables
    {
        get { return variables; }
        set { variables = value ?? new FsmVariables(); }
    }
}

/// <summary>A helper component forwarding FixedUpdate to the FSMs of its object (the FSMs here run FixedUpdate themselves).</summary>
public partial class PlayMakerFixedUpdate : MonoBehaviour
{
}

public static partial class PlayMakerUtils
{
    /// <summary>Sends the event to every PlayMakerFSM on target.</summary>
    public static void SendEventToGameObject(PlayMakerFSM fromFsm, GameObject target, string fsmEvent)
    {
        SendEventToGameObject(fromFsm, target, fsmEvent, false);
    }

    public static void SendEventToGameObject(PlayMakerFSM fromFsm, GameObject target, string fsmEvent, bool includeChildren)
    {
        if (target == null || string.IsNullOrEmpty(fsmEvent))
        {
            return;
        }
        PlayMakerFSM[] fsms = includeChildren ? target.GetComponentsInChildren<PlayMakerFSM>() : target.GetComponents<PlayMakerFSM>();
        Fsm.EventData.SentByGameObject = fromFsm == null ? null : fromFsm.gameObject;
        Fsm.EventData.SentByFsm = fromFsm == null ? null : fromFsm.Fsm;
        foreach (PlayMakerFSM fsm in fsms)
        {
            fsm.Fsm.Event(fsmEvent);
        }
    }
}

namespace HutongGames.PlayMaker
{
    public static partial class FsmDebugUtility
    {
        public static void Log(string text, bool frameCount = false)
        {
            Debug.Log(frameCount ? "(" + Time.frameCount + ") " + text : text);
        }

        public static void Log(Fsm fsm, string text, bool frameCount = false)
        {
            Log((fsm == null ? string.Empty : fsm + ": ") + text, frameCount);
        }
    }

    public static partial class ActionHelpers
    {
        /// <summary>A random index, each index drawn with probability weight / sum of weights; -1 when all weights are 0.</summary>
        public static int GetRandomWeightedIndex(FsmFloat[] weights)
        {
            float total = 0f;
            foreach (FsmFloat weight in weights)
            {
                total += weight.Value;
            }
            float random = UnityEngine.Random.Range(0f, total);
            for (int i = 0; i < weights.Length; i++)
            {
                if (random < weights[i].Value)
                {
                    return i;
                }
                random -= weights[i].Value;
            }
            return -1;
        }

        /// <summary>The layer mask of the given layers (inverted when invert), or -1 (all) when none is given.</summary>
        public static int LayerArrayToLayerMask(FsmInt[] layers, bool invert)
        {
            int mask = 0;
            foreach (FsmInt layer in layers)
            {
                mask |= 1 << layer.Value;
            }
            if (invert)
            {
                mask = ~mask;
            }
            return mask == 0 ? -1 : mask;
        }
    }

    public static partial class ReflectionUtils
    {
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>The type of that full name in any loaded assembly, or null.</summary>
        public static Type GetGlobalType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            Type type;
            if (typeCache.TryGetValue(typeName, out type))
            {
                return type;
            }
            type = Type.GetType(typeName);
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            typeCache[typeName] = type;
            return type;
        }
    }
}
