/*
 * Runs a countdown race mode: the clock starts at the track's first bonus time and drains every
 * frame in RecordTime. Each checkpoint crossed in TryPassCheckpoint adds that checkpoint's bonus,
 * scaled down by lap count and by how long the segment took. After the last checkpoint the skier
 * is beamed back to the track and a new lap begins. The run ends when the clock reaches zero, and
 * the total time survived is recorded as the final time. TimeAttackSnapshot saves and restores the
 * per-run counters.
 */
using System;
using System.Collections.Generic;
using Appearances;
using Bitwise;
using Core;
using UnityEngine;

namespace RaceControls
{
    public class TimeAttackGame : RaceController
    {
        /// <summary>
        /// Seconds elapsed in the run; this becomes the final time.
        /// </summary>
        private double totalTime;

        /// <summary>
        /// Countdown clock in seconds; the run ends when it reaches zero.
        /// </summary>
        private double remainingTime;

        /// <summary>
        /// Completed laps; each one lowers the bonuses by penaltyFactor.
        /// </summary>
        private int lapCount;

        /// <summary>
        /// Entry 0 is the starting time, and entry i is the bonus for checkpoint i, counting from
        /// 1.
        /// </summary>
        private List<double> bonusTimes = new List<double>();

        /// <summary>
        /// Budget of 240 seconds per segment; what remains of it when a checkpoint is passed scales
        /// the bonus.
        /// </summary>
        private double segmentTime = 4L * 60.0;

        /// <summary>
        /// The whole second last seen during the final countdown, so a second is traced only when
        /// it changes.
        /// </summary>
        private int lastCountdownSecond = -1;

        /// <summary>
        /// Counts down each frame; it is set to 4 on a checkpoint, held at 5 in the final five
        /// seconds and set to 10 at the end.
        /// </summary>
        private double messageTimer;

        protected string trackName;

        private double penaltyFactor;

        public TimeAttackGame(string trackName)
        {
            this.trackName = trackName;
        }

        public override RaceController.RunSnapshot CreateSnapshot()
        {
            return new TimeAttackGame.TimeAttackSnapshot();
        }

        public override RaceController.ResultKind GetResultKind()
        {
            return RaceController.ResultKind.TimeAttack;
        }

