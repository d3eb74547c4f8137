/*
 * Builds a two-row training ranking screen after a race. OnActivate loads the layout and then runs
 * OnLoad. Outside replays, OnLoad makes a record for the live skier's run. If a training ghost is
 * set, it adds a record for that ghost too, ordering the two by final time according to the race's
 * result kind. SetList clones the template row CanvasRank for every entry after the first, stacks
 * each clone one template height lower, and writes entry 0 into the template itself. SetLine fills
 * one row's highlight, rank, flag, name and time.
 */
using System.Collections.Generic;

using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Appearances;
using Bitwise;
using Core;
using RaceControls;
using Records2;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameRaceRanking : State
{
    public Canvas CanvasContent;

    public Canvas CanvasRank;

    public Canvas CanvasRanking;

    public Canvas CanvasRankingRoot;

    public Label LabelRankTitle;

    public GhostData GhostDataTraining;

    private int currentRank;

    /// <summary>
    /// Holds only the cloned rows added under the template, not the template itself. It is emptied
    /// at the start of each SetList and on deactivate.
    /// </summary>
    private List<Canvas> rankingRows = new List<Canvas>();

    public override void OnChildRemoved(ControlNode instance)
    {
        base.OnChildRemoved(instance);
    }

    public override void OnDeactivate()
    {
        rankingRows.Clear();

        base.OnDeactivate();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameRaceRanking", null));

        // Runs after the layout is set as root, so the rows and title it writes are those of the
        // loaded screen.
        OnLoad();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    private void SetList(RankingData data)
    {
        // Null data or a null entry list leaves the screen as it is.
        if (data == null || data.Entries == null)
            return;

        rankingRows.Clear();
        
        int count = data.Entries.Count;
        // With no entries the template row is hidden and no clones are made.
        CanvasRank.Visible = count > 0;
        // The offset starts at the template's top and grows by one template height per clone. For
        // example, top 100 and height 40 put entry 1 at 140 and entry 2 at 180.
        float? offset = CanvasRank.GetTop();
        
        // Starts at 1 because entry 0 is written into the template after the loop.
        for (int i = 1; i < count; i++)
        {
            Canvas canvasRank = CanvasRank.Clone(true) as Canvas;
            if (canvasRank != null)
            {
                offset = offset + CanvasRank.GetHeight();
                canvasRank.SetTop(offset);

                canvasRank.SetEnabled(i < count);
                if (canvasRank.IsEnabled())
                    SetLine(canvasRank, data.Entries[i], i, data.HighlightIndex == i);

                // Added to the template's parent so each clone sits beside the template in the
                // same container.
                CanvasRank.GetParent().AddChild(canvasRank);

                rankingRows.Add(canvasRank);
            }
        }

        if (count > 0)
            SetLine(CanvasRank, data.Entries[0], 0, data.HighlightIndex == 0);
    }

    private void SetLine(Control node, LineRecord record, int rank, bool own)
    {
        // Each child control is looked up by id, and any control the row lacks is skipped.
        Image imgHighlight = node.GetControlById<Image>("ImageHighlight");
        if (imgHighlight != null)
            imgHighlight.Visible = own;

        Label labelRank = node.GetControlById<Label>("LabelRank");
        if (labelRank != null)
        {
            // Id carries the displayed place. Zero or below shows dashes.
            if (record.Id > 0)
                labelRank.SetText(record.Id.ToString());
            else
                labelRank.SetText("--");
        }

        Image imgFlag = node.GetControlById<Image>("ImageFlag");
        if (imgFlag != null)
            imgFlag.SetTexture(getFlag(record));

        labelRank = node.GetControlById<Label>("LabelName");
        if (labelRank != null)
        {
            Color color = labelRank.GetTextColor();
            // Forces the name text fully opaque while keeping its colour channels.
            color.a = 1.0f;
            labelRank.SetTextColor(color);
            
            // The label is both the translation key and the fallback, so an untranslated name
            // shows unchanged.
            labelRank.SetText(StringTable.TranslateWithDefault(record.Label, record.Label));
        }
        
        labelRank = node.GetControlById<Label>("LabelResult");
        if (labelRank != null)
        {
            // Count is in milliseconds: 83456 becomes 83.456 s, which getTimeString shows as
            // "1:23.456". Zero or below shows the placeholder.
            if (record.Count > 0)
                labelRank.SetText(getTimeString(record.Count / 1000.0f));
            else
                labelRank.SetText("--:--.---");
        }
    }

    private Texture2D getFlag(LineRecord record)
    {
        // The edition is found by the record's Tag. The record's Rank is passed on as the location
        // index, not as a place.
        XmlAppEdition edition = AppConfig.GetSection<XmlAppSectionEditions>().GetEdition(record.Tag);
        int location = record.Rank;
        return getFlag(edition, location);
    }

    private Texture2D getFlag(XmlAppEdition edition, int location)
    {
        string cCode = string.Empty;
        if (edition != null)
        {
            // Editions with locations use the per-location flag, otherwise the edition flag. No
            // edition or an empty code falls back to the INT texture.
            if (edition.Locations.Length > 0)
                cCode = edition.GetLocationFlag(location);
            else
                cCode = edition.Flag;
        }

        return AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Avatar/Flag/" + (cCode.Length > 0 ? cCode : "INT") + ".png", true) as Texture2D;
    }

    private void OnLoad()
    {
        // In a replay nothing is filled, so the rows and title keep their layout contents.
        if (State.EnsureRoot<ModeGameRace>().IsReplay)
            return;

        GhostData ownGhost = State.EnsureRoot<ModeGameRace>().RaceWorld.getLiveSkier().RaceSource;

        // The live run's place, either 1 or 2.
        currentRank = 1;
        if (GhostDataTraining != null)
        {
            // For TimeAttack a larger total ranks higher, so the live run drops to 2 when its
            // total is smaller. For other kinds it drops to 2 when its total is larger. Equal
            // totals keep it first.
            if (State.EnsureRoot<ModeGameRace>().RaceWorld.Skiers()[0].GetData().GetResultKind() == RaceControls.RaceController.ResultKind.TimeAttack)
            {
                if (ownGhost.TotalFinalTime() < GhostDataTraining.TotalFinalTime())
                    currentRank++;
            }
            else if (ownGhost.TotalFinalTime() > GhostDataTraining.TotalFinalTime())
                currentRank++;
        }

        LineRecord ownRecord = new LineRecord();
        ownRecord.Label = ownGhost.Header.Key;
        ownRecord.Tag = ownGhost.Header.Owner;
        // Rank here holds the header revision, which getFlag uses as a location index. The place
        // goes into Id below.
        ownRecord.Rank = ownGhost.Header.Revision;
        ownRecord.Count = ownGhost.TotalFinalTime();
        ownRecord.Id = currentRank;
        ownRecord.Weight = -1f;

        List<LineRecord> list = new List<LineRecord>();
        list.Add(ownRecord);

        int ownIndex = 0;
        if (GhostDataTraining != null)
        {
            LineRecord trainingRecord = new LineRecord();
            trainingRecord.Label = GhostDataTraining.Header.Key;
            trainingRecord.Tag = GhostDataTraining.Header.Owner;
            trainingRecord.Rank = GhostDataTraining.Header.Revision;
            trainingRecord.Count = GhostDataTraining.TotalFinalTime();
            // The training record takes whichever place the live run did not.
            trainingRecord.Id = currentRank == 1 ? 2 : 1;
            trainingRecord.Weight = -1f;

            // List order follows the places. When the live run is second, the training record goes
            // first and ownIndex becomes 1, so the highlight stays on the live run's row.
            if (currentRank != 2)
                list.Add(trainingRecord);
            else
            {
                list.Insert(0, trainingRecord);
                ownIndex++;
            }
        }

        SetList(new RankingData(list, ownIndex));

        string cTitle = StringTable.Translate("Training") + " " +
            StringTable.Translate(State.EnsureRoot<ModeGameRace>().CurrentTrackName);

        LabelRankTitle.SetText(cTitle);
    }

    private string getTimeString(float second)
    {
        // For example, 125.5 s gives 2 minutes, and the remaining 5.5 s prints as "2:05.500".
        int nMinutes = (int)(second / 60);
        second -= nMinutes * 60;
        return nMinutes + ":" + second.ToString("00.000");
    }

    /// <summary>
    /// Pairs the ranking entries with the index of the row to highlight. The parameterless form
    /// uses -1, which highlights no row.
    /// </summary>
    private class RankingData
    {
        public List<LineRecord> Entries;
        public int HighlightIndex;

        public RankingData()
        {
            Entries = null;
            HighlightIndex = -1;
        }

        public RankingData(List<LineRecord> list, int ownIndex)
        {
            this.Entries = list;
            this.HighlightIndex = ownIndex;
        }
    }
}
