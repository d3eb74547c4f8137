/*
 * Base for the race heads-up display: a State that keeps a state machine (HudState) for countdown,
 * racing, checkpoint, focus and finish views and refreshes the time, speed, jump and message texts
 * each frame. initHud must run first to find the race mode; OnActivate then resets the timers and
 * reads the camera skier. Events such as OnCheckPoint, OnJump and CreateEditorProxy choose a state
 * through SetState, which hands layout work to the abstract setTo methods, and UpdateOrdered
 * counts the timed states back to RACING. Text output casts this to MobileHud, and these casts
 * throw for a subclass that is not one.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;

using UnityEngine;

using Records2;
using Skiing;
using Appearances;
using RaceControls;
using Core;
using App.Serialization;

#pragma warning disable 162
#pragma warning disable 219

public abstract class Hud : State
{
    [ObfuscatorSkipType]
	public enum HudState
    {
        UNINITIALIZED,
        BEFORE_STARTING,
        STARTING,
        RACING,
        PRE_CHECKPOINT,
        CHECKPOINT,
        FOCUS,
        FINISHED
    }

    /// <summary>
    /// Ranking of skiers by one time, ascending, kept in three parallel lists: name, time, and the
    /// skier's index in the skierData list passed in. Skiers whose time is 0 are left out.
    /// </summary>
    public class IdxList
    {
        public List<string> skierNameList;
        public List<int> skierTimeList;
        public List<int> skierIdxList;

        /// <summary>
        /// Ranks by the time at checkpoint number. Skiers whose checkpoint list is not longer than
        /// number are skipped.
        /// </summary>
        public IdxList(int number, List<RaceInfo.SkierData> skierData)
        {
            skierNameList = new List<string>();
            skierTimeList = new List<int>();
            skierIdxList = new List<int>();

            for (int i = skierData.Count - 1; i >= 0; --i)
            {
                RaceInfo.SkierData sd = skierData[i];
                GhostData skierDetails = sd.data;

                Globals.trace(LogCat.GAMEPLAY, skierDetails.Header.Key + " -> anzahl Checkpoints: " + skierDetails.FirstRaceData().checkPointList.Count);

                if (skierDetails.FirstRaceData().checkPointList.Count > number)
                {
                    int sortValue = skierDetails.FirstRaceData().checkPointList[number];
                    if (sortValue != 0)
                    {
                        string skierName = skierDetails.Header.Key;

                        int sortIdx;
                        // Insertion sort: scan from the end for the last entry not slower than the
                        // new time and insert right after it. E.g. times 30, 10, 20 at indices 0,
                        // 1, 2 are visited as 20, 10, 30 and end as times [10,20,30] with indices
                        // [1,2,0]. On a tie, the lower-index skier, visited later, goes behind.
                        for (sortIdx = skierIdxList.Count - 1; sortIdx >= 0; --sortIdx)
                        {
                            int skierDataSortValue = skierTimeList[sortIdx];

                            if (sortValue >= skierDataSortValue)
                            {
                                break;
                            }
                        }

                        ++sortIdx;

                        skierNameList.Insert(sortIdx, skierName);
                        skierTimeList.Insert(sortIdx, sortValue);
                        skierIdxList.Insert(sortIdx, i);

                        if (Globals.isTrace())
                            Globals.trace(LogCat.GAMEPLAY, "Hud-Idx-Liste " + "checkpoint: " + number + "  Time: " + sortValue + "  Position: " + sortIdx);
                    }
                }
            }
        }

        /// <summary>
        /// Same ranking, built from each skier's final time instead of a checkpoint time.
        /// </summary>
        public IdxList(List<RaceInfo.SkierData> skierData)
        {
            skierNameList = new List<string>();
            skierTimeList = new List<int>();
            skierIdxList = new List<int>();

            for (int i = skierData.Count - 1; i >= 0; --i)
            {
                RaceInfo.SkierData sd = skierData[i];
                GhostData skierDetails = sd.data;

                int sortValue = skierDetails.FirstRaceData().finalTime;
                if (sortValue != 0)
                {
                    string skierName = skierDetails.Header.Key;

                    int sortIdx;
                    for (sortIdx = skierIdxList.Count - 1; sortIdx >= 0; --sortIdx)
                    {
                        int skierDataSortValue = skierTimeList[sortIdx];

                        if (sortValue >= skierDataSortValue)
                        {
                            break;
                        }
                    }

                    ++sortIdx;

                    skierNameList.Insert(sortIdx, skierName);
                    skierTimeList.Insert(sortIdx, sortValue);
                    skierIdxList.Insert(sortIdx, i);

                    if (Globals.isTrace())
                        Globals.trace(LogCat.GAMEPLAY, "Hud-Idx-Liste " + "finaltime: " + "Time: " + sortValue + "  Position: " + sortIdx);
                }
            }
        }

    }

    /// <summary>
    /// One IdxList per checkpoint; getCheckPointName and getCheckPointTime read its first, fastest
    /// entry.
    /// </summary>
    public List<IdxList> checkPointList;
    protected Skiing.SkierPhysics camSkier;
    protected FadeControl liveControls;
    protected ModeGameRace raceMode;

    private GameObject objectHud;
    private GameObject objectHudAds;

    protected string playerName;
    protected string ghostName;

    protected bool isReplay;
    protected bool isExtreme;
    protected bool isTimeBomb;
    protected bool hasGhost;

    public HudState CurrentState;
    protected bool isVisible;
    protected bool isOneSkierFinished;

    /// <summary>
    /// Frame time used by the countdowns; it is 0 while the race is paused, so all timers freeze.
    /// </summary>
    protected float deltaTime;
    protected float CheckPointDuration;

    protected EventCheckPoint eventCheckPoint;
    protected int checkPointNumber;

    /// <summary>
    /// Countdowns in seconds. While one is above 0 its state is kept, and when it reaches 0 the HUD
    /// returns to RACING.
    /// </summary>
    protected float checkPointShowTime;
    protected float startingShowTime;
    protected float focusShowTime;

    /// <summary>
    /// -1 means no jump figure is shown.
    /// </summary>
    protected int jumpDistance = -1;
    protected float jumpDistanceShowTime;

    protected int targetIndex = -1;
    protected int lastIndex = -1;

    public HudFlag HudSpeed;
    public HudFlag HudPlayer;
    public HudFlag HudGhost;
    public HudFlag HudOnlineTime;
    public HudFlag HudMessage;
    public HudFlag HudAdSpeed;

    public FadeControl InputView
    {
        get { return liveControls; }
    }

    public bool Visible
    {
        get { return isVisible; }
    }

    /// <summary>
    /// True while the message slot may show the remaining time; false while another message such as
    /// a bonus owns it.
    /// </summary>
    protected bool messageIsRemainTime;
    protected float messageShowTime;

    public bool ForceInputViewUpdate;

    public abstract void setControl(SteeringControl control);

    protected abstract void setToBeforeStarting();

    protected abstract void setToCheckpoint();

    protected abstract void setToFinished();

    protected abstract void setToFocus();

    protected abstract void setToPreCheckpoint();

    protected abstract void setToRacing();

    protected abstract void setToStarting();

    public abstract class HudFlag
    {
        [System.Runtime.CompilerServices.SpecialName]
        public abstract bool IsEnabled();

        [System.Runtime.CompilerServices.SpecialName]
        public abstract void SetEnabled(bool enabled);
    }

    public override void OnDeactivate()
    {
        Globals.trace(LogCat.HUD, "Hud void A()");
        HideAllObjects();
        base.OnDeactivate();
    }

    /// <summary>
    /// Expects raceMode to have been set by initHud. Controls are shown only outside replays.
    /// </summary>
    public override void OnActivate()
    {
        Globals.trace(LogCat.HUD, "Hud void a()");

        base.OnActivate();

        resetState();

        if (!raceMode.IsReplay) GetChildrenOfType();

        camSkier = raceMode.RaceWorld.getCamSkier();
        playerName = StringTable.TranslateWithDefault(camSkier.RaceSource.Header.Key, camSkier.RaceSource.Header.Key);
    }

    private void resetState()
    {
        // Returns the HUD to UNINITIALIZED with all show timers stopped, no jump figure and no
        // finished skier recorded.
        CurrentState = HudState.UNINITIALIZED;

        focusShowTime = 0;
        checkPointShowTime = 0;
        startingShowTime = 0;
        jumpDistanceShowTime = 0;
        jumpDistance = -1;

        isOneSkierFinished = false;

        ForceInputViewUpdate = false;
        messageIsRemainTime = true;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // Controls update even while the HUD is hidden if ForceInputViewUpdate is set. Everything
        // after this needs the HUD visible and a race world.
        if (liveControls != null)
            if (isVisible || ForceInputViewUpdate)
                liveControls.Update();

        if (!isVisible || raceMode.RaceWorld == null) return;

        deltaTime = !raceMode.IsPaused ? Time.deltaTime : 0.0f;

        // The three timed states count down independently. When one expires, SetState(RACING)
        // runs, which becomes FINISHED if the camera skier is inactive.
        if (startingShowTime > 0)
        {
            startingShowTime -= deltaTime;
            if (startingShowTime <= 0) SetState(HudState.RACING);
        }

        if (focusShowTime > 0)
        {
            focusShowTime -= deltaTime;
            if (focusShowTime <= 0) SetState(HudState.RACING);
        }

        if (checkPointShowTime > 0)
        {
            checkPointShowTime -= deltaTime;
            if (checkPointShowTime <= 0) SetState(HudState.RACING);
        }

        if (messageShowTime > 0)
        {
            messageShowTime -= deltaTime;
            if (messageShowTime < 0)
            {
                // When the message time runs out, the slot goes back to showing the remaining
                // time.
                HudMessage.SetEnabled(false);
                messageIsRemainTime = true;
            }
        }

        //recompute isOneSkierFinished
        CheckFinishedSkiers();

        preparePlayerTime();
        preparePreCheckPoint();
        prepareSpeed();
        prepareJump();

        // The remaining-time warning is used only in the time-attack mini mode.
        if (raceMode != null && raceMode.CurrentGameMode == GameMode.MINIMODE_TIMEATTACK)
            ShowTimeBombMessageIfNeeded();
    }

    /// <summary>
    /// Latches: the OR keeps isOneSkierFinished true once any skier finishes, until resetState
    /// clears it.
    /// </summary>
    protected void CheckFinishedSkiers()
    {
        foreach (Skiing.SkierPhysics skier in raceMode.RaceWorld.Skiers())
        {
            isOneSkierFinished |= skier.GetStatus() == SkierBase.SkierStatus.FINISHED;
        }
    }

    public virtual void destroyHud()
    {
        Globals.LogCategoryTrace(LogCat.HUD, "Destroying Hud");
        camSkier = null;
        HudSpeed = null;
        HudPlayer = null;
        HudGhost = null;
        HudOnlineTime = null;
        HudMessage = null;
        checkPointList = null;
    }

    protected virtual void GetLoadingPhase()
    {
    }

    protected GameObject getHudObject()
    {
        // Looked up by name once and cached. When it is not found, a warning is logged and the
        // lookup is tried again on the next call.
        if (objectHud != null) return objectHud;

        objectHud = GameObject.Find("Hud");
        if (objectHud == null) Globals.WarnMessage("gameobject Hud not found");

        return objectHud;
    }

    protected GameObject getHudAdsObject()
    {
        if (objectHudAds != null) return objectHudAds;

        objectHudAds = GameObject.Find("HudAds");
        if (objectHudAds == null) Globals.WarnMessage("game object Ads Hud not found");

        return objectHudAds;
    }

    public virtual void SetState(HudState state)
    {
        // An inactive camera skier forces FINISHED; the nested call passes this check because its
        // state is FINISHED. Every state change also makes the HUD visible and hides the ghost
        // display when there is a ghost.
        if (((SkierBase)camSkier).IsInactive() && state != HudState.FINISHED)
        {
            SetState(HudState.FINISHED);
            return;
        }

        Globals.LogCategoryTrace(LogCat.HUD, "Changing to state: " + state);
        CurrentState = state;
        isVisible = true;

        if (hasGhost) HudGhost.SetEnabled(false);
        // Leaving FOCUS stops its timer, so it cannot later switch the HUD back to RACING from
        // another state.
        if (CurrentState != HudState.FOCUS) focusShowTime = 0.0f;

        switch (CurrentState)
        {
            case HudState.BEFORE_STARTING:
                setToBeforeStarting();
                break;
            case HudState.STARTING:
                setToStarting();
                break;
            case HudState.RACING:
                setToRacing();
                break;
            case HudState.CHECKPOINT:
                setToCheckpoint();
                break;
            case HudState.PRE_CHECKPOINT:
                setToPreCheckpoint();
                break;
            case HudState.FOCUS:
                setToFocus();
                break;
            case HudState.FINISHED:
                setToFinished();
                break;
        }
    }

    /// <summary>
    /// Deactivates the Hud and HudAds root objects themselves. HideAllObjects instead deactivates
    /// only their children and marks the HUD hidden, and OnPreUpdate reactivates only the Hud root.
    /// </summary>
    public void HideHud()
    {
        Globals.TraceCategoryMessage(LogCat.HUD, "Hiding Hud", null);

        GameObject go = getHudObject();

        if (go != null)
            go.SetActive(false);

        GameObject ads = getHudAdsObject();

        if (ads != null)
            ads.SetActive(false);
    }

    public virtual void HideAllObjects()
    {
        Globals.TraceCategoryMessage(LogCat.HUD, "Hiding All Hud Objects", null);

        GameObject go = getHudObject();
        if (go != null)
            for (int i = 0; i < go.transform.childCount; i++)
                go.transform.GetChild(i).gameObject.SetActive(false);

        GameObject ads = getHudAdsObject();
        if (ads != null)
            for (int i = 0; i < ads.transform.childCount; i++)
                ads.transform.GetChild(i).gameObject.SetActive(false);

        isVisible = false;
    }

    public void GetChildrenOfType()
    {
        if (liveControls != null) liveControls.OnShow();
    }

    public virtual void initHud()
    {
        Globals.LogCategoryTrace(LogCat.HUD, "initHud");

        // Must run before OnActivate and UpdateOrdered, which read raceMode. liveControls starts
        // null, so control updates and OnShow are skipped until it is set.
        raceMode = EnsureRoot<ModeGameRace>();
        liveControls = null;
    }

    public void OnCheckPoint(EventCheckPoint thisEvent)
    {
        // Ignored while hidden. A pre-checkpoint event shows PRE_CHECKPOINT with no timer; a real
        // checkpoint shows CHECKPOINT for CheckPointDuration seconds, after which UpdateOrdered
        // returns to RACING.
        if (!isVisible) return;

        eventCheckPoint = thisEvent;

        if (thisEvent.isPreCheckPoint)
            SetState(HudState.PRE_CHECKPOINT);
        else
        {
            SetState(HudState.CHECKPOINT);
            checkPointShowTime = CheckPointDuration;
        }
    }

    public void CreateEditorProxy()
    {
        // Re-derives the HUD state from the current camera skier's progress. In a replay the
        // controls overlay follows that skier's controller, or none when controls are hidden; the
        // else belongs to the inner if.
        camSkier = raceMode.RaceWorld.getCamSkier();
        if (isReplay)
            if (EnsureRoot<OfflineProfileManager>().isShowControls)
                ((ReplayOverlay)liveControls).setCamSkierControl(camSkier.GetData());
            else
                ((ReplayOverlay)liveControls).setCamSkierControl((RaceController)null);
        playerName = camSkier.RaceSource.Header.Key;

        checkPointShowTime = 0;

        if (isExtreme) return;

        int skierPosition, leadingPosition;
        // Both indices are made zero-based: skierPosition is the last checkpoint passed and
        // leadingPosition the last pre-checkpoint reached, with -1 for none.
        skierPosition = camSkier.GetData().GetCheckpointIndex() - 1;
        leadingPosition = camSkier.GetData().GetPreCheckpointIndex() - 1;

        // A running start countdown takes priority. A pre-checkpoint one ahead of the passed
        // checkpoint means the skier is approaching the next checkpoint.
        if (startingShowTime > 0)
            SetState(HudState.STARTING);
        else if (leadingPosition >= 0 && leadingPosition == skierPosition + 1)
        {
            eventCheckPoint = new EventCheckPoint(leadingPosition, 0, true);
            SetState(HudState.PRE_CHECKPOINT);
        }
        else if (leadingPosition >= 0 && leadingPosition == skierPosition)
        {
            float scoreBoardTime = (float)raceMode.RaceWorld.Clock().ElapsedTime;
            scoreBoardTime = Mathf.Max(scoreBoardTime, 0.0f);

            // Checkpoint times are stored in milliseconds. E.g. a clock of 41.5 s and a checkpoint
            // at 40000 ms give 1.5 s since passing, which is under 3, so CHECKPOINT is shown for
            // the remaining 1.5 s; at 44 s FOCUS is shown for 3 s instead.
            float checkPointTime = camSkier.RaceSource.FirstRaceData().checkPointList[skierPosition] * 0.001f;

            if (scoreBoardTime - checkPointTime < 3.0f)
            {
                eventCheckPoint = new EventCheckPoint(skierPosition, camSkier.RaceSource.FirstRaceData().checkPointList[skierPosition], false);
                SetState(HudState.CHECKPOINT);
                checkPointShowTime = 3.0f - (scoreBoardTime - checkPointTime);
            }
            else
            {
                focusShowTime = 3.0f;
                SetState(HudState.FOCUS);
            }
        }
        else
        {
            focusShowTime = 3.0f;
            SetState(HudState.FOCUS);
        }
    }

    public void OnJump(EventJump thisEvent)
    {
        if (!isVisible) return;

        // Takeoff stores the reported distance and clears the hold, so prepareJump shows a live
        // figure; landing starts a 2.5 s hold.
        if (thisEvent.isJumping)
        {
            jumpDistance = (int)thisEvent.distance;
            jumpDistanceShowTime = 0;
        }
        else
            jumpDistanceShowTime = 2.5f;
    }

    public virtual void OnBonusTime(EventAddBonusTime thisEvent)
    {
        ((MobileHud)this).showTimeBombMessage("+" + ((int)thisEvent.bonusTime).ToString() + " sec");
        // The bonus text takes the message slot, so the remaining-time message stays off until
        // messageIsRemainTime is set back by the message timer or a reset. A bonus of 4.7 shows as
        // +4 sec because the cast truncates.
        messageIsRemainTime = false;
    }

    public void Reset()
    {
        resetState();
        Globals.LogCategoryTrace(LogCat.HUD, "Resetting Hud");
        HideAllObjects();
    }

    public virtual void setExtremeMode()
    {
        HideAllObjects();
    }

    protected void prepareGhostText(int time)
    {
        // In extreme mode outside replays, the ghost time is blanked until the finish. STARTING
        // and PRE_CHECKPOINT use the tenths format; every other state uses the full format.
        if (isExtreme && !isReplay && CurrentState != HudState.FINISHED)
        {
            ((MobileHud)this).showGhostTime(string.Empty, true, true);
            return;
        }

        if ((CurrentState == HudState.STARTING || CurrentState == HudState.PRE_CHECKPOINT))
        {
            string ghostTime = ModeGameRace.FormatTimeTenths(time);
            ((MobileHud)this).showGhostTime(ghostTime, false, false);
        }
        else
        {
            string ghostTime = ModeGameRace.FormatTime(time);
            ((MobileHud)this).showGhostTime(ghostTime, true, false);
        }
    }

    protected virtual void showPlayerTimeText(int time)
    {
        // CHECKPOINT, FINISHED and BEFORE_STARTING show the full format; the running states show
        // tenths.
        if ((CurrentState == HudState.CHECKPOINT || CurrentState == HudState.FINISHED) ||
            (CurrentState == HudState.BEFORE_STARTING))
            ((MobileHud)this).showPlayerTime(ModeGameRace.FormatTime(time), true);
        else
            ((MobileHud)this).showPlayerTime(ModeGameRace.FormatTimeTenths(time), false);
    }

    public virtual void OnPreUpdate()
    {
        Globals.LogCategoryTrace(LogCat.HUD, "Show Hud");

        GameObject go = getHudObject();
        if ((UnityEngine.Object)go != (UnityEngine.Object)null)
            go.SetActive(true);
    }

    public static string getCheckPointName(int checkPointNumber, List<IdxList> checkPointList)
    {
        // Return the name or time of the first, fastest entry at that checkpoint; both throw if
        // the index is out of range or nobody has a time there.
        return checkPointList[checkPointNumber].skierNameList[0];
    }

    public static int getCheckPointTime(int checkPointNumber, List<IdxList> checkPointList)
    {
        return checkPointList[checkPointNumber].skierTimeList[0];
    }

    protected void preparePreCheckPoint()
    {
        if (CurrentState == HudState.PRE_CHECKPOINT)
        {
            if (hasGhost)
            {
                ghostName = getCheckPointName(checkPointNumber, checkPointList);
                prepareGhostText(getCheckPointTime(checkPointNumber, checkPointList));
            }
        }
    }

    protected void prepareSpeed()
    {
        if (HudSpeed.IsEnabled())
        {
            float speed = (float)camSkier.Speed();
            // Speed is treated as metres per second: 10 m/s times 3.6 gives "36.0 km/h".
            speed = speed * 3.6f;
            ((MobileHud)this).showSpeed(speed.ToString("0.0") + " km/h");
        }
    }

    protected void preparePlayerTime()
    {
        // The running time is not refreshed on the checkpoint and finish views, so the time shown
        // there stays fixed.
        if (CurrentState != HudState.FINISHED
            && CurrentState != HudState.CHECKPOINT)
        {
            // LastTime is in seconds and is clamped at 0 before conversion to milliseconds; e.g.
            // 12.34 s becomes 12340.
            float scoreBoardTime = (float)camSkier.GetData().LastTime;
            scoreBoardTime = Mathf.Max(scoreBoardTime, 0.0f);
            ((MobileHud)this).showPlayerTime(ModeGameRace.FormatTimeTenths((int)(scoreBoardTime * 1000)), false);
        }
    }

    protected void prepareJump()
    {
        // Runs only while the speed display is on and a jump figure is set. During the landing
        // hold, the stored distance is shown only above 5 m and is cleared to -1 when the hold
        // runs out. With no hold, the figure is refreshed from GetForwardSpeed each frame.
        if (!HudSpeed.IsEnabled())
            return;

        if (jumpDistance < 0)
            return;

        if (jumpDistanceShowTime > 0)
        {
            jumpDistanceShowTime -= deltaTime;
            if (jumpDistanceShowTime <= 0)
                jumpDistance = -1;
            else if (jumpDistance > 5)
            {
                ((MobileHud)this).showJump(jumpDistance + " m");
            }
        }
        else
        {
            jumpDistance = (int)camSkier.GetForwardSpeed();
            ((MobileHud)this).showJump(jumpDistance + " m");
        }
    }

    protected void ShowTimeBombMessageIfNeeded()
    {
        if (!messageIsRemainTime) return;

        // LastTime is read as the time left. It is shown with one decimal only from 0 to under 5
        // seconds, while the race world runs, outside the start countdown, and not while a bonus
        // message owns the slot.
        float remainTime = (float)camSkier.GetData().LastTime;
        if (CurrentState != HudState.STARTING && raceMode.RaceWorld.IsRunning() && remainTime >= 0 && remainTime < 5)
            ((MobileHud)this).showTimeBombMessage(remainTime.ToString("0.0"));
    }

    private int getLeadingSkierIdx()
    {
        float max1Val = 0;
        float max2Val = 0;
        int max1 = -1;
        int max2 = -1;

        for (int i = 0; i < raceMode.RaceWorld.Skiers().Count; i++)
        {
            float val1 = (float)raceMode.RaceWorld.Skiers()[i].Distance();
            if (max1 < 0)
            {
                max1Val = val1;
                max1 = 0;
            }
            else if (val1 > max1Val)
            {
                max2 = max1;
                max2Val = max1Val;
                max1 = i;
                max1Val = val1;
            }
            else if (max2 < 0 || val1 > max2Val)
            {
                max2Val = val1;
                max2 = i;
            }
        }

        int idxToUse = camSkier.Distance() != max1Val ? max1 : max2;
        if (idxToUse < 0) return -1;

        return raceMode.RaceInfo.searchSkierIdx(idxToUse);
    }

}
