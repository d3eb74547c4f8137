/*
 * Shows the end-of-race summary. On activation it reads the live skier's run, the fastest ghost
 * kept by the finished state, and the stored personal best for the mode, track and weather key. It
 * then sets the title to rewinded, new personal best (saved at once), or finished with the old
 * best. TimeAttack fills only the final row. Other modes fill six checkpoint rows with cumulative
 * times, sector splits and signed differences against ghost and best, coloured by setColor and
 * setColorSector. Best lists hold six cumulative millisecond values, and index 5 is the final
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Appearances;
using Core;
using RaceControls;
using Skiing;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameRaceSummary : StateGameMenuBar
{
	public Canvas CanvasSummary;

	public Label LabelTitle;

	public Label LabelTime1; // own time
	public Label LabelSector1;
	public Label LabelGhost1; // ghost time
	public Label LabelSectorGH1;
	public Label LabelDiff1;
	public Label LabelPB1; // Personal Best
	public Label LabelSectorPB1;
	public Label LabelDiffPB1;

	public Label LabelTime2;
	public Label LabelSector2;
	public Label LabelGhost2;
	public Label LabelSectorGH2;
	public Label LabelDiff2;
	public Label LabelPB2;
	public Label LabelSectorPB2;
	public Label LabelDiffPB2;

	public Label LabelTime3;
	public Label LabelSector3;
	public Label LabelGhost3;
	public Label LabelSectorGH3;
	public Label LabelDiff3;
	public Label LabelPB3;
	public Label LabelSectorPB3;
	public Label LabelDiffPB3;

	public Label LabelTime4;
	public Label LabelSector4;
	public Label LabelGhost4;
	public Label LabelSectorGH4;
	public Label LabelDiff4;
	public Label LabelPB4;
	public Label LabelSectorPB4;
	public Label LabelDiffPB4;

	public Label LabelTime5;
	public Label LabelSector5;
	public Label LabelGhost5;
	public Label LabelSectorGH5;
	public Label LabelDiff5;
	public Label LabelPB5;
	public Label LabelSectorPB5;
	public Label LabelDiffPB5;

	public Label LabelTime6;
	public Label LabelSector6;
	public Label LabelGhost6;
	public Label LabelSectorGH6;
	public Label LabelDiff6;
	public Label LabelPB6;
	public Label LabelSectorPB6;
	public Label LabelDiffPB6;

    /// <summary>
    /// Set from checkPersonalBest during activation, before the stored best is overwritten.
    /// </summary>
    private bool isPB;

    private GhostData ghostRaceData;
    private GhostData ownRaceData;

    /// <summary>
    /// The stored best list. Indexes 0 to 5 are read, 5 is the final time, and 0 or below means no
    /// value. It is loaded only when a live skier exists.
    /// </summary>
    private List<int> pbData;

    private ModeGameRace game;

    /// <summary>
    /// Cleared on deactivate so an action does not carry into the next activation.
    /// </summary>
    public Action CallbackFinishedAnimation;

	public override void OnDeactivate()
	{
        CallbackFinishedAnimation = null;
        
		base.OnDeactivate();
	}

	public override void OnActivate()
	{
        base.OnActivate();

        game = State.EnsureRoot<ModeGameRace>();
        ownRaceData = null;
        ghostRaceData = null;
        // Without a race world or live skier, both runs stay null. The screen then shows only the
        // plain finished title and returns before any row is filled.
        if (game.RaceWorld != null && game.RaceWorld.getLiveSkier() != null)
        {
            ownRaceData = game.RaceWorld.getLiveSkier().RaceSource;
            // The ghost comes from the finished state, not from getFastestGhost.
            ghostRaceData = State.EnsureRoot<StateGameRaceFinished>().fastestGhost;
            pbData = getPersonalBest();
        }

        SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceSummary", null));

        string title = StringTable.Translate("StateGameRaceSummary.Finished");
        
        // highscore is applied only when the game is finished normally.
        if (ownRaceData != null)
        {
            // Must run before setPersonalBest, which replaces the list it compares against.
            isPB = checkPersonalBest();

            // A rewinded run gets its own title and never saves a best, even when faster.
            if (ownRaceData.FirstRaceData().raceData.isRewinded())
                title = StringTable.Translate("StateGameRaceSummary.Rewinded");
            
            else if (isPB)
            {
                setPersonalBest();
                title = StringTable.Translate("StateGameRaceSummary.PersonalBest");
            }
            else if (pbData[5] > 0)
                title += " (pb: " + ModeGameRace.FormatTime(pbData[5]) + ")";
        }

        LabelTitle.SetText(title);

        if (ownRaceData == null)
            return;

        // TimeAttack fills only the sixth row with the three totals, without sectors or
        // differences.
        if (isTimeBomb())
        {
            LabelTime6.SetText(ModeGameRace.FormatTime(ownRaceData.TotalFinalTime()));

            if (ghostRaceData != null)
                LabelGhost6.SetText(ModeGameRace.FormatTime(ghostRaceData.TotalFinalTime()));

            if (pbData[5] > 0)
                LabelPB6.SetText(ModeGameRace.FormatTime(pbData[5]));

            return;
        }

        makeSummary();
    }

    private List<int> getPersonalBest()
    {
        SkiSettings settings = ownRaceData.GetSettings();
        // The same mode, track and weather concatenation is built in setPersonalBest, so reads and
        // writes use one key.
        string type = string.Concat(settings.gameMode, settings.track, settings.weather);
        return State.EnsureRoot<UserConfigManager>().Config.get_PB(type);
    }

    private bool checkPersonalBest()
    {
        List<int> list = pbData;
        // With no stored final time, any finished run counts as a new best.
        if (list[5] <= 0)
            return true;
        return compareTime(ownRaceData.TotalFinalTime(), list[5]);
    }

    private void setPersonalBest()
    {
        SkiSettings settings = ownRaceData.GetSettings();
        string type = string.Concat(settings.gameMode, settings.track, settings.weather);
        List<int> list;
        // Other modes store the first race data's checkpoint list. TimeAttack stores zero
        // checkpoints plus the final time at index 5, matching its single-row display.
        if (!isTimeBomb())
            list = ownRaceData.raceData[0].checkPointList;
        else
        {
            list = new List<int> { 0, 0, 0, 0, 0, ownRaceData.TotalFinalTime() };
        }

        State.EnsureRoot<UserConfigManager>().Config.set_PB(type, list);
        State.EnsureRoot<UserConfigManager>().save();
    }

    private bool isTimeBomb()
    {
        // Builds a controller for the current mode only to read its result kind, and does so again
        // on every call.
        RaceController controller = RaceController.CreateForMode(State.EnsureRoot<ModeGameRace>().CurrentGameMode, string.Empty, null);
        return controller.GetResultKind() == RaceControls.RaceController.ResultKind.TimeAttack;
    }

    /// <summary>
    /// Returns true when time1 beats time2. In TimeAttack the larger time wins; otherwise the
    /// smaller one does.
    /// </summary>
    private bool compareTime(int time1, int time2)
    {
        RaceController controller = RaceController.CreateForMode(State.EnsureRoot<ModeGameRace>().CurrentGameMode, string.Empty, null);
        if (controller.GetResultKind() == RaceControls.RaceController.ResultKind.TimeAttack)
        {
            // time bomb
            return time1 > time2;
        }
        return time1 < time2;
    }

    /// <summary>
    /// Picks the non-live skier with the lowest total. If none exists, it tries the stored training
    /// ghost for this track, weather and mode. That ghost is accepted only when it loads, is
    /// version 2 and has a timestamp different from the live run's.
    /// </summary>
    private GhostData getFastestGhost()
    {
        GhostData fastest = null;

        // ghosts in game
        int fastestTime = 99999999;
        foreach (Skiing.SkierPhysics skier in game.RaceWorld.Skiers())
        {
            if (skier.isLiveSkier)
                continue;

            GhostData player = skier.RaceSource;
            int time = player.TotalFinalTime();
            if (time < fastestTime)
            {
                fastestTime = time;
                fastest = player;
            }
        }

        // training ghost
        if (fastest == null)
        {
            bool t2;
            XmlGameOfflineProfile.GhostDataPair pair = XmlGameOfflineProfile.GetTrainingGhostForRacing(game.CurrentTrackName, game.CurrentWeather, game.CurrentGameMode, out t2);
            GhostData ghostData;
            if (pair != null && GhostData.TryLoad(pair.Data, out ghostData) && ghostData.Version == 2 && ownRaceData.timestamp != ghostData.timestamp)
            {
                fastest = ghostData;
            }
        }

        return fastest;
    }

    /// <summary>
    /// Each array needs at least six cumulative millisecond entries. Row n shows the cumulative
    /// time and the sector split, entry n minus entry n-1. A zero ghost or best entry leaves that
    /// row's ghost or best labels untouched.
    /// </summary>
    private void fillRows(int[] ownTimes, int[] ghostTimes, int[] pbTimes)
    {
        int own = ownTimes[0];
        LabelTime1.SetText(ModeGameRace.FormatTime(own));
        LabelSector1.SetText(convertSectorTime(own));
        // ghost1, ghost3, best and ghost0 keep their values between rows. A later row whose ghost
        // or best entry is zero reuses the earlier row's values in setColorSector.
        int ghost1 = 0, ghost2, ghost3 = 0, best = 0;
        if (pbTimes[0] != 0)
        {   // P.B
            best = pbTimes[0];
            LabelPB1.SetText(ModeGameRace.FormatTime(best));
            LabelSectorPB1.SetText(convertSectorTime(best));
            // For example, own 30500 against best 31000 gives a signed difference of -500 ms,
            // coloured green.
            LabelDiffPB1.SetText(ModeGameRace.FormatSignedTime(own - best));
            setColor(LabelDiffPB1, own, best);
        }
        if (ghostTimes[0] != 0)
        {
            ghost1 = ghostTimes[0];
            LabelGhost1.SetText(ModeGameRace.FormatTime(ghost1));
            LabelSectorGH1.SetText(convertSectorTime(ghost1));
            LabelDiff1.SetText(ModeGameRace.FormatSignedTime(own - ghost1));
            setColor(LabelDiff1, own, ghost1);
        }
        setColorSector(LabelSector1, LabelSectorGH1, LabelSectorPB1, own, ghost1, best);


        own = ownTimes[1];
        // ghost2 holds the live run's previous checkpoint, not a ghost time. With own[0]=30000 and
        // own[1]=62500, the sector shows "32.500".
        ghost2 = ownTimes[0];
        LabelTime2.SetText(ModeGameRace.FormatTime(own));
        LabelSector2.SetText(convertSectorTime(own - ghost2));
        int ghost0 = 0;
        if (pbTimes[1] != 0)
        {   // P.B
            best = pbTimes[1];
            ghost0 = pbTimes[0];
            LabelPB2.SetText(ModeGameRace.FormatTime(best));
            LabelSectorPB2.SetText(convertSectorTime(best - ghost0));
            LabelDiffPB2.SetText(ModeGameRace.FormatSignedTime(own - best));
            setColor(LabelDiffPB2, own, best);
        }
        if (ghostTimes[1] != 0)
        {
            ghost1 = ghostTimes[1];
            ghost3 = ghostTimes[0];
            LabelGhost2.SetText(ModeGameRace.FormatTime(ghost1));
            LabelSectorGH2.SetText(convertSectorTime(ghost1 - ghost3));
            LabelDiff2.SetText(ModeGameRace.FormatSignedTime(own - ghost1));
            setColor(LabelDiff2, own, ghost1);
        }
        // The three sector splits each subtract the previous checkpoint of the same run.
        setColorSector(LabelSector2, LabelSectorGH2, LabelSectorPB2, own - ghost2, ghost1 - ghost3, best - ghost0);


        own = ownTimes[2];
        ghost2 = ownTimes[1];
        LabelTime3.SetText(ModeGameRace.FormatTime(own));
        LabelSector3.SetText(convertSectorTime(own - ghost2));
        if (pbTimes[2] != 0)
        {   // P.B
            best = pbTimes[2];
            ghost0 = pbTimes[1];
            LabelPB3.SetText(ModeGameRace.FormatTime(best));
            LabelSectorPB3.SetText(convertSectorTime(best - ghost0));
            LabelDiffPB3.SetText(ModeGameRace.FormatSignedTime(own - best));
            setColor(LabelDiffPB3, own, best);
        }
        if (ghostTimes[2] != 0)
        {
            ghost1 = ghostTimes[2];
            ghost3 = ghostTimes[1];
            LabelGhost3.SetText(ModeGameRace.FormatTime(ghost1));
            LabelSectorGH3.SetText(convertSectorTime(ghost1 - ghost3));
            LabelDiff3.SetText(ModeGameRace.FormatSignedTime(own - ghost1));
            setColor(LabelDiff3, own, ghost1);
        }
        setColorSector(LabelSector3, LabelSectorGH3, LabelSectorPB3, own - ghost2, ghost1 - ghost3, best - ghost0);


        own = ownTimes[3];
        ghost2 = ownTimes[2];
        LabelTime4.SetText(ModeGameRace.FormatTime(own));
        LabelSector4.SetText(convertSectorTime(own - ghost2));
        if (pbTimes[3] != 0)
        {   // P.B
            best = pbTimes[3];
            ghost0 = pbTimes[2];
            LabelPB4.SetText(ModeGameRace.FormatTime(best));
            LabelSectorPB4.SetText(convertSectorTime(best - ghost0));
            LabelDiffPB4.SetText(ModeGameRace.FormatSignedTime(own - best));
            setColor(LabelDiffPB4, own, best);
        }
        if (ghostTimes[3] != 0)
        {
            ghost1 = ghostTimes[3];
            ghost3 = ghostTimes[2];
            LabelGhost4.SetText(ModeGameRace.FormatTime(ghost1));
            LabelSectorGH4.SetText(convertSectorTime(ghost1 - ghost3));
            LabelDiff4.SetText(ModeGameRace.FormatSignedTime(own - ghost1));
            setColor(LabelDiff4, own, ghost1);
        }
        setColorSector(LabelSector4, LabelSectorGH4, LabelSectorPB4, own - ghost2, ghost1 - ghost3, best - ghost0);

        
        own = ownTimes[4];
        ghost2 = ownTimes[3];
        LabelTime5.SetText(ModeGameRace.FormatTime(own));
        LabelSector5.SetText(convertSectorTime(own - ghost2));
        if (pbTimes[4] != 0)
        {   // P.B
            best = pbTimes[4];
            ghost0 = pbTimes[3];
            LabelPB5.SetText(ModeGameRace.FormatTime(best));
            LabelSectorPB5.SetText(convertSectorTime(best - ghost0));
            LabelDiffPB5.SetText(ModeGameRace.FormatSignedTime(own - best));
            setColor(LabelDiffPB5, own, best);
        }
        if (ghostTimes[4] != 0)
        {
            ghost1 = ghostTimes[4];
            ghost3 = ghostTimes[3];
            LabelGhost5.SetText(ModeGameRace.FormatTime(ghost1));
            LabelSectorGH5.SetText(convertSectorTime(ghost1 - ghost3));
            LabelDiff5.SetText(ModeGameRace.FormatSignedTime(own - ghost1));
            setColor(LabelDiff5, own, ghost1);
        }
        setColorSector(LabelSector5, LabelSectorGH5, LabelSectorPB5, own - ghost2, ghost1 - ghost3, best - ghost0);


        own = ownTimes[5];
        ghost2 = ownTimes[4];
        LabelTime6.SetText(ModeGameRace.FormatTime(own));
        LabelSector6.SetText(convertSectorTime(own - ghost2));
        if (pbTimes[5] != 0)
        {   // P.B
            best = pbTimes[5];
            ghost0 = pbTimes[4];
            LabelPB6.SetText(ModeGameRace.FormatTime(best));
            LabelSectorPB6.SetText(convertSectorTime(best - ghost0));
            LabelDiffPB6.SetText(ModeGameRace.FormatSignedTime(own - best));
            setColor(LabelDiffPB6, own, best);
        }
        if (ghostTimes[5] != 0)
        {
            ghost1 = ghostTimes[5];
            ghost3 = ghostTimes[4];
            LabelGhost6.SetText(ModeGameRace.FormatTime(ghost1));
            LabelSectorGH6.SetText(convertSectorTime(ghost1 - ghost3));
            LabelDiff6.SetText(ModeGameRace.FormatSignedTime(own - ghost1));
            setColor(LabelDiff6, own, ghost1);
        }
        setColorSector(LabelSector6, LabelSectorGH6, LabelSectorPB6, own - ghost2, ghost1 - ghost3, best - ghost0);
    }

    // for diff
    private static void setColor(Label label, int own, int ghost)
    {
        if (own == ghost)
            return;

        Color red = new Color(1, 0.4f, 0.4f);
        Color green = new Color(0.4f, 1, 0.4f);

        if (own >= ghost)
        {
            label.SetTextColor(red);
            return;
        }

        label.SetTextColor(green);
    }

    // for sector time
    private static void setColorSector(Label labelOwn, Label labelGH, Label labelPB, int own, int ghost, int pb)
    {
        // Zero means missing. It becomes the sentinel so it can never be fastest, and the sentinel
        // checks below keep it out of the slowest pick.
        if (ghost == 0)
            ghost = 99999999;
        if (pb == 0)
            pb = 99999999;

        Color red = new Color(1, 0.4f, 0.4f);
        Color green = new Color(0.4f, 1, 0.4f);
        Color blue = new Color(0.4f, 0.4f, 1);

        int fastest = own;
        if (fastest > ghost)
            fastest = ghost;
        if (fastest > pb)
            fastest = pb;

        // Despite its name, minPos ends as the largest present value, the slowest. For example,
        // own 32500, ghost 32000 and pb 0 make the ghost green, own red, and pb (the sentinel)
        // blue.
        int minPos = own;
        if (minPos < ghost && ghost < 99999999)
            minPos = ghost;
        if (minPos < pb && pb < 99999999)
            minPos = pb;

        labelOwn.SetTextColor(
            (own == fastest) ? green :
            (own == minPos) ? red : blue);

        labelGH.SetTextColor(
            (ghost == fastest) ? green :
            (ghost == minPos) ? red : blue);

        labelPB.SetTextColor(
            (pb == fastest) ? green :
            (pb == minPos) ? red : blue);
    }

    /// <summary>
    /// Converts milliseconds to seconds with at least two integer digits and three decimals. 5250
    /// gives "05.250" and 125500 gives "125.500".
    /// </summary>
    public static string convertSectorTime(int A_0)
    {
        return (A_0 / 1000f).ToString("00.000");
    }

    private void makeSummary()
    {
        // Uses the first race data's checkpoints. A missing ghost becomes six zeros, so all ghost
        // labels stay unchanged.
        int[] own = ownRaceData.raceData[0].checkPointList.ToArray();
        int[] ghost;
        if (ghostRaceData != null)
            ghost = ghostRaceData.raceData[0].checkPointList.ToArray();
        else
            ghost = new int[6] { 0, 0, 0, 0, 0, 0 };
        // Passed as stored, so the best list must hold at least six values for fillRows.
        int[] cp = pbData.ToArray();
        fillRows(own, ghost, cp);
    }

}
