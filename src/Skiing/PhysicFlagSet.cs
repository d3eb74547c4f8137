/*
 * Creates one PhysicLane per spline curve and loads each lane's qg list from a protobuf file kept
 * per gender in an asset bundle. LoadAndInitialize follows construction: it runs LoadFlags and
 * then calls B on every lane, but only after a successful load and only on a set built with isInit
 * true, so B sees loaded data. Entry i of the file goes to lane i, which ties the file's entry
 * count to the curve count. SaveFlags writes the same list shape back to a file under Assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Serialization;
using Core;
using Physics;
using ProtoBuf;
using RaceControls;
using UnityEngine;

namespace Skiing
{
    public class PhysicFlagSet
    {
        #region Fields

        /// <summary>
        ///     Name of the file in which physic flags will be stored.
        /// </summary>
        private const string FLAGS_FILENAME = "PhysicFlags.bytes";

        /// <summary>
        ///     used for file storing
        /// </summary>
        private string Gender;

        private bool m_isInitialized;

        #endregion

        #region Constructors

        /// <summary>
        /// Lane order, and the index passed to each PhysicLane, follow the order of flags.
        /// </summary>
        public PhysicFlagSet(PhysicsManager physic, string gender, List<SplineCurve> flags, bool isInit)
        {
            for (var i = 0; i < flags.Count(); ++i)
            {
                var flag = new PhysicLane(physic, i);
                flag.qI = flags[i];
                Lanes.Add(flag);
            }

            Gender = gender;
            m_isInitialized = isInit;
        }

        #endregion

        #region Fields

        public List<PhysicLane> Lanes = new List<PhysicLane>();

        #endregion

        #region Methods

        public void StepLanes()
        {
            foreach (var t in Lanes) t.A();
        }

        public bool LoadAndInitialize()
        {
            var flag = LoadFlags();
            // A failed load is reported and skips lane initialization.
            if (!flag)
            {
                Globals.ReportError("flag deserialization failed!", null);
                return false;
            }

            if (flag && m_isInitialized)
            {
                Globals.TraceCategoryMessage(LogCat.PHYSICS, "PhysicFlags.Init: initializing physicobjects", null);
                foreach (var t in Lanes)
                    t.B();
            }

            return flag;
        }

        private bool LoadFlags()
        {
            var ueTime0 = Globals.RealtimeSinceStartup();
            var ops = false;
            // With gender "X" the asset path is "Physic/X/PhysicFlags.bytes".
            var path = "Physic/" + Gender + "/" + FLAGS_FILENAME;
            var textAsset =
                AssetBundleManager.LoadBundledAsset(null, path, true) as TextAsset;

            var ueTime1 = Globals.RealtimeSinceStartup();

            if (textAsset != null)
            {
                List<FlagLaneDto> flagsData = null;

                using (var memoryStream = new MemoryStream(textAsset.bytes))
                {
                    try
                    {
                        // A parse exception is reported and leaves flagsData null, which leads
                        // into the failure branch below.
                        flagsData = Serializer.Deserialize<List<FlagLaneDto>>(memoryStream);
                    }
                    catch (Exception ex)
                    {
                        Globals.ReportError(ex.Message, null);
                    }
                    memoryStream.Close();
                }

                // All or nothing: if the entry count differs from the lane count, no lane is
                // updated and the method returns false.
                if (flagsData != null && flagsData.Count == Lanes.Count)
                {
                    for (var i = 0; i < flagsData.Count; ++i)
                        Lanes[i].qg = flagsData[i].Contacts;

                    var ueTime2 = Globals.RealtimeSinceStartup();

                    ops = true;

                    Globals.LogCategoryTrace(LogCat.PHYSICS, "flag loading done: lanes=" + Lanes.Count);

                    foreach (var temp in Lanes)
                        Globals.TraceCategoryMessage(LogCat.PHYSICS, "lane " + temp.qH + ", count " +
                                                                     (temp.qg != null ? temp.qg.Count : 0), null);
                    // The timings cover the asset fetch, then deserialization plus assignment, and
                    // are only traced.
                    Globals.TraceCategoryMessage(LogCat.PHYSICS, "Load Times: ", null);
                    Globals.TraceCategoryMessage(LogCat.PHYSICS, "GetAsset = " + (ueTime1 - ueTime0), null);
                    Globals.TraceCategoryMessage(LogCat.PHYSICS, "Deserialize = " + (ueTime2 - ueTime1), null);
                }
                else
                    Globals.LogCategoryTrace(LogCat.PHYSICS, "flag loading failed, path " + path);

                // The bytes were already read from the asset, so it is unloaded whether or not
                // parsing succeeded.
                Resources.UnloadAsset(textAsset);
            }
            else
                Globals.LogCategoryTrace(LogCat.PHYSICS, "flag asset not found.");

            return ops;
        }

        private void SaveFlags()
        {
            Globals.LogCategoryTrace(LogCat.PHYSICS, "serializing flags ...");
            // FileMode.Create truncates any existing file, so with no lanes the result is an empty
            // file; serialization errors are reported, not rethrown.
            using (var file =
                new FileStream("Assets/Physic/" + Gender + "/" + FLAGS_FILENAME, FileMode.Create,
                    FileAccess.Write, FileShare.None))
            {
                if (Lanes.Count > 0)
                {
                    var flags = Lanes.Select(lane => new FlagLaneDto { Contacts = lane.qg }).ToList();
                    try
                    {
                        Serializer.Serialize(file, flags);
                        Globals.LogCategoryTrace(LogCat.PHYSICS, "serialized flag lanes=" + flags.Count);
                    }
                    catch (Exception ex)
                    {
                        Globals.ReportError(ex.Message, null);
                    }
                }
                file.Close();
            }
        }

        [ProtoContract]
        public class FlagLaneDto
        {
            #region Fields

            /// <summary>
            /// Protobuf field number 1 is part of the stored format; changing it stops existing
            /// files from reading back into Contacts.
            /// </summary>
            [ProtoMember(1)] public List<TrackSegment> Contacts;

            #endregion
        }

        #endregion
    }
}
