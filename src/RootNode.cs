using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using App.Serialization;

/// <summary>
/// Root of the control tree. It drives the update, late update and draw passes, app time, and
/// screen sleep.
/// </summary>
public class RootNode : ControlNode
{
	#region fields and properties
	
	// action run once at the start of the next update
	public static Action GuiAction;
	
	public static bool GuiNavigationEnabled;
	
	public bool IsOnGuiEnabled = true;
	public bool IsVisible = true;
	
    // application time and time last focused, will not increment while in background or while app has no focus
    private static double s_Time, s_timePaused, s_timeUnfocus;
    
    // application time when the app was last paused or unfocused
    private static double s_timePausedFrom, s_timeUnfocusFrom;
    
    // are we focused or in background?
    private static bool s_isInForeGround = true;
    /// <summary>
    /// True while the app is paused (in background), despite the name.
    /// </summary>
    private static bool s_isInForeGroundParent;
    
    public static float AppTime
    {
        // Real time minus total paused time, frozen at the pause start while paused. Example:
        // s_Time 100 with 10 s paused in total gives 90.
        get { return s_isInForeGroundParent ? (float)(s_timePausedFrom - s_timePaused) : (float)(s_Time - s_timePaused); }
    }
    
    public static float AppTimeFocused
    {
        // Also subtracts time spent unfocused, and freezes at the unfocus start while unfocused.
        get { return s_isInForeGroundParent ? (float)(s_timePausedFrom - s_timePaused - s_timeUnfocus) : (!s_isInForeGround ? (float)(s_timeUnfocusFrom - s_timePaused - s_timeUnfocus) : (float)(s_Time - s_timePaused - s_timeUnfocus)); }
    }
	
	// timestamp causing update this frame
	public static int LatestTimestampToUpdate { get; private set; }

    private ScreenManager m_screenManager;

	public static Vector3 MousePosition { get; private set; }

    public static float PixelScaling { get { return sm_PixelScaling; } }
	
    public static float RealtimeSinceStartup { get { return (float)s_Time; } }

    // falls back to the screen width while no scaled width is known
    public static int ScreenWidthScaled { get { return sm_WidthScaled <= 0 ? ScreenManager.Width : sm_WidthScaled; } }

    public static Touch[] TouchInputs { get; private set; }

    #endregion

    #region methods

    private UnityEngine.Camera m_guiCamera;
	
    private ScreenManager m_ScreenManager { get { return this.m_screenManager ?? (this.m_screenManager = State.EnsureRoot<ScreenManager>()); } }

    // report a missing root node only once
    private bool m_abortReported;
    
    public override void Awake()
    {
        base.Awake();

        PlatformSupport.TimeKeeper.StartTimer();

        // Unity's negative sleep settings (NeverSleep -1, SystemSetting -2) become 0 seconds of
        // idle time.
        sleepPhaseTimeoutOrig = UnityEngine.Screen.sleepTimeout;
        if (sleepPhaseTimeoutOrig < 0)
            sleepPhaseTimeoutOrig = 0;

        Component sharedBehavior = this.gameObject.AddComponent<MessageForwarder>();
        if (!sharedBehavior)
            Globals.AssertFail("failed to instantiate MessageForwarder");
    }

    // screen sleep timeout at start, used as idle time before the screen may sleep again
    int sleepPhaseTimeoutOrig;
	
	private LoadingPhase m_loadingPhaseLastUpdate = LoadingPhase.FINISHED;
	
	private List<Action> m_afterUpdateActions = new List<Action>();
	
	// component states that can cancel sleeping of the device
	private List<State> m_awakeStates = new List<State>();

    // last time the user interacted with the input interface: necessary to calculate time to sleep
    private float timeLastInteract;

