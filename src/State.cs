/*
 * Base class for singleton states that form a tree of control nodes. Each concrete state type
 * exists once: GetOrCreateState finds it or creates it under a persistent root object, and a state
 * changes to another by replacing itself in its parent. A state keeps its own queue of scene,
 * bundle, DLC bundle and post-loading requests made through AssetBundleManager; the manager's
 * callbacks mark each entry finished or failed, and once nothing is pending the state reports
 * either success or a failure report. Input events go to the base node first, then to the attached
 * GUI layout, then to the escape, confirm and cancel hooks. Static passes over the tree compute
 * modal blocking and button flags.
 */
using Core;
using App.Serialization;
using Markup;
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public abstract class State : ControlNode {
  #region Fields

  /// <summary>
  /// Read by UpdateModalState: a modal state disables all earlier sibling states and their
  /// subtrees.
  /// </summary>
  public bool                         IsModal                       = false;
  public bool                         LastMenuBar                   = false;

  public bool                         IsSubState                    = false;

  /// <summary>
  /// Lets OnEvent deliver escape to OnEscapeEvent even while this state has children; otherwise
  /// only a leaf state receives it.
  /// </summary>
  public bool                         AlwaysReceiveKeyEscEvent      = false;

  public State                        PreviousState;

  /// <summary>
  /// Static result of the last UpdateButtonsDeactivated pass, shared by all states.
  /// </summary>
  public static bool                  ButtonsDeactivated            { get; private set; }

  /// <summary>
  /// Static result of the last UpdateButtonsDisabled pass, shared by all states.
  /// </summary>
  public static bool                  ButtonsDisabled               { get; private set; }

  public bool                         IsDisabledByModalState        { get; private set; }

  public bool                         IsLateEnabled                 { get; private set; }

  public GuiLayout                    RootControl                   { get; private set; }

  public bool                         IsGuiActionKeyBlocked         { get; protected set; }
  
  /// <summary>
  /// Shared parent object for every state created by GetOrCreateState. It is made on first use and
  /// kept across scene loads.
  /// </summary>
  public static GameObject            StateRoot                     { get; private set; }

  /// <summary>
  /// Set through SetDeactivatesButtons. While true, OnEvent swallows key and input bindings, and
  /// UpdateButtonsDeactivated reports true.
  /// </summary>
  private bool                        _enabledViaModal;
  /// <summary>
  /// Set through SetDisablesButtons and read by UpdateButtonsDisabled.
  /// </summary>
  private bool                        _disabledViaModal;
  /// <summary>
  /// True only while ReplaceNode runs. SetTargetStateHandler uses it to defer its callback until
  /// the replacement has settled.
  /// </summary>
  protected bool                      IsReplacingChild              = false;
  private bool                        _wasDisabledOnAwake;
  
  /// <summary>
  /// One-shot handler stored on the parent state by a child's SetTargetStateHandler. OnChildChanged
  /// consumes it, together with the filter below.
  /// </summary>
  private Action<State>               _targetStateChangedAction;
  private Predicate<State>            _stateLeaveTarget;

  private enum ResourceKind {
    Scene      = 0,
    Bundle     = 1,
    PostAction = 2,
    DlcBundle  = 3
  }

  /// <summary>
  /// One queued load request. It is identified by Name and Kind only, so a request of the same name
  /// and kind cannot be queued twice while the list exists.
  /// </summary>
  private class LoadingResource {
    public enum State {
      PENDING,
      FINISHED,
      FAILED,
      STOPPED
    }

    public State                  Status;

    public string                 Name;

    public LoadCallback           Action;

    public ResourceKind           Kind;

    public LoadingResource() {
    }


    /// <summary>
    /// Matches only exact LoadingResource instances. This lets FindResource and List.Contains look
    /// up a queued entry from a freshly built key object, whatever its Status.
    /// </summary>
    public override bool Equals (object o) {
      if (ReferenceEquals(null, o))
        return false;
      if (ReferenceEquals(this, o))
        return true;
      if (o.GetType() != typeof(LoadingResource))
        return false;
      return this.Equals((LoadingResource) o);
    }

    public override int GetHashCode() {
      unchecked {
        int result = ((Name is string) ? Name.GetHashCode() : 0);
        result = (result*397) ^ (int) Kind;
        result = (result*397) ^ (int) Status;
        return result;
      }
    }

    private bool Equals (LoadingResource o) {
      if (ReferenceEquals(null, o))
        return false;
      if (ReferenceEquals(this, o))
        return true;
      return object.Equals(o.Name, Name) && object.Equals(o.Kind, Kind);
    }
  }

  public class StateEdge {
    public Type                 SourceType;

    public Type                 TargetType;

    public string               EdgeName;



    public StateEdge(Type targetType) {
      TargetType  = targetType;
    }

    public StateEdge(Type targetType, string edgeName) {
      TargetType  = targetType;
      EdgeName    = edgeName;
    }
  }

  /// <summary>
  /// Null when nothing is being tracked. AddResource creates it, and it is cleared after
  /// completion, after failure processing and in Deactivate.
  /// </summary>
  private List<LoadingResource> _resources;

  #endregion

  #region Unity Events

  /// <summary>
  /// Reads this state's active flag as stored by the root node; SetControlFlag and Deactivate write
  /// it.
  /// </summary>
  protected bool GetChildrenOfType() {
    return Root.IsStateActive(this);
  }

  protected void SetControlFlag(bool value) {
    Root.SetStateActive(this, value);
  }

  /// <summary>
  /// Records whether the component started disabled, so that only states enabled at Awake schedule
  /// CreateEditorProxy. The one-frame delay lets the rest of the scene finish its own Awake calls
  /// first.
  /// </summary>
  public override void Awake() {
    this._wasDisabledOnAwake = !enabled;
    base.Awake();

    DontDestroyOnLoad(this);
      
    if (!this._wasDisabledOnAwake) {
      Root.Timer.ScheduleAfterFrames(CreateEditorProxy, 1);
    }
  }

  #endregion

  #region States

  /// <summary>
  /// Returns the smallest LoadingPhase value among the pending entries and the base node's own
  /// phase. For example, one pending Bundle and one pending PostAction give the smaller of BUNDLES
  /// and POSTACTIONS. Finished, failed and stopped entries do not count.
  /// </summary>
  public override LoadingPhase GetLoadingPhase() {
    var result = LoadingPhase.FINISHED;

    if (_resources != null) {
      foreach (var resource in _resources) {
        if (resource.Status != LoadingResource.State.PENDING) {
          continue;
        }
        var phase = LoadingPhase.FINISHED;
        switch (resource.Kind) {
        case ResourceKind.Bundle:
        case ResourceKind.Scene:
        case ResourceKind.DlcBundle:
          phase = LoadingPhase.BUNDLES;
          break;
        case ResourceKind.PostAction:
          phase = LoadingPhase.POSTACTIONS;
          break;
        }

        if (phase < result) {
          result = phase;
        }
      }
    }

    LoadingPhase stateFuncPhase = base.GetLoadingPhase();
    if (stateFuncPhase < result) {
      result = stateFuncPhase;
    }
    return result;
  }

  public override void OnPostUpdate() {
    // OnLateEnable runs once, and only after the whole tree rooted at the control root reports
    // FINISHED, so a state never late-enables while any node is still loading.
    if (!IsLateEnabled && ControlNode.GetRoot().GetLoadingPhase() == LoadingPhase.FINISHED) {
      RunOrderedUpdate();
    }
  }

  /// <summary>
  /// Fires the parent's stored handler the first time a new child passes the stored filter. Both
  /// fields are cleared before the call, so the handler may register a new one. A child that is not
  /// a State reaches the filter as null.
  /// </summary>
  protected override void OnChildChanged(ControlNode obj, ControlNode newScreen) {
    if (_targetStateChangedAction == null) {
      return;
    }
    if (!_stateLeaveTarget(newScreen as State)) {
      return;
    }
    var changedAction = _targetStateChangedAction;
    _targetStateChangedAction = null;
    _stateLeaveTarget = null;
    changedAction(newScreen as State);
  }

  public override void OnDestroy() {
    base.OnDestroy();
    Root.Timer.ScheduleOnBoth(CreateEditorProxy);
  }

  /// <summary>
  /// Drops the GUI binding and clears every public GuiLayout field before the base teardown runs.
  /// </summary>
  public override void OnDeactivate() {
    RootControl       = null;
    IsGuiActionKeyBlocked = false;
    ClearStateFields(this);
    AssetBundleManager.NotifyObjectAdded(this);

    base.OnDeactivate();
  }

  public override void OnEvent(object action, ref bool consumed) {
    base.OnEvent(action, ref consumed);
    if (consumed) {
      return;
    }
    // A state flagged via SetDeactivatesButtons absorbs all key and input bindings, so neither its
    // layout nor its hooks see them.
    if (this._enabledViaModal && (action is EscapeBinding || action is KeyBinding || action is SecondaryKeyBinding || action is InputBinding)) {
      consumed = true;
      return;
    }
    if (RootControl != null) {
      RootControl.DispatchEvent(action, ref consumed);
      if (consumed) {
        return;
      }
    }

    // handle esc events
    if (action is EscapeBinding) {
      // Escape normally goes only to a state without children, so the deepest state handles it
      // first.
      if (ChildList.Count == 0 || AlwaysReceiveKeyEscEvent) {
        OnEscapeEvent(ref consumed);
        if (consumed) {
          Globals.LogCategoryTrace(LogCat.STATE, "consumed state esc event: " + this);
        }
      }
    } else if (action is KeyBinding) {
      OnConfirmEvent(ref consumed);
    } else if (action is SecondaryKeyBinding) {
      OnCancelEvent(ref consumed);
    }
  }

  /// <summary>
  /// The flag marks the window in which this node is being swapped out, as read by
  /// SetTargetStateHandler.
  /// </summary>
  protected override void ReplaceNode (ControlNode state) {
    IsReplacingChild = true;
    base.ReplaceNode(state);
    IsReplacingChild = false;
  }

  /// <summary>
  /// Resets the per-activation data: layout, parent link, late-enable flag and the resource queue.
  /// A state that is activated again therefore runs OnLateEnable again and starts with an empty
  /// queue.
  /// </summary>
  protected override void Deactivate(ControlNode superState) {
    base.Deactivate(superState);
    RootControl = null;
    PreviousState = null;
    IsLateEnabled = false;
    _resources = null;
    Root.SetStateActive(this, false);
  }

  protected override void Activate (ControlNode superState) {
    // Set before base.Activate so activation code can already see the superstate. It holds the
    // parent state, not the state that was left.
    PreviousState = superState as State;
    base.Activate(superState);
    if (RootControl != null) {
      RootControl.InvokeLayout();
    }
  }

  /// <summary>
  /// Cancels every request still pending by calling the matching AssetBundleManager stop method.
  /// Entries that are finished, failed or stopped are left alone. An unknown kind asserts and ends
  /// the loop early.
  /// </summary>
  protected override void OnLateUpdate() {
    base.OnLateUpdate();
    if (_resources == null) {
      return;
    }
    var bundleManager = EnsureRoot<AssetBundleManager>();
    foreach (var resource in _resources) {
      if (resource.Status != LoadingResource.State.PENDING) {
        continue;
      }
      switch (resource.Kind) {
      case ResourceKind.Scene:
        bundleManager.StopLoadingScene3(this, resource.Name);
        break;
      case ResourceKind.Bundle:
        bundleManager.CancelBundleRequest(this, resource.Name);
        break;
      case ResourceKind.DlcBundle:
        bundleManager.CancelBuiltInBundleRequest(this, resource.Name);
        break;
      case ResourceKind.PostAction:
        bundleManager.StopPostLoadingAction3(resource.Action);
        break;
      default:
        Globals.AssertFail("invalid enum value " + resource.Kind);
        return;
      }
    }
  }

  #endregion

  #region Lifecycle Operaitons

  /// <summary>
  /// Ensures the singleton of type A exists and appends it as a child of this state.
  /// </summary>
  public A AddSingletonNode<A>() where A : State
  {
    A goalState = EnsureRoot<A>();
    this.AddChild( goalState );
    return goalState;
  }

  /// <summary>
  /// Ensures the singleton of type A exists and inserts it among this state's children at the given
  /// position.
  /// </summary>
  public A GetChild<A>(int parameter) where A : State {
    A goalState = EnsureRoot<A>();
    InsertChild(goalState, parameter);

    return goalState;
  }

  /// <summary>
  /// Queues the action under id before scheduling it. Both callbacks capture the same entry object,
  /// so their status changes land on the queued item. A duplicate id asserts and schedules nothing.
  /// </summary>
  public void AddPostLoadingAction2(string id, LoadCallback action) {
    var res = new LoadingResource {
                                      Name   = id,
                                      Kind   = ResourceKind.PostAction,
                                      Action = action,
                                    };
    if (!AddResource(res)) {
      Globals.AssertFail("AddPostLoadingAction(" + id + "): action already added");
      return;
    }

    EnsureRoot<AssetBundleManager>().SchedulePostLoadingAction(this, id, action,
      () => {
             SetResourceFinished(res);
            },
      () => {
             SetResourceFailed(res);
            });
  }

  /// <summary>
  /// Skips states already parented under StateRoot. Otherwise it removes a second instance of the
  /// same type: the active one survives, or this one replaces an inactive one. It then makes this
  /// the current application state and attaches ScreenManager and StatePreInit to the root if they
  /// and the application root are inactive.
  /// </summary>
  public void CreateEditorProxy() {
    if (StateRoot != null && gameObject.transform.parent != null && gameObject.transform.parent.gameObject == StateRoot) {
      return;
    }

    var duplicates = Root.FindNodesOfType(GetType()).Where(node => node != this).ToArray();
    if (duplicates.Length > 0) {
      var other = duplicates[0] as State;
      Globals.Assert(other != null);
      if (other != null) {
        if (other.IsActive()) {
          Destroy(this);
          return;
        }
        Destroy(other);
      }
    }

    if (!(this is MagicApplication)) {
      EnsureRoot<MagicApplication>().ChangeToState(this);
    }

    var screenManager = EnsureRoot<ScreenManager>();
    if (!MagicApplication.RefreshRoot().IsActive() && !screenManager.IsActive()) {
      ControlNode.GetRoot().AddChild(screenManager);
    }

    var preInit = EnsureRoot<StatePreInit>();
    if (!MagicApplication.RefreshRoot().IsActive() && !preInit.IsActive()) {
      ControlNode.GetRoot().AddChild(preInit);
    }
  }

  public virtual void OnPreUpdate<A>() where A : State {
    ChangeToState(EnsureRoot<A>());
  }

  /// <summary>
  /// The target is resolved from the type argument A through the singleton lookup.
  /// </summary>
  public virtual void ChangeStateTo<A>(ResourceRef<A> leaveEdge) {
    State state = GetOrCreateState(typeof(A));
    Globals.TraceCategoryMessage(LogCat.STATE, "change to " + state.GetType().FullName, null);
    TryChangeState(state);
  }

  public void ChangeToState(State state) {
    Globals.TraceCategoryMessage(LogCat.STATE, "change to " + state.GetType().FullName, null);
    TryChangeState(state);
  }

  /// <summary>
  /// Changes state by having the parent replace this node with the target. The root node, or a node
  /// without a parent, cannot change state and only asserts.
  /// </summary>
  protected void TryChangeState(State state) {
    
    if (this == Root) {
      Globals.AssertFail("State.ChangeState: '" + this + "': changing root state not supported");
      return;
    }
    object parent = Parent;
    if (parent == null) {
      Globals.AssertFail("State.ChangeState: '" + this + "': no superstate set");
      return;
    }

    ReplaceNode(state);
  }

  #endregion

  #region Protected Member

  /// <summary>
  /// Nulls every public field whose type is GuiLayout or derived from it. Type.GetFields without
  /// flags returns public fields only.
  /// </summary>
  protected static void ClearStateFields(State state)
  {
    var stateType = state.GetType();
    var fields    = stateType.GetFields();

    foreach (var field in fields.Where(f => typeof(GuiLayout).IsAssignableFrom(f.FieldType)))
    {
      field.SetValue(state, null);
    }
  }

  /// <summary>
  /// Returns all edges that may be called by the given state.
  /// </summary>
  public static List<StateEdge> FindNodesOfType(Type entity) {
    var result = new List<StateEdge>();

    var fields = entity.GetFields();

    foreach (var sub in fields.Where(f => typeof(ResourceRefBase).IsAssignableFrom(f.FieldType))) {
      // A field without a generic argument has no target type and is skipped after asserting.
      if (sub.FieldType.GetGenericArguments() == null || sub.FieldType.GetGenericArguments().Length == 0) {
        Globals.Assert(false);
        continue;
      }

      string edge = null;
      if (!sub.IsStatic) {
        Globals.WarnMessage(entity.Name + "." + sub.Name + " should be static!", null);
      } else {
        var e = (ResourceRefBase)sub.GetValue(null);
        if (e != null)
          edge = e.Name;
      }

      var s = sub.FieldType.GetGenericArguments()[0];
      string t = s.Name;
      int index = t.IndexOf("State");
      if (index < 0) {
        Globals.WarnMessage("state " + entity.Name + " violates naming conventions (prefix 'State' missing)", null);
      } else {
        t = t.Substring(index + "State".Length);
      }

      if (!sub.Name.Equals("Edge" + t)) {
        Globals.WarnMessage(entity.Name + "." + sub.Name + " violates naming convention (expected 'Edge" + t + "')", null);
      }

      var substate = new StateEdge(s) { SourceType = entity, EdgeName = edge };
      result.Add(substate);
    }

    return result;
  }

  /// <summary>
  /// True if a singleton of type T already exists; unlike EnsureRoot, it never creates one.
  /// </summary>
  public static bool GetRoot<T>() where T : State {
    return FindSingletonNode(typeof(T));
  }

  public static bool FindSingletonNode(Type stateType) {
    var s = ControlNode.FindSingletonNode(stateType) as State;
    return s != null;
  }

  public static T EnsureRoot<T>() where T : State {
    return GetOrCreateState(typeof(T)) as T;
  }

  /// <summary>
  /// Returns the existing singleton, or creates a new GameObject named after the resolved leaf type
  /// under StateRoot and adds that type as a component. Outside a standalone build it throws before
  /// anything is created. An exception from AddComponent is asserted and rethrown, while a null
  /// result only asserts and null is returned.
  /// </summary>
  public static State GetOrCreateState(Type stateType) {
    var st = ControlNode.FindSingletonNode(stateType) as State;
    if (st != null) {
      return st;
    }
    
    if (StateRoot == null) {
      if (!PlatformSupport.IsStandalone())
        throw new Exception("State system must not be used by editor classes!");
      StateRoot = new GameObject("_States");
      DontDestroyOnLoad(StateRoot);
    }

    var type = Globals.GetLeafTypeFromAssembly(stateType);
    var gostateObject = new GameObject(type.Name);
    gostateObject.transform.parent = StateRoot.transform;
    State gostate;
    try {
      gostate = gostateObject.AddComponent(type) as State;
    }
    catch (Exception e) {
      Globals.AssertFail("could not instantiate state " + type.Name + " exception " + e);
      throw;
    }

    if (gostate == null) {
      Globals.AssertFail("could not instantiate state " + type.Name);
    }

    return gostate;
  }

  /// <summary>
  /// Walks the child chain through Successor links starting at the first child. A child is visited
  /// only if it is a State, still has a parent and has an enable timestamp no later than the
  /// snapshot. The snapshot is taken once, so every child is compared against the same bound even
  /// if callbacks change it.
  /// </summary>
  protected void ForEachActiveChild(Action<State> a) {
    if (ChildList == null) {
      return;
    }
    if (ChildList.Count == 0) {
      return;
    }
    
    var disableTimestamp = ControlNode.LastEnableTimestamp;
    ControlNode child = ChildList[0];
    while (child != null) {
      var state = child as State;
      if (state != null
        && child.Parent != null
        && child.EnableTimestamp <= disableTimestamp
        ) {
          a(state);
      }
      child = child.Successor;
    }
  }

  /// <summary>
  /// Guarded by IsLateEnabled so OnLateEnable runs once per activation; Deactivate clears the flag.
  /// </summary>
  public void RunOrderedUpdate() {
    if (IsLateEnabled) {
      return;
    }
    
    IsLateEnabled = true;
    OnLateEnable();
    if (RootControl != null) {
      RootControl.InvokeLayout();
    }
  }

  /// <summary>
  /// Draws this state's layout, then recurses through the qualifying child states, so parents draw
  /// before their children.
  /// </summary>
  public void PreUpdate() {
    RefreshRoot();
    ForEachActiveChild(s => s.PreUpdate());
  }

  /// <summary>
  /// True while a resource queue exists, meaning loading has started and has not yet been resolved.
  /// </summary>
  public bool PostUpdate() {
    return _resources != null;
  }

  /// <summary>
  /// Requests every bundle in the chain for bundleName. The exact runtime type of each bundle picks
  /// the loader, and unknown types are reported and skipped.
  /// </summary>
  public void LoadBundles(string bundleName, bool makeLevelActiveAfterLoad = true) {
    var bundles = EnsureRoot<AssetBundleManager>().GetBundleChain(bundleName);
    foreach (var bundle in bundles) {
      if (bundle.GetType() == typeof(XmlAppAssetBundle)) {
        Globals.TraceCategoryMessage(LogCat.STREAMING, "loading bundle " + bundle.Id + " as AssetBundle", null);
        PrintTree(bundle.Id);
      } else if (bundle.GetType() == typeof(XmlAppSceneBundle)) {
        Globals.TraceCategoryMessage(LogCat.STREAMING, "loading bundle " + bundle.Id + " as SceneBundle", null);
        LoadScene2(bundle.Id, makeLevelActiveAfterLoad);
      } else if (bundle.GetType() == typeof(XmlAppDlcBundle)) {
        Globals.TraceCategoryMessage(LogCat.STREAMING, "loading bundle " + bundle.Id + " as DlcBundle", null);
        LoadDlcBundle2(bundle.Id);
      } else {
        Globals.ReportError("could not determine bundle type of bundle " + bundle.Id, null);
      }
    }
  }

  /// <summary>
  /// Prefetches the specified bundle.
  /// </summary>
  /// <param name="bundleName">Bundle name.</param>
  public void PrintTree(string bundleName) {
    var atlas = new LoadingResource {
      Name = bundleName,
      Kind = ResourceKind.Bundle
    };
    if (!AddResource(atlas)) {
      Globals.AssertFail("LoadBundle(" + bundleName + "): bundle already prefetched");
      return;
    }
    
    EnsureRoot<AssetBundleManager>().RequestBundle(this, bundleName, 
      () => {
        SetResourceFinished(atlas);
      },
      () => {
        SetResourceFailed(atlas);
      });
  }

  /// <summary>
  /// Prefetches the specified dlc bundle.
  /// </summary>
  /// <param name="bundleName">Bundle name.</param>
  public void LoadDlcBundle2(string bundleName) {
    var atlas = new LoadingResource {
      Name = bundleName,
      Kind = ResourceKind.DlcBundle
    };
    if (!AddResource(atlas)) {
      Globals.AssertFail("LoadDlcBundle(" + bundleName + "): bundle already prefetched");
      return;
    }
    
    EnsureRoot<AssetBundleManager>().RequestBuiltInBundle(this, bundleName,
      () => {
        SetResourceFinished(atlas);
      },
      () => {
        SetResourceFailed(atlas);
      });
  }
  
  /// <summary>
  /// Prefetches the specified scene.
  /// </summary>
  /// <param name="levelName">Level name.</param>
  public void LoadScene2(string levelName, bool makeLevelActiveAfterLoad = true) {
    // The scene is queued before loading starts so that the callbacks, which capture this entry,
    // always find it in the list.
    var scene = new LoadingResource {
      Name = levelName,
      Kind = ResourceKind.Scene
    };
    if (!AddResource(scene)) {
      Globals.AssertFail("LoadScene(" + levelName + "): scene loaded twice");
      return;
    }
    EnsureRoot<AssetBundleManager>().LoadScene3(this, levelName,
                                                 () => { SetResourceFinished(scene); },
                                                 () => { SetResourceFailed(scene); },
                                                 makeLevelActiveAfterLoad);
  }

  /// <summary>
  /// Draws the attached layout, if any. PreUpdate calls it every frame down the state tree.
  /// </summary>
  public virtual void RefreshRoot() {
    if (RootControl == null) {
      return;
    }
    RootControl.Draw();
  }

  /// <summary>
  /// True if any cancel key is currently pressed.
  /// </summary>
  protected bool LateUpdate2() {
    return InputHelper.cancelKeys.Any(InputHelper.IsKeyPressed);
  }

  /// <summary>
  /// This method is called when an esc key event was received.
  /// </summary>
  /// <param name="consumed">
  /// Set this to true, if you consumed the esc event. If so,
  /// the screen doesn't react on the esc event.
  /// </param>
  public virtual void OnEscapeEvent(ref bool consumed) { }
  public virtual void OnConfirmEvent(ref bool consumed) { }
  public virtual void OnCancelEvent(ref bool consumed) { }

  protected virtual void OnLateEnable() { }

  /// <summary>
  /// By default, a failed bundle cancels all other pending requests of this state.
  /// </summary>
  protected virtual void OnBundleLoadFailed(string bundle)
  {
    OnLateUpdate();
  }

  protected virtual void OnDlcBundleLoadFailed(string bundle)
  {
    OnLateUpdate();
  }

  protected virtual void OnSceneLoadFailed(string bundle)
  {
    OnLateUpdate();
  }

  protected virtual void OnAllResourcesLoaded()
  {
  }

  protected virtual void OnPostActionCompleted(string bundle) {
  }

  protected virtual void OnBundleLoaded(string bundle) {
  }

  protected virtual void OnDlcBundleLoaded(string bundle) {
  }

  protected virtual void OnSceneLoaded(string bundle) {
  }

  /// <summary>
  /// By default, failed loading removes this state from the tree, logs the report and raises it as
  /// an event from the root.
  /// </summary>
  protected virtual void OnLoadingResult(LoadFailureReport report)
  {
    RemoveSelf();

    Globals.ReportError(report.ToString(), null);
    ControlNode.RaiseEventFromRoot(report, true);
  }

  public virtual void OnEventReceived(object value) {
  }

  protected virtual void OnPostActionFailed(string bundle)
  {
    OnLateUpdate();
  }

  #endregion





  public void SetDeactivatesButtons(bool b) {
    _enabledViaModal = b;
  }

  public void SetDisablesButtons(bool b) {
    _disabledViaModal = b;
  }

  /// <summary>
  /// Marks this node and every State below it as disabled; nodes that are not States are traversed
  /// but not marked.
  /// </summary>
  public static void DisableByModalState(ControlNode control) {
    if (control is State) {
      (control as State).IsDisabledByModalState = true;
    }
    foreach (ControlNode child in control.ChildList) {
      DisableByModalState (child);
    }
  }








  /// <summary>
  /// Clears the state's public GuiLayout fields before the new layout propagates itself into the
  /// state. Passing null only detaches the layout.
  /// </summary>
  public void SetRootControl (GuiLayout control) {
    RootControl = control;
    
    if (RootControl != null) {
      ClearStateFields (this);
      
      RootControl.PropagateState (this);
    }
  }

  /// <summary>
  /// If this state is not in the middle of a replacement and already passes the filter, the
  /// callback runs at once. Otherwise it is stored on the parent, whose OnChildChanged fires it
  /// when a matching child arrives. The parent can hold only one handler at a time.
  /// </summary>
  public void SetTargetStateHandler(Action<State> stateChanged, Predicate<State> changeFilter) {
    var parentState = Parent as State;
    if (parentState == null) {
      Globals.AssertFail("SetTargetStateHandler: superState == null");
      return;
    }
    Globals.AssertWithMessage(parentState._targetStateChangedAction == null, "SetTargetStateHandler: handler already set!");

    if (!IsReplacingChild && changeFilter(this)) {
      stateChanged(this);
    } else {
      parentState._targetStateChangedAction = stateChanged;
      parentState._stateLeaveTarget = changeFilter;
    }
  }

  /// <summary>
  /// Looks up the queued bundle by name and kind and marks it stopped, which counts as done for the
  /// completion check. The manager is asked to cancel only if the request was still pending.
  /// </summary>
  public void StopLoadingBundle2(string librarybundleName) {
    var atlas = new LoadingResource {
      Name = librarybundleName,
      Kind = ResourceKind.Bundle
    };

    var r = FindResource(atlas);
    if (r == null) {
      Globals.AssertFail("StopLoadingBundle(" + librarybundleName + "): Bundle " + librarybundleName + " not found in queue");
      return;
    }
    if (r.Status != LoadingResource.State.PENDING) {
      r.Status = LoadingResource.State.STOPPED;
      return;
    }
    r.Status = LoadingResource.State.STOPPED;
    EnsureRoot<AssetBundleManager>().CancelBundleRequest(this, librarybundleName);
  }

  public void StopLoadingDlcBundle2(string bundleName) {
    var atlas = new LoadingResource {
      Name = bundleName,
      Kind = ResourceKind.DlcBundle
    };
    var r = FindResource(atlas);
    if (r == null) {
      Globals.AssertFail("StopLoadingDlcBundle(" + bundleName + "): Bundle " + bundleName + " not found in queue");
      return;
    }
    if (r.Status != LoadingResource.State.PENDING) {
      r.Status = LoadingResource.State.STOPPED;
      return;
    }
    r.Status = LoadingResource.State.STOPPED;
    EnsureRoot<AssetBundleManager>().CancelBuiltInBundleRequest(this, bundleName);
  }

  /// <summary>
  /// A scene that is no longer pending keeps its status. A pending one is marked stopped and its
  /// loading is halted.
  /// </summary>
  public void StopLoadingScene2(string levelName) {
    var level = new LoadingResource {
      Name = levelName,
      Kind = ResourceKind.Scene
    };
    var r = FindResource(level);
    if (r == null) {
      Globals.AssertFail("StopLoadingScene(" + levelName + "): Scene " + levelName + " not found in queue");
      return;
    }
    if (r.Status != LoadingResource.State.PENDING) {
      return;
    }

    r.Status = LoadingResource.State.STOPPED;
    EnsureRoot<AssetBundleManager>().StopLoadingScene3(this, levelName);
  }

  /// <summary>
  /// Stops a pending post-loading action through its stored callback. An action that has already
  /// resolved keeps its status.
  /// </summary>
  public void StopPostLoadingAction2(string actionName) {
    var action = new LoadingResource {
      Name = actionName,
      Kind = ResourceKind.PostAction
    };

    var r = FindResource(action);
    if (r == null) {
      Globals.AssertFail("StopPostLoadingAction(" + actionName + "): Action " + actionName + " not found in queue");
      return;
    }
    if (r.Status != LoadingResource.State.PENDING) {
      return;
    }

    r.Status = LoadingResource.State.STOPPED;
    EnsureRoot<AssetBundleManager>().StopPostLoadingAction3(r.Action);
  }



  /// <summary>
  /// Depth-first search that leaves ButtonsDeactivated true if any State in the subtree has the
  /// flag. Once it becomes true, every enclosing loop stops, so later siblings cannot reset it.
  /// </summary>
  public static void UpdateButtonsDeactivated(ControlNode control) {
    var state = control as State;
    ButtonsDeactivated  = (state != null && state._enabledViaModal);
    
    if (control.ChildList == null) {
      return;
    }
    for (int i = 0; !ButtonsDeactivated && i < control.ChildList.Count; i++) {
      var c = control.ChildList[i];
      UpdateButtonsDeactivated(c);
    }
  }

  public static void UpdateButtonsDisabled(ControlNode control) {
    var state = control as State;
    ButtonsDisabled     = (state != null && state._disabledViaModal);
    
    if (control.ChildList == null) {
      return;
    }
    for (var i = 0; !ButtonsDisabled && i < control.ChildList.Count; i++) {
      UpdateButtonsDisabled(control.ChildList[i]);
    }
  }

  /// <summary>
  /// Scans children from last to first. The first child subtree that reports modal causes every
  /// earlier child state's subtree to be disabled. For children A, B and C with C modal, A and B
  /// and their subtrees are marked disabled, C is marked only by its own children, and the parent
  /// is marked disabled. The return value is true if a modal state exists in the subtree or this
  /// state is modal.
  /// </summary>
  public static bool UpdateModalState(ControlNode control) {
    bool modal = false;
    for (int i = control.ChildList.Count - 1; i >= 0; i--) {
      var childState = control.ChildList[i] as State;
      if (childState == null) {
        continue;
      }
      if (!modal) {
        modal = UpdateModalState(childState);
      } else {
        DisableByModalState(childState);
      }
    }

    var s = control as State;
    if (s != null) {
      s.IsDisabledByModalState = modal;
    }


    return modal
      || (s != null && s.IsModal);
  }
    

  /// <summary>
  /// A null or empty queue, or one whose entries are all finished or stopped, counts as success.
  /// Any pending entry means waiting. Otherwise at least one entry failed with nothing pending, and
  /// a failure report is built.
  /// </summary>
  private void CheckAllResourcesLoaded() {
    if (_resources == null || _resources.All(res => res.Status == LoadingResource.State.FINISHED || res.Status == LoadingResource.State.STOPPED)) {
      _resources = null;
      Globals.TraceCategoryMessage(LogCat.STREAMING, "State '" + this + "', loading of all resources finished", null);
      OnAllResourcesLoaded();
    } else if (_resources.Exists(res => res.Status == LoadingResource.State.PENDING)) {
      // some resources are still loading
      return;
    } else {
      // only some resources failed to load
      ProcessFailedResources();
    }
  }

  private LoadingResource FindResource(LoadingResource res) {
    return _resources == null ? null : _resources.Find(o => o.Equals(res));
  }

  /// <summary>
  /// Builds name arrays grouped by kind and status. Post-loading actions appear in none of them.
  /// The queue is cleared before OnLoadingResult runs, so a handler that starts new loads begins
  /// with a fresh list.
  /// </summary>
  private void ProcessFailedResources() {
    var failedFilesArray = (from res in _resources
                            where (res.Kind == ResourceKind.Bundle || res.Kind == ResourceKind.DlcBundle) && res.Status == LoadingResource.State.FINISHED
                            select res.Name).ToArray();
    var failedAssetsArray = (from res in _resources
                             where res.Kind == ResourceKind.Scene && res.Status == LoadingResource.State.FINISHED
                             select res.Name).ToArray();
    var failedBundlesArray = (from res in _resources
                              where (res.Kind == ResourceKind.Bundle || res.Kind == ResourceKind.DlcBundle) && res.Status == LoadingResource.State.FAILED
                              select res.Name).ToArray();
    var failedScenesArray = (from res in _resources
                             where res.Kind == ResourceKind.Scene && res.Status == LoadingResource.State.FAILED
                             select res.Name).ToArray();
    _resources = null;
    OnLoadingResult(new LoadFailureReport {
                     failedFiles   = failedFilesArray,
                     failedAssets  = failedAssetsArray,
                     failedBundles = failedBundlesArray,
                     failedScenes  = failedScenesArray
                   });
  }

  /// <summary>
  /// Creates the queue lazily and rejects an entry equal in name and kind to one already queued.
  /// </summary>
  private bool AddResource(LoadingResource res) {
    if (_resources == null) {
      _resources = new List<LoadingResource>();
    }
    if (_resources.Contains(res)) {
      return false;
    }

    _resources.Add(res);
    return true;
  }

  /// <summary>
  /// Callbacks that arrive while the component is disabled are ignored. The failure hook may
  /// deactivate the state and so clear the queue, which is why the queue is checked for null before
  /// the completion check.
  /// </summary>
  private void SetResourceFailed(LoadingResource res) {
    if (!enabled) return;
    Globals.TraceCategoryMessage(LogCat.STREAMING, "State '" + this + "', loading of resource '" + res.Name + "', type '" + res.Kind + "' failed", null);

    res.Status = LoadingResource.State.FAILED;
    switch (res.Kind) {
    case ResourceKind.Scene:
      OnSceneLoadFailed(res.Name);
      break;
    case ResourceKind.Bundle:
      OnBundleLoadFailed(res.Name);
      break;
    case ResourceKind.DlcBundle:
      OnDlcBundleLoadFailed(res.Name);
      break;
    case ResourceKind.PostAction:
      OnPostActionFailed(res.Name);
      break;
    default:
      Globals.AssertFail("invalid enum value " + res.Kind);
      break;
    }

    if (_resources == null) return;

    CheckAllResourcesLoaded();
  }

  /// <summary>
  /// The status is set before the per-kind hook, so a hook that inspects the queue already sees
  /// this entry as finished. The completion check then decides whether everything is done.
  /// </summary>
  private void SetResourceFinished(LoadingResource res) {
    if (!enabled) return;
    Globals.TraceCategoryMessage(LogCat.STREAMING, "State '" + this + "', loading of resource '" + res.Name + "', type '" + res.Kind + "' finished", null);
    res.Status = LoadingResource.State.FINISHED;
    switch (res.Kind) {
    case ResourceKind.Scene:
      OnSceneLoaded(res.Name);
      break;
    case ResourceKind.Bundle:
      OnBundleLoaded(res.Name);
      break;
    case ResourceKind.DlcBundle:
      OnDlcBundleLoaded(res.Name);
      break;
    case ResourceKind.PostAction:
      OnPostActionCompleted(res.Name);
      break;
    default:
      Globals.Assert(false);
      break;
    }

    CheckAllResourcesLoaded();
  }
}
