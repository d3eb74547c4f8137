/*
 * Maintains a tree of nodes under one static root, where each child sits both in its parent's
 * ChildList and in a doubly linked sibling chain through Predecessor and Successor. A node counts
 * as active only while its parent chain reaches the root. Attaching a node to an active parent
 * activates it and stamps it from a global, increasing enable counter; detaching or replacing it
 * deactivates it and its subtree. Per-frame passes (Tick, PreUpdate, PostUpdate, LateUpdate2) and
 * event dispatch walk the sibling chain and skip children stamped later than a cutoff, so nodes
 * enabled partway through a pass are not visited. Events a node holds back are queued and retried
 * on each Tick, and delegate fields keep caller-owned typed lists in step as children and other
 * behaviours come and go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Serialization;
using Core;
using Scheduling;
using UnityEngine;
using Object = UnityEngine.Object;

public class ControlNode : MagicBehaviour
{
    /// <summary>
    /// For editor only
    /// </summary>
    public ScriptControlProxy EditorProxy;

    /// <summary>
    /// Invoked from Deactivate with the replacing node, or with null when the node is simply
    /// removed.
    /// </summary>
    public Action<ControlNode> OnDisableHandler;

    /// <summary>
    /// Shared by every node: created lazily by EnsureRoot, it is the top of the tree, the source of
    /// type lookups and the start of root-level dispatch.
    /// </summary>
    protected static RootNode Root;
    /// <summary>
    /// An event held back by DispatchEvent, stored with its direction so Tick can re-raise it the
    /// same way once it is no longer suppressed.
    /// </summary>
    struct DeferredEvent
    {
        public object Event;
        public bool Upward;
        public DeferredEvent(object eventMsg, bool upward)
        {
            Event = eventMsg;
            Upward = upward;
        }
    }
    /// <summary>
    /// Created on the first deferral and pruned on each Tick by EventSuppresionNotMet.
    /// </summary>
    List<DeferredEvent> m_EventSupression;
    /// <summary>
    /// Set only while RunOrderedUpdate runs UpdateOrdered; the finally block clears it even if
    /// UpdateOrdered throws.
    /// </summary>
    protected bool IsUpdating;
    /// <summary>
    /// Invoked on the parent by a child's Activate and Deactivate; filled by TrackChildren.
    /// </summary>
    Action<ControlNode> m_OnAwakeHandler;
    Action<ControlNode> m_OnDestroyHandler;
    /// <summary>
    /// Invoked by the Notify methods as they propagate down the tree; filled by TrackObjects and
    /// TrackTypedObjects.
    /// </summary>
    Action<MagicBehaviour> m_OnAwakeAllHandler;
    Action<MagicBehaviour> m_OnDestroyAllHandler;
    Action<MagicBehaviour> m_OnStartHandler;
    Action<MagicBehaviour> m_OnStartAllHandler;
    /// <summary>
    /// Stamp taken at this node's latest activation; sibling walks skip children whose stamp
    /// exceeds the walk's cutoff.
    /// </summary>
    int m_EnableTimestamp;
    /// <summary>
    /// Incremented by every Activate call on any node, so each activation gets a stamp higher than
    /// all earlier ones.
    /// </summary>
    static int m_LastEnableTimestamp;

    ControlNode m_Parent;
    ControlNode m_Predecessor;
    ControlNode m_Successor;
    /// <summary>
    /// Order here matches the Predecessor/Successor chain; every insert, replace and remove updates
    /// both together.
    /// </summary>
    public List<ControlNode> ChildList = new List<ControlNode>();
    public CallbackScheduler Timer = new CallbackScheduler();

    public int EnableTimestamp { get { return ( m_EnableTimestamp ); } private set { m_EnableTimestamp = ( value ); } }
    public static int LastEnableTimestamp { get { return ( m_LastEnableTimestamp ); } private set { m_LastEnableTimestamp = ( value ); } }
    public ControlNode Parent { get { return ( m_Parent ); } private set { m_Parent = ( value ); } }
    public ControlNode Predecessor { get { return ( m_Predecessor ); } private set { m_Predecessor = ( value ); } }
    public ControlNode Successor { get { return ( m_Successor ); } private set { m_Successor = ( value ); } }

    /// <summary>
    /// Non-root nodes make sure the root exists. A node starts disabled and becomes enabled only
    /// when Activate runs after it is attached to an active parent.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if (!(this is RootNode))
        {
            EnsureRoot();
        }

        enabled = false;
    }
    public override void OnDestroy()
    {
        // Detaching through the parent deactivates the node and unlinks its siblings before the
        // behaviour goes away; a node with no parent skips this.
        if (Parent != null)
        {
            RemoveSelf();
        }

        base.OnDestroy();
    }
    /// <summary>
    /// Sealed, so subclasses react through OnActivate and OnDeactivate; enabled is switched by
    /// Activate and Deactivate.
    /// </summary>
    public sealed override void OnDisable()
    {
        base.OnDisable();
    }
    public sealed override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// Appends after the current last child.
    /// </summary>
    public virtual void AddChild(ControlNode child)
    {
        InsertChild(child, ChildList.Count);
    }

    /// <summary>
    /// Rejects a child that is already active. Otherwise it links the child into both the list and
    /// the sibling chain, then sets Parent.
    /// </summary>
    public virtual void InsertChild(ControlNode child, int indexInChildList)
    {
        Globals.TraceCategoryMessage(LogCat.STATE, "add " + child.GetType().FullName + " to " + GetType().FullName, null);
        if (child.IsActive())
        {
            Globals.AssertFail("GuiState.AddChild('" + child + "'): state already active");
            return;
        }

        // Any index past the end appends. Example: with [A, B], inserting C at 1 sets
        // C.Predecessor = A, C.Successor = B, A.Successor = C and B.Predecessor = C, giving [A, C,
        // B].
        indexInChildList = Math.Min(ChildList.Count, indexInChildList);
        child.Successor = indexInChildList >= ChildList.Count ? null : ChildList[indexInChildList];
        child.Predecessor = indexInChildList <= 0 ? null : ChildList[indexInChildList - 1];
        if (indexInChildList > 0)
        {
            ChildList[indexInChildList - 1].Successor = child;
        }
        if (indexInChildList < ChildList.Count)
        {
            ChildList[indexInChildList].Predecessor = child;
        }

        ChildList.Insert(indexInChildList, child);

        child.Parent = this;

        // Only an active parent activates the child now; otherwise the child is activated later,
        // when this node's own Activate walks its children.
        if (IsActive())
        {
            child.Activate(null);
            OnChildAdded(child);
        }
    }

    /// <summary>
    /// Compares with != against each entry; if existingState is not a child of this node, nothing
    /// is inserted and nothing is reported.
    /// </summary>
    public virtual void InsertChildBefore(ControlNode child, ControlNode existingState)
    {
        for (int i = 0; i < ChildList.Count; ++i)
        {
            if (ChildList[i] != existingState)
            {
                continue;
            }

            InsertChild(child, i);
            return;
        }
    }

    /// <summary>
    /// Asks the root for every behaviour of the type, attaches each ControlNode among them as a
    /// child of this node, then hands the list to TrackChildren so it follows later activations and
    /// deactivations. With no match, an empty list is still tracked and returned.
    /// </summary>
    protected List<ControlNode> FindNodesOfType(Type type)
    {
        List<ControlNode> newNodes;
        List<MagicBehaviour> listOfNodes = Root.FindNodesOfType(type);
        if (listOfNodes == null || listOfNodes.Count == 0)
        {
            newNodes = new List<ControlNode>();
        }
        else
        {
            newNodes = listOfNodes.OfType<ControlNode>().ToList();
            foreach (var node in newNodes)
            {
                AddChild(node);
            }
        }
        TrackChildren(newNodes);

        return newNodes;
    }
    /// <summary>
    /// Attaches the T components found on obj and its descendants in the order returned, then keeps
    /// the same list updated through TrackChildren.
    /// </summary>
    public List<T> AddNodesFromGameObject<T>(GameObject obj) where T : ControlNode
    {
        List<T> newNodes = Globals.GetComponentsInChildrenList<T>(obj);
        foreach (var node in newNodes)
        {
            AddChild(node);
        }

        TrackChildren(newNodes);

        return newNodes;
    }

    /// <summary>
    /// Goes through FindNodesOfType, so it attaches the found nodes as a side effect; the returned
    /// list is a filtered copy, not the tracked one.
    /// </summary>
    public List<T> GetChildrenOfType<T>() where T : ControlNode
    {
        List<ControlNode> nodes = FindNodesOfType(typeof (T));
        return nodes.OfType<T>().ToList();
    }

    /// <summary>
    /// Asserts and returns null when no node of the type exists; with several, FindSingletonNode
    /// picks the first.
    /// </summary>
    public T AddSingletonNode<T>() where T : ControlNode
    {
        ControlNode singletonNode = FindSingletonNode(typeof (T));
        if (singletonNode == null)
        {
            Globals.AssertFail("ControlNode.AddSingletonNode: singleton node " + typeof (T).Name + " not found");
            return null;
        }
        AddChild(singletonNode);
        return singletonNode as T;
    }

    /// <summary>
    /// Root must already exist (EnsureRoot). Dispatch starts at the root with the latest enable
    /// stamp as cutoff.
    /// </summary>
    public static bool RaiseEventFromRoot(object eventMsg, bool upward = true)
    {
        return Root.RaiseEvent(eventMsg, upward, true);
    }

    /// <summary>
    /// Mirrors the tree as GameObjects for inspection. The root reuses its own object when the
    /// EditorHierarchy flag is on; any other node creates an object named after its type under its
    /// parent's proxy, and stops if the parent has none, so proxies form top-down from the root. A
    /// node that already has a proxy returns at once.
    /// </summary>
    public void CreateEditorProxy()
    {
        if (EditorProxy != null)
        {
            return;
        }

        GameObject thisGO;
        if (this == Root && Globals.IsRuntimeFlagEnabled(FeatureFlags.EditorHierarchy))
        {
            // Root state go is empty, so use it for the root for editor hierarchy without needing special extra dummy GO
            thisGO = gameObject;
        }
        else
        {
            if (Parent == null || Parent.EditorProxy == null)
            {
                return;
            }
            thisGO = new GameObject(GetType().Name);
            thisGO.transform.parent = Parent.EditorProxy.transform;
        }

        EditorProxy = thisGO.AddComponent(typeof(ScriptControlProxy)) as ScriptControlProxy;
        Globals.Assert(EditorProxy != null);
        if (EditorProxy != null)
        {
            EditorProxy.ControlNode = this;
        }

        foreach (ControlNode child in ChildList)
        {
            child.CreateEditorProxy();
        }
    }

    /// <summary>
    /// Searches direct children only and returns the first match in list order, or null.
    /// </summary>
    public ControlNode FindChild(Predicate<ControlNode> comparator)
    {
        return ChildList.FirstOrDefault(current => comparator(current));
    }
    public virtual void OnPreUpdate()
    {
    }

    /// <summary>
    /// Uses the List indexer, so an index outside 0..Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    public ControlNode GetChild(int index)
    {
        return ChildList[index];
    }

    /// <summary>
    /// Reports the lowest phase by enum order across the whole subtree, and FINISHED when there are
    /// no children. Example: children reporting FINISHED and a lower phase give that lower phase.
    /// </summary>
    public virtual LoadingPhase GetLoadingPhase()
    {
        LoadingPhase childState = LoadingPhase.FINISHED;
        foreach (ControlNode child in ChildList)
        {
            LoadingPhase newChildState = child.GetLoadingPhase();
            if (newChildState < childState)
            {
                childState = newChildState;
            }
        }
        return childState;
    }

    /// <summary>
    /// Creates a persistent object that hosts the RootNode and activates it. The root has no
    /// parent, so Activate stops after OnActivate.
    /// </summary>
    public static void EnsureRoot()
    {
        if (Root != null)
        {
            return;
        }
        var go = new GameObject("_ControlRoot");
        DontDestroyOnLoad(go);
        Root = go.AddComponent(typeof (RootNode)) as RootNode;
        Root.Activate(null);
    }

    public static RootNode GetRoot()
    {
        return Root;
    }
    /// <summary>
    /// Returns null when there is no root or no match. Several matches trigger an assert and the
    /// first is used; the as cast yields null if that first match is not a ControlNode.
    /// </summary>
    protected static ControlNode FindSingletonNode(Type type)
    {
        if (Root == null)
        {
            return null;
        }

        List<MagicBehaviour> result = Root.FindNodesOfType(type);
        if (result == null || result.Count == 0)
        {
            return null;
        }

        if (result.Count > 1)
        {
            Globals.AssertFail("ControlNode.GetSingletonNode: singleton node " + type.Name + " not unique, using first state found");
        }
        return result[0] as ControlNode;
    }

    public virtual void RunOrderedUpdate()
    {
        IsUpdating = true;
        try
        {
            UpdateOrdered();
        }
        finally
        {
            IsUpdating = false;
        }
    }// RunOrderedUpdate

    // Calls the action on each attached child whose enable timestamp is not newer than the given one
    public void ForEachChildUpTo(Action<ControlNode> nodeAction, int maxTimestampToUpdate)
    {
        // Walks the Successor links rather than list indices. A child removed by the action keeps
        // its own Successor, so the walk still reaches the next sibling. Children activated during
        // the walk carry a newer stamp than the cutoff and are skipped, as are children whose
        // Parent has been cleared. Example: with a cutoff of 10, a child stamped 12 is not
        // visited.
        if (ChildList != null && ChildList.Count > 0)
        {
            // Recursive update needs to handle states being added, removed and this activation or deactivation of state after update starts and successors/preddecessors refresh
            for (ControlNode child = ChildList[0]; child != null; child = child.Successor)
            {
                if (child.Parent == null || child.EnableTimestamp > maxTimestampToUpdate)
                {
                    continue;
                }

                nodeAction(child);
            }
        }
    }// ForEachChildUpTo

    /// <summary>
    /// Runs the node's own hook first, then recurses into children in list order, using
    /// RootNode.LatestTimestampToUpdate as the cutoff.
    /// </summary>
    public virtual void PreUpdate()
    {
        OnPreUpdate();

        ForEachChildUpTo(child => child.PreUpdate(), RootNode.LatestTimestampToUpdate);
    }// PreUpdate

    public virtual void PostUpdate()
    {
        OnPostUpdate();

        ForEachChildUpTo(child => child.PostUpdate(), RootNode.LatestTimestampToUpdate);
    }// PostUpdate

    // Sends event and records it into list so new states can get events that were send in past
    public bool RaiseEvent(object msgEvent, bool upward = true, bool recordIfSuppressed = true)
    {
        // The cutoff is LastEnableTimestamp, so every node activated so far can receive the event.
        return DispatchEvent(msgEvent, LastEnableTimestamp, upward, recordIfSuppressed);
    }// RaiseEvent

    /// <summary>
    /// Steps run in order: defer the event if suppressed, drop it if the node is detached, offer it
    /// to the node's own OnEvent, then pass it to children. Upward walks children from last to
    /// first and downward from first to last. Children receive recordIfSuppressed false, so only
    /// the node where dispatch began queues a deferred event. Returns true once anything consumes
    /// the event.
    /// </summary>
    protected virtual bool DispatchEvent(object msgEvent, int maxActiveStateTimestamp, bool upward = true, bool recordIfSuppressed = true)
    {
        if (recordIfSuppressed && ShouldSuppressEvent(msgEvent))
        {
            if (m_EventSupression == null)
            {
                m_EventSupression = new List<DeferredEvent>();
            }
            m_EventSupression.Add(new DeferredEvent(msgEvent, upward));
            return false;
        }

        // A node that is neither the root nor attached reports an error and drops the event.
        if (this != Root && Parent == null)
        {
            Globals.ReportError("state " + GetType().Name + " disabled, suppressing event " + msgEvent, null);
            return false;
        }

        bool isEventUsed = false;
        OnEvent(msgEvent, ref isEventUsed);
        if (isEventUsed)
        {
            return true;
        }

        // The closure shares isEventUsed, so after one child consumes the event the rest of the
        // walk calls nothing.
        Action<ControlNode> nodeAction = (child) =>
        {
            if (!isEventUsed)
            {
                isEventUsed = child.DispatchEvent(msgEvent, maxActiveStateTimestamp, upward, false);
            }
        };

        if (upward)
        {
            ForEachChildBackward(nodeAction, maxActiveStateTimestamp);
        }
        else
        {
            ForEachChildUpTo(nodeAction, maxActiveStateTimestamp);
        }

        return isEventUsed;
    }// DispatchEvent
    /// <summary>
    /// Runs this node's handler first, then recurses depth-first through every descendant.
    /// </summary>
    protected internal void NotifyObjectAdded(MagicBehaviour child)
    {
        if (m_OnAwakeAllHandler != null)
        {
            m_OnAwakeAllHandler(child);
        }

        foreach (var node in ChildList)
        {
            node.NotifyObjectAdded(child);
        }
    }
    protected internal void NotifyObjectDisabled(MagicBehaviour child)
    {
        if (m_OnDestroyAllHandler != null)
        {
            m_OnDestroyAllHandler(child);
        }

        foreach (var node in ChildList)
        {
            node.NotifyObjectDisabled(child);
        }
    }
    protected internal void NotifyObjectEnabled(MagicBehaviour child)
    {
        if (m_OnStartHandler != null)
        {
            m_OnStartHandler(child);
        }

        foreach (var node in ChildList)
        {
            node.NotifyObjectEnabled(child);
        }
    }

    /// <summary>
    /// Invokes m_OnStartAllHandler, which TrackObjects fills with the callback that removes entries
    /// from the tracked list.
    /// </summary>
    public void NotifyObjectRemoved(MagicBehaviour child)
    {
        if (m_OnStartAllHandler != null)
        {
            m_OnStartAllHandler(child);
        }

        foreach (var node in ChildList)
        {
            node.NotifyObjectRemoved(child);
        }
    }

    // Same as ForEachChildUpTo, but walks the children from the last one to the first one
    public void ForEachChildBackward(Action<ControlNode> nodeAction, int maxTimestampToUpdate)
    {
        if (ChildList != null && ChildList.Count > 0)
        {
            // Starts at the last child and follows Predecessor links, with the same skip rules as
            // ForEachChildUpTo.
            for (ControlNode child = ChildList[ChildList.Count - 1]; child != null; child = child.Predecessor)
            {
                if (child.Parent == null || child.EnableTimestamp > maxTimestampToUpdate)
                {
                    continue;
                }

                nodeAction(child);
            }
        }
    }// ForEachChildBackward

    public void LateUpdate2()
    {
        // Own hook first, then children in list order, using the same cutoff as PreUpdate.
        OnLateUpdate();

        ForEachChildUpTo(child => child.LateUpdate2(), RootNode.LatestTimestampToUpdate);
    }// LateUpdate2

    /// <summary>
    /// Order: retry deferred events, run due timers, run the node's own UpdateOrdered, then tick
    /// children.
    /// </summary>
    public virtual void Tick()
    {
        if (m_EventSupression != null)
        {
            // EventSuppresionNotMet re-raises each event that is no longer suppressed and drops it
            // from the queue; events still suppressed stay queued.
            m_EventSupression.RemoveAll(EventSuppresionNotMet);
        }

        if (Timer != null)
        {
            Timer.Update();
        }

        UpdateOrdered();

        ForEachChildUpTo(child => child.Tick(), RootNode.LatestTimestampToUpdate);
    }// Tick

    /// <summary>
    /// Recurses up the parent chain, so the cost grows with depth; true only when the chain ends at
    /// Root.
    /// </summary>
    public bool IsActive()
    {
        return this == Root ||
                (Parent != null && Parent.IsActive());
    }

    /// <summary>
    /// A true result makes ShouldSuppressEvent defer the event instead of dispatching it.
    /// </summary>
    public virtual bool CanHandleEvent(object msg)
    {
        return false;
    }

    public virtual void OnPostUpdate()
    {
    }

    // newState is null when the child was removed
    protected virtual void OnChildChanged(ControlNode childState, ControlNode newState)
    {
    }

    public virtual void OnChildAdded(ControlNode child)
    {
    }

    public virtual void OnChildRemoved(ControlNode child)
    {
    }

    public virtual void OnDeactivate()
    {
    }

    public virtual void OnActivate()
    {
    }

    /// <summary>
    /// Setting isEventConsumed to true stops DispatchEvent from passing the event to children.
    /// </summary>
    public virtual void OnEvent(object msg, ref bool isEventConsumed)
    {
    }
    // Debug method
    public void PrintTree(string prefix = "")
    {
        Globals.LogDefault(prefix + name);
        foreach (ControlNode child in ChildList)
        {
            child.PrintTree(prefix + "-");
        }
    }

    /// <summary>
    /// Destroys children's proxies first, then this node's proxy object, and clears the reference.
    /// </summary>
    void DestroyEditorProxy()
    {
        if (EditorProxy == null)
        {
            return;
        }

        foreach (ControlNode child in ChildList)
        {
            child.DestroyEditorProxy();
        }

        Destroy(EditorProxy.gameObject);
        EditorProxy = null;
    }

    /// <summary>
    /// True when this node, or recursively any direct child of type State, reports it can handle
    /// the event; children of other types are not consulted.
    /// </summary>
    bool ShouldSuppressEvent(object msgEvent)
    {
        if (CanHandleEvent(msgEvent))
        {
            return true;
        }

        return (ChildList.OfType<State>().Any(child => child.ShouldSuppressEvent(msgEvent)));
    }

    /// <summary>
    /// Ignores behaviours that are not T. No duplicate check is made, so the same object can be
    /// added twice.
    /// </summary>
    void CollectObjectsOfTypeFromChild<T>(MagicBehaviour child, List<T> childsOfType, Action<T> onOfType) where T : MagicBehaviour
    {
        var behaviourOfType = child as T;
        if (behaviourOfType == null)
        {
            return;
        }
        childsOfType.Add(behaviourOfType);
        if (onOfType != null)
        {
            onOfType(behaviourOfType);
        }
    }

    void RemoveObjectsOfType<T>(MagicBehaviour child, List<T> childsOfType, Action<T> onOfType) where T : MagicBehaviour
    {
        var behaviourOfType = child as T;
        // The object cast compares the raw reference, avoiding UnityEngine.Object's overloaded ==,
        // so a destroyed component that is still referenced is removed too. List.Remove drops only
        // the first occurrence.
        if ((object)behaviourOfType == null)
        {
            return;
        }
        childsOfType.Remove(behaviourOfType);
        if (onOfType != null)
        {
            onOfType(behaviourOfType);
        }
    }
    public void TrackObjects<T>(List<T> childsOfType) where T : MagicBehaviour
    {
        TrackObjects(childsOfType, null, null);
    }
    /// <summary>
    /// Each call adds handlers with +=, so repeated calls stack callbacks. Collection runs on
    /// awake-all and removal on start-all; the same list is also registered with the root.
    /// </summary>
    public void TrackObjects<T>(List<T> childsOfType, Action<T> onStart, Action<T> onDestroy) where T : MagicBehaviour
    {
        m_OnAwakeAllHandler += (child) =>
        {
            CollectObjectsOfTypeFromChild(child, childsOfType, onStart);
        };

        m_OnStartAllHandler += (child) =>
        {
            RemoveObjectsOfType(child, childsOfType, onDestroy);
        };

        GetRoot().TrackObjects(childsOfType);
    }

    public void TrackTypedObjects<T>(List<T> childsOfType) where T : MagicBehaviour
    {
        TrackTypedObjects(childsOfType, null, null);
    }
    /// <summary>
    /// Collects on start and removes on destroy-all; the root's TrackChildren then resets the list
    /// to the root's direct children of type T.
    /// </summary>
    public void TrackTypedObjects<T>(List<T> childsOfType, Action<T> onStart, Action<T> onDestroy) where T : MagicBehaviour
    {
        m_OnStartHandler += (child) =>
        {
            CollectObjectsOfTypeFromChild(child, childsOfType, onStart);
        };

        m_OnDestroyAllHandler += (child) =>
        {
            RemoveObjectsOfType(child, childsOfType, onDestroy);
        };

        GetRoot().TrackChildren(childsOfType);
    }
    /// <summary>
    /// Resets the list to the current direct children of type T, then keeps it updated as children
    /// activate and deactivate. Deactivate clears these handlers.
    /// </summary>
    public void TrackChildren<T>(List<T> childsOfType) where T : MagicBehaviour
    {
        m_OnAwakeHandler += (child) =>
        {
            CollectObjectsOfTypeFromChild<T>(child, childsOfType, null);
        };

        m_OnDestroyHandler += (child) =>
        {
            RemoveObjectsOfType<T>(child, childsOfType, null);
        };

        childsOfType.Clear();
        childsOfType.AddRange(ChildList.OfType<T>());
    }

    /// <summary>
    /// Removes index 0 repeatedly, which relies on each RemoveChild shrinking the list.
    /// </summary>
    public void RemoveAllChildren()
    {
        while (ChildList.Count > 0)
        {
            RemoveChild(ChildList[0]);
        }
    }

    /// <summary>
    /// A non-null child is detached through its own ReplaceNode(null), which goes through the
    /// child's own Parent, not necessarily this node.
    /// </summary>
    public void RemoveChild(ControlNode child)
    {
        string childName = child != null ? child.GetType().Name : "null";
        Globals.TraceCategoryMessage(LogCat.STATE, "remove child " + childName + " from " + GetType().Name, null);
        if (child != null)
        {
            child.ReplaceNode(null);
        }
        else
        {
            object nullCheck = child;
            Globals.AssertFail(nullCheck == null ? "ControlNode.RemoveChild: child is null " : "ControlNode.RemoveChild: removing already destroyed object of type " + nullCheck.GetType().Name);
            int index = ChildList.IndexOf(child);
            if (index >= 0)
            {
                RemoveChildAt(index);
            }
        }
    }
    /// <summary>
    /// Finds and removes the first child of type T repeatedly until none is left.
    /// </summary>
    public void RemoveChildrenOfType<T>()
    {
        while (true)
        {
            var childOfType = ChildList.Find(i => i is T);
            if (childOfType == null)
            {
                return;
            }
            RemoveChild(childOfType);
        }
    }

    public virtual void RemoveSelf()
    {
        if (Parent == null)
        {
            Globals.AssertFail("GuiState.RemoveSelf: '" + this + "' has no super state set");
            return;
        }
        Parent.RemoveChild(this);
    }

    /// <summary>
    /// Passing null removes this node; otherwise newState takes this node's slot in the parent.
    /// </summary>
    protected virtual void ReplaceNode(ControlNode newState)
    {
        if (Parent == null)
        {
            Globals.AssertFail("ControlNode.ReplaceNode: ControlNode " + GetType().Name + " has no parent! Can not replace with " + (newState == null ? "null" : newState.GetType().Name));
            return;
        }

        Parent.ChangeSubStateForAllPlacesWhereSelfIsReferenced(this, newState);
    }

    /// <summary>
    /// Order: disable, run OnDeactivate, tell OnDisableHandler about the replacement, clear
    /// leftover timers with an assert, let the parent's tracked lists drop this node, clear the
    /// awake, start-all and per-child handlers, destroy the proxy, then deactivate children that
    /// still point here.
    /// </summary>
    protected virtual void Deactivate(ControlNode newState)
    {
        enabled = false;

        OnDeactivate();
        if (OnDisableHandler != null)
        {
            OnDisableHandler(newState);
        }

        if (!Timer.IsEmpty())
        {
            Globals.AssertFail("GuiState " + GetType().Name + " with scheduled timers deactivated");
            CancelTimers();
        }
        if (Parent != null && Parent.m_OnDestroyHandler != null)
        {
            Parent.m_OnDestroyHandler(this);
        }

        m_OnAwakeAllHandler = null;
        m_OnStartAllHandler = null;
        m_OnAwakeHandler = null;
        m_OnDestroyHandler = null;

        DestroyEditorProxy();

        // Works on a copy because deactivating children can change ChildList.
        List<ControlNode> childListClone = ChildList.ToList();
        foreach (ControlNode child in childListClone.Where(t => t != null && t.Parent == this))
        {
            child.Deactivate(null);
        }
    }

    protected virtual void Activate(ControlNode previousState)
    {
        // this needs to be first statement to guarantee correct timestamps within parent state in case they are used
        LastEnableTimestamp = LastEnableTimestamp + 1;
        // Example: if LastEnableTimestamp is 7, this node gets 8, and its first two children then
        // get 9 and 10 in sibling order.
        EnableTimestamp = LastEnableTimestamp;

        enabled = true;

        // Parent is already set, so this node is active during OnActivate, and InsertChild
        // activates any child added there at once. The snapshot keeps those children from being
        // activated a second time below.
        var childrenBeforeStateChange = ChildList.ToArray();

        OnActivate();

        // Only the root reaches this with no parent; it is not queued or mirrored here.
        if (Parent == null)
        {
            return;
        }
        RootNode.QueueOrderedUpdate(this);

        // Adds this node to the parent's TrackChildren lists.
        if (this != Root && Parent.m_OnAwakeHandler != null)
        {
            Parent.m_OnAwakeHandler(this);
        }

        // Needs the parent's proxy, which the parent built in its own Activate before reaching its
        // children.
        CreateEditorProxy();

        // Only children that were attached before activation started get activated here
        if (ChildList.Count > 0)
        {
            for (ControlNode child = ChildList[0]; child != null; child = child.Successor)
            {
                if (!childrenBeforeStateChange.Contains(child))
                {
                    continue;
                }
                child.Activate(null);
            }
        }
    }

    public virtual void CancelTimers()
    {
        Timer.ClearAll();
    }

    protected virtual void OnLateUpdate()
    {
    }

    public virtual void UpdateOrdered()
    {
    }

    /// <summary>
    /// Deactivates and detaches existingState, removes its whole subtree, then either puts newState
    /// in the same slot or removes the slot. The parent's hooks run only while this node is active.
    /// </summary>
    void ChangeSubStateForAllPlacesWhereSelfIsReferenced(ControlNode existingState, ControlNode newState)
    {
        if (newState != null && newState.IsActive() && existingState != newState)
        {
            Globals.AssertFail("GuiState.ChangeSubState('" + newState + "'): state already active");
            return;
        }

        // A node that is not in this list is reported and nothing changes.
        int indexInSuperStateList = ChildList.IndexOf(existingState);
        if (indexInSuperStateList < 0)
        {
            Globals.AssertFail("GuiState.ChangeSubState('" + newState + "'): previousState '" + existingState + "' not found");
            return;
        }

        if (existingState.IsActive())
        {
            existingState.Deactivate(newState);
        }

        existingState.Parent = null;
        // Detaches every descendant of the outgoing node, each through its own removal path.
        existingState.RemoveAllChildren();

        if (newState != null)
        {
            // Links are read from the outgoing node before its slot is overwritten. Example:
            // replacing B in [A, B, C] with D sets D's links to A and C, A.Successor = D and
            // C.Predecessor = D.
            newState.Successor = ChildList[indexInSuperStateList].Successor;
            newState.Predecessor = ChildList[indexInSuperStateList].Predecessor;
            ChildList[indexInSuperStateList] = newState;
            if (indexInSuperStateList > 0)
            {
                ChildList[indexInSuperStateList - 1].Successor = newState;
            }
            if ((indexInSuperStateList + 1) < ChildList.Count)
            {
                ChildList[indexInSuperStateList + 1].Predecessor = newState;
            }

            newState.Parent = this;

            // The new node is activated with the old one passed as previousState.
            if (IsActive())
            {
                newState.Activate(existingState);
            }
        }
        else
        {
            RemoveChildAt(indexInSuperStateList);
        }

        if (IsActive())
        {
            if (newState == null)
            {
                OnChildRemoved(existingState);
            }
            else
            {
                OnChildChanged(existingState, newState);
            }
        }
    }

    /// <summary>
    /// Relinks the neighbours around the gap but leaves the removed node's own links as they were.
    /// Example: removing index 1 from [A, B, C] leaves [A, C] with A.Successor = C and
    /// C.Predecessor = A; removing the last entry gives the new last entry a null Successor.
    /// </summary>
    void RemoveChildAt(int index)
    {
        ChildList.RemoveAt(index);
        if (index > 0)
        {
            ChildList[index - 1].Successor = index >= ChildList.Count ? null : ChildList[index];
        }
        if (index < ChildList.Count)
        {
            ChildList[index].Predecessor = index <= 0 ? null : ChildList[index - 1];
        }
    }

    /// <summary>
    /// Predicate for RemoveAll: once the event is no longer suppressed it is re-raised in its
    /// original direction and returns true so it leaves the queue.
    /// </summary>
    bool EventSuppresionNotMet(DeferredEvent suppression)
    {
        if (!ShouldSuppressEvent(suppression.Event))
        {
            RaiseEvent(suppression.Event, suppression.Upward, true);
            return true;
        }
        return false;
    }// EventSuppresionNotMet
}