        protected override void ComputeBestTime()
        {
            // The best time is the largest first-race final time across the recorded skiers; it
            // stays 0 when the list is empty.
            this.BestFinishTime = 0;
            foreach (RaceInfo.SkierData skierData in this.RaceRecord.skierDataList)
            {
                if ((long)skierData.data.raceData[0].finalTime > (long)this.BestFinishTime)
                {
                    this.BestFinishTime = skierData.data.raceData[0].finalTime;
                }
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            XmlGameMiniModes xmlGameMiniModes = AppConfig.GetSection<XmlGameMiniModes>();
            if (xmlGameMiniModes == null)
            {
                Globals.ReportError("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
                return;
            }
            // Only the first track entry that matches by name, ignoring case, is used.
            foreach (XmlGameMiniModes.TimeAttackInfo timeAttackInfo in xmlGameMiniModes.TimeAttack)
            {
                if (timeAttackInfo.TrackName.Equals(this.trackName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (XmlGameMiniModes.TimeAttackItem timeAttackItem in timeAttackInfo.TimeAttackItems)
                    {
                        this.bonusTimes.Add((double)timeAttackItem.BonusTime);
                    }
                    break;
                }
            }
            // With no bonus times, remainingTime and penaltyFactor stay at zero, and RecordTime
            // ends the run on its first call.
            if (this.bonusTimes.Count <= 0)
            {
                Globals.WarnMessage("GamePlayTimeAttack: no bonus times found for " + this.trackName, null);
                return;
            }
            this.remainingTime = this.bonusTimes[0];
            this.penaltyFactor = xmlGameMiniModes.TimeAttackPenaltyFactor;
        }

        public override bool ValidateFlags()
        {
            return true;
        }

        protected override bool TryPassCheckpoint()
        {
            double checkpointTime = this.CheckpointTimes[this.CheckpointIndex];
            // CheckpointTimes hold distances along the track, compared with World.Distance().
            bool reached = this.World.Distance() >= checkpointTime;
            bool result;
            if (reached)
            {
                // Fraction of this frame's travel before the crossing: offset 98, distance 102 and
                // checkpoint 100 give 0.5.
                double fraction = (checkpointTime - this.World.Offset()) / (this.World.Distance() - this.World.Offset());
                double partialFrame = this.FrameClock.StepDuration * fraction;
                double currentTime = this.World.CurrentTime();
                // Crossing time in whole milliseconds, stored in the race data's checkpoint list.
                int item = (int)((currentTime + partialFrame) * 1.0 * 1000.0);
                this.World.RaceSource.FirstRaceData().checkPointList.Add(item);
                this.CheckpointIndex++;
                // Segment budget left at the crossing: 180 s left gives a factor of 0.75, and the
                // budget is then reset to 240 for the next segment.
                this.segmentTime -= partialFrame;
                double segmentFactor = this.segmentTime / (4.0 * 60.0);
                this.segmentTime = 4.0 * 60.0;
                Globals.LogCategoryTrace(LogCat.GAMEPLAY, "CurrentCheckpiont: " + this.CheckpointIndex);
                // The bonus list must have one more entry than the checkpoints; on a mismatch the
                // checkpoint is already recorded and counted, but no bonus is added and false is
                // returned.
                if (this.CheckpointTimes.Count != this.bonusTimes.Count - 1)
                {
                    Globals.ReportError("Checkpoints.Count != mBonusTimes.Count-1: " + string.Format("CP: {0}, BT: {1}", this.CheckpointTimes.Count, this.bonusTimes.Count), null);
                    return false;
                }
                // Example: bonus 20, lap 1, penalty 0.1 and factor 0.75 give 20 * 0.9 * 0.75 =
                // 13.5 seconds.
                double bonus = this.bonusTimes[this.CheckpointIndex] * (1.0 - (double)this.lapCount * this.penaltyFactor) * segmentFactor;
                Globals.TraceCategoryMessage(LogCat.GAMEPLAY, string.Concat(new object[]
                {
                    "checkpoint: ",
                    this.CheckpointIndex,
                    ", remaining time = ",
                    this.remainingTime,
                    ", got time bonus ",
                    bonus
                }), null);
                this.messageTimer = 4.0;
                Globals.TraceCategoryMessage(LogCat.GAMEPLAY, "remaining time was: " + this.remainingTime, null);
                this.remainingTime += bonus;
                // Last checkpoint of the lap: returns to the track and resets the checkpoint,
                // flag, gate and pre-checkpoint counters for the next lap.
                if (this.CheckpointIndex >= this.CheckpointTimes.Count)
                {
                    this.World.BeamToTrack(10.0, false);
                    this.CheckpointIndex = 0;
                    this.FlagIndex = 0;
                    this.GateWindowStart = 0;
                    this.PreCheckpointIndex = 0;
                    this.lapCount++;
                }
                // The event carries the bonus as a float.
                this.Events.Add(new EventAddBonusTime
                {
                    bonusTime = (float)bonus
                });
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Pre-checkpoints play no part in this mode.
        /// </summary>
        protected override void TryPreCheckpoint()
        {
        }

        protected override void RecordTime()
        {
            double frameTime = this.FrameClock.StepDuration;
            // Every frame drains the segment budget and adds to the total; the countdown drains
            // only while positive, so it passes zero by at most one frame.
            this.segmentTime -= frameTime;
            this.totalTime += frameTime;
            if (this.messageTimer > 0.0)
            {
                this.messageTimer -= frameTime;
            }
            if (this.remainingTime > 0.0)
            {
                this.remainingTime -= frameTime;
            }
            // In the final five seconds, the whole seconds left are traced when they change, and
            // messageTimer is held at 5.
            if (this.remainingTime <= 5.0)
            {
                int seconds = (int)Mathf.Ceil((float)this.remainingTime);
                if (seconds != this.lastCountdownSecond)
                {
                    Globals.TraceCategoryMessage(LogCat.GAMEPLAY, string.Concat(new object[]
                    {
                        "remaining time: ",
                        this.remainingTime,
                        ", seconds: ",
                        seconds
                    }), null);
                }
                this.lastCountdownSecond = seconds;
                this.messageTimer = 5.0;
            }
            // LastTime reports the countdown, not the elapsed time.
            this.LastTime = this.remainingTime;
            if (this.remainingTime <= 0.0)
            {
                this.messageTimer = 10.0;
                // remainingTime is zero or negative here, so adding it removes the overshoot: a
                // total of 90.02 with -0.02 left gives 90000 ms.
                this.World.RaceSource.FirstRaceData().finalTime = (int)((this.totalTime + this.remainingTime) * 1000.0);
                Globals.TraceCategoryMessage(LogCat.GAMEPLAY, "finaltime = " + (int)((this.totalTime + this.remainingTime) * 1000.0), null);
                int difference = this.World.RaceSource.FirstRaceData().finalTime - this.BestFinishTime;
                // FinishedBest is 1 when there is no previous best or this time is at least as
                // large, and 0 when it is smaller.
                if (this.BestFinishTime != 0 && difference < 0)
                {
                    this.FinishedBest = 0;
                }
                else
                {
                    this.FinishedBest = 1;
                }
                // Inputs are reset, and the controller is marked started and done.
                this.ResetInputs();
                this.SetStarted(true);
                this.SetDone(true);
            }
        }

        /// <summary>
        /// Adds this mode's counters to the base snapshot; bonusTimes and penaltyFactor come from
        /// OnInitialize.
        /// </summary>
        public class TimeAttackSnapshot : RaceController.RunSnapshot
        {
            private double savedTotalTime;

            private double savedSegmentTime;

            private double savedRemainingTime;

            private int savedLastCountdownSecond;

            private int savedLapCount;

            private double savedMessageTimer;

            public override void readData(RaceController controller)
            {
                base.readData(controller);
                // For any other controller type, only the base fields are restored.
                if (controller is TimeAttackGame)
                {
                    TimeAttackGame game = controller as TimeAttackGame;
                    game.totalTime = this.savedTotalTime;
                    game.segmentTime = this.savedSegmentTime;
                    game.remainingTime = this.savedRemainingTime;
                    game.lastCountdownSecond = this.savedLastCountdownSecond;
                    game.lapCount = this.savedLapCount;
                    game.messageTimer = this.savedMessageTimer;
                }
            }

            public override void saveData(RaceController controller)
            {
                base.saveData(controller);
                if (controller is TimeAttackGame)
                {
                    TimeAttackGame game = controller as TimeAttackGame;
                    this.savedTotalTime = game.totalTime;
                    this.savedSegmentTime = game.segmentTime;
                    this.savedRemainingTime = game.remainingTime;
                    this.savedLastCountdownSecond = game.lastCountdownSecond;
                    this.savedLapCount = game.lapCount;
                    this.savedMessageTimer = game.messageTimer;
                }
            }
        }
    }
}