    // whether the screen is currently kept awake
    private bool m_Wnd_AwakeInPhases;

    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();
        RemoveAllChildren();
        UnityEngine.Object.DestroyImmediate(State.StateRoot);
        UnityEngine.Object.DestroyImmediate(ControlNode.Root.Parent);
    }

    // may only be called while an update pass is running
    public void QueueAfterUpdate(Action f)
    {
        // Outside a pass the call is reported but still queued. It then runs at the end of the
        // next Update, FixedUpdate or LateUpdate pass.
        if (m_isInsideUpdateRecursion == false)
            Globals.ReportError("CallAfterUpdateRecursion called but no recursion active!", null);
        this.m_afterUpdateActions.Add(f);
    }
    
    private sealed class TypeFilter
    {
        internal System.Type targetType;
        
        internal bool IsOfType(MagicBehaviour behaviour)
        {
            // Matches the exact type or a subclass, and only on active objects.
            return (behaviour != null) && ((((behaviour.GetType()).IsSubclassOf(this.targetType)) || ((behaviour.GetType() == this.targetType))) && behaviour.gameObject.activeInHierarchy);
        }
    }
    
    public List<MagicBehaviour> FindNodesOfType(Type type)
    {
        RootNode.TypeFilter filter = new RootNode.TypeFilter();
        filter.targetType = type;
        return RootNode.s_updateComponents.Where<MagicBehaviour>(new Func<MagicBehaviour, bool>(filter.IsOfType)).ToList<MagicBehaviour>();
    }
    
    public void FixedUpdate()
    {
        // The flag forbids nested passes. Count is re-read on each loop, so actions queued by an
        // action run in the same pass.
        Globals.Assert(!m_isInsideUpdateRecursion);
        m_isInsideUpdateRecursion = true;
        this.PreUpdate();
        for (int i = 0; i < m_afterUpdateActions.Count; ++i)
            m_afterUpdateActions[i]();
        m_afterUpdateActions.Clear();
        Globals.Assert(m_isInsideUpdateRecursion);
        m_isInsideUpdateRecursion = false;
    }

	// check if a state keeps the device awake
	public bool IsStateActive(State state) { return m_awakeStates.Contains(state); }

    // Whether an update pass is currently running
    private bool m_isInsideUpdateRecursion;
    
    public void LateUpdate ()
	{
        Globals.Assert(!m_isInsideUpdateRecursion);
		m_isInsideUpdateRecursion = true;

        try
        {
            PostUpdate();
            
            // Actions queued while this loop runs also run here before the clear.
            for (int i = 0; i < m_afterUpdateActions.Count; ++i)
                m_afterUpdateActions[i]();
            m_afterUpdateActions.Clear();
        }
        catch (System.Exception error)
        {
            Globals.ReportError("LateUpdate failed " + error.Message + "\n" + error.StackTrace, null);
        }
        
        Globals.Assert(m_isInsideUpdateRecursion);
		m_isInsideUpdateRecursion = false;
		
        // process all queued nodes that are still active
        while (m_destroyOnUpdate.Count > 0)
        {
            // FIFO. Nodes queued during RunOrderedUpdate are handled in this same loop. Nodes that
            // are no longer active are dropped without running.
            ControlNode item = m_destroyOnUpdate[0];
            m_destroyOnUpdate.RemoveAt(0);
            if (item.IsActive())
                item.RunOrderedUpdate();
        }
        
        State.UpdateModalState(this);
        State.UpdateButtonsDeactivated(this);
        State.UpdateButtonsDisabled(this);
		
		// Children enabled after this timestamp are skipped by the next draw and ordered-update
		// passes.
		LatestTimestampToUpdate = ControlNode.LastEnableTimestamp;
	}
	
	// nodes queued for processing after the next late update
	private static List<ControlNode> m_destroyOnUpdate = new List<ControlNode>();
	
	// queue a ControlNode for processing after the next late update
    public static void QueueOrderedUpdate(ControlNode node)
    {
        m_destroyOnUpdate.Add(node);
    }

    private static float sm_PixelScaling = 1f;

    private static int sm_WidthScaled;

    // currently active components that respond to the Update call
    private static List<MagicBehaviour> s_updateComponents = new List<MagicBehaviour>();

    // currently active components that respond to the FixedUpdate calls
    private static List<MagicBehaviour> s_fixedUpdateComponents = new List<MagicBehaviour>();
    
    // this adds a MagicBehaviour to the rootnode
    public static void NotifyObjectAdded(MagicBehaviour mb)
    {
        s_updateComponents.Add(mb);

        RootNode root = ControlNode.GetRoot();
        if (root != null)
            ((ControlNode)root).NotifyObjectAdded(mb);
    }

    // remove the component from array
    public static void NotifyObjectRemoved(MagicBehaviour mb)
    {
        s_updateComponents.Remove(mb);
        if (ControlNode.Root != null)
            ((ControlNode)ControlNode.Root).NotifyObjectRemoved(mb);
    }

    // remove the component from array
    public static void NotifyObjectDisabled(MagicBehaviour mb)
    {
        s_fixedUpdateComponents.Remove(mb);
        if (ControlNode.Root != null)
            ((ControlNode)ControlNode.Root).NotifyObjectDisabled(mb);
    }
	
    public static void NotifyObjectEnabled(MagicBehaviour mb)
    {
        s_fixedUpdateComponents.Add(mb);

        RootNode root = ControlNode.GetRoot();
        if (root != null)
            ((ControlNode)root).NotifyObjectEnabled(mb);
    }
    
    // event when the app has lost/taken focus, but is still in foreground
    public void OnApplicationFocus(bool isFocused)
    {
        // Repeated events are ignored, so the unfocus start is not overwritten and no span is
        // counted twice.
        if (isFocused == s_isInForeGround)
            return;

        s_isInForeGround = isFocused;
        
        // losing the focus?
        if (!s_isInForeGround)
            s_timeUnfocusFrom = PlatformSupport.TimeKeeper.RealtimeSeconds();
        else
            s_timeUnfocus += PlatformSupport.TimeKeeper.RealtimeSeconds() - s_timeUnfocusFrom;
    }

    // event when the application has been paused: iOS, Android
    public void OnApplicationPause(bool isPaused)
    {
        // SetPaused is forwarded on every event. Time bookkeeping changes only on an actual
        // change.
        MagicApplication.RefreshRoot().SetPaused(isPaused);

        if (isPaused == s_isInForeGroundParent)
            return;

        s_isInForeGroundParent = isPaused;
        
        // going into background?
        if (s_isInForeGroundParent)
            s_timePausedFrom = PlatformSupport.TimeKeeper.RealtimeSeconds();
        else
            s_timePaused += PlatformSupport.TimeKeeper.RealtimeSeconds() - s_timePausedFrom;
    }
    
	public void OnGUI()
	{
        if (!IsVisible)
            return;

        if (!IsOnGuiEnabled)
            return;
		
		RootNode root = ControlNode.GetRoot();
		if(root != null)
			this.ForEachChildUpTo(new Action<ControlNode>(this.DrawC), LatestTimestampToUpdate);
	}

    /// <summary>
    /// Only the exact string "true" makes it visible.
    /// </summary>
    public void SetVisible(string value) { IsVisible = value == "true"; }
    
    /// <summary>
    /// The first keep-awake state stops the screen from sleeping. Removing the last one starts the
    /// idle timer that Update uses to hand sleep back to the system.
    /// </summary>
    public void SetStateActive(State state, bool keepAwake)
    {
        if (keepAwake == false)
        {
            int n = m_awakeStates.Count;
            if (n == 0)
                return;
            m_awakeStates.Remove(state);
            if (0 == m_awakeStates.Count)
                timeLastInteract = Globals.RealtimeSinceStartup();
            return;
        }
        if (m_awakeStates.Contains(state))
            return;
        if (m_awakeStates.Count == 0)
        {
            m_Wnd_AwakeInPhases = true;
            UnityEngine.Screen.sleepTimeout = -1;
        }
        m_awakeStates.Add(state);
        return;
    }

    public void Update()
    {
        s_Time = PlatformSupport.TimeKeeper.RealtimeSeconds();
        TouchInputs = Input.touches;
        MousePosition = UnityEngine.Input.mousePosition;
        if ((ControlNode.Root == null))
        {
            // invalid
            if (m_abortReported == false)
            {
                m_abortReported = true;
                Globals.AssertFail("----------- ABORTING: root node is null -----------");
                PlatformSupport.ReportUnsupported();
            }
            return;
        }

        if (GuiAction != null)
        {
            // Runs once, before the update pass starts.
            GuiAction();
            GuiAction = null;
        }
        
        Globals.Assert(!m_isInsideUpdateRecursion);
        m_isInsideUpdateRecursion = true;
        try
        {
            Tick();
            LoadingPhase loadingPhase = ControlNode.GetRoot().GetLoadingPhase();
            // The ordered update of all states runs once, when loading changes to FINISHED.
            if (loadingPhase != this.m_loadingPhaseLastUpdate && loadingPhase == LoadingPhase.FINISHED)
                RunOrderedUpdateRecursive(this);
            this.m_loadingPhaseLastUpdate = loadingPhase;
            for (int i = 0; i < m_afterUpdateActions.Count; ++i)
                m_afterUpdateActions[i]();
            m_afterUpdateActions.Clear();
        }
        catch (System.Exception error)
        {
            Globals.ReportError("Update failed " + error.Message + "\n" + error.StackTrace, null);
        }
        
        Globals.Assert(m_isInsideUpdateRecursion);
        m_isInsideUpdateRecursion = false;
        if (InputHelper.IsKeyReleasedOnce(KeyCode.Escape)) ControlNode.RaiseEventFromRoot(new EscapeBinding(), true);
        if (TouchInputs.Length > 0)
            timeLastInteract = Globals.RealtimeSinceStartup();
        
        bool b1 = (0 == m_awakeStates.Count);

        // Once no state keeps the device awake and input has been idle longer than the start
        // timeout, sleep goes back to the system setting.
        if (b1 && Globals.RealtimeSinceStartup() - this.timeLastInteract > this.sleepPhaseTimeoutOrig && this.m_Wnd_AwakeInPhases)
        {
            UnityEngine.Screen.sleepTimeout = -2;
            this.m_Wnd_AwakeInPhases = false;
        }
        // While hidden, each frame is slowed by 100 ms.
        if (this.IsVisible == false) System.Threading.Thread.Sleep(100);
    }

    // helper function to keep track of when a connected GameObject is destroyed
    public void TrackObjects<T>(List<T> target) where T : MagicBehaviour
    {
        CollectLive<T>(s_updateComponents, target);
    }

    // helper function to keep track of when a connected GameObject is destroyed
    public void TrackChildren<T>(List<T> target) where T : MagicBehaviour
    {
        CollectLive<T>(s_fixedUpdateComponents, target);
    }
    
    // runs the ordered update of every state below the given node
    private void RunOrderedUpdateRecursive(ControlNode node)
    {
        State state = node as State;
        if (state != null)
            state.RunOrderedUpdate();
        node.ForEachChildUpTo(new Action<ControlNode>(this.RunOrderedUpdateRecursive), LatestTimestampToUpdate);
    }
    
    // draws every top-level state below the given node
    private void DrawC(ControlNode node)
    {
        sm_PixelScaling = ScreenManager.PixelScaling;
        sm_WidthScaled = ScreenManager.WidthScaled;

        State state = node as State;
        // Only states whose parent is not a State are drawn here.
        if (state != null && !(state.Parent is State))
        {
            // scale matrix so that all GUI is scaled accordingly
            // the rotation is 0, but custom matrices can be put here
            var scaling = new Vector2(PixelScaling, 1f);
            var mat = Matrix4x4.identity;
            // Scales x only, so GUI widths follow PixelScaling while heights stay unscaled.
            mat.SetTRS(new Vector3(0f, 0f, 0f), Quaternion.identity, new Vector3(scaling.x, scaling.y, 1f));
            GUI.matrix = mat;

            state.PreUpdate();
        }
    }
    
    /// <summary>
    /// Compacts source in place, dropping destroyed entries and keeping order. [a, null, b] becomes
    /// [a, b]. target is then refilled with the live entries of type T.
    /// </summary>
    private void CollectLive<T>(List<MagicBehaviour> source, List<T> target) where T : MagicBehaviour
    {
        // drop destroyed entries
        int idx = 0;
        for (int i = 0; i < source.Count; ++i)
        {
            MagicBehaviour obj = source[i];
            source[idx] = obj;
            if (obj != null)
                ++idx;
        }
        
        // resize the list to only contain live items
        int numRemove = source.Count - idx;
        if (numRemove > 0)
            source.RemoveRange(idx, numRemove);
        
        // update active objects
        target.Clear();
        target.AddRange(source.OfType<T>());
    }

    #endregion
}
