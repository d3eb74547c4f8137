/*
 * Fills a list of spline curves for a track's physics. Load reads them from a protobuf-serialized
 * asset at "Physic/<subfolder>/PhysicTrackCurves.bytes" in an asset bundle and logs the load
 * timings. The preset path instead builds curves from numbered scene objects and destroys those
 * objects. Serialize writes the current list back under the Assets folder, so the asset can be
 * produced from the scene curves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Serialization;
using Core;
using ProtoBuf;
using UnityEngine;

namespace Skiing
{
    public class TrackCurveLoader
    {
        private const string TRACK_CURVES_ASSETNAME = "PhysicTrackCurves.bytes";
        private string subfolder;
        /// <summary>
        /// Replaced as a whole by deserialization, while InitializePreset appends to it.
        /// </summary>
        public List<SplineCurve> TrackCurves = new List<SplineCurve>();

        public TrackCurveLoader(string subfolder)
        {
            this.subfolder = subfolder;
        }

        /// <summary>
        /// Reports an error and returns false when the asset is missing or no list was produced.
        /// </summary>
        public bool Load()
        {
            bool success = InitializeDeserialize();
            if (!success)
            {
                Globals.ReportError("track curve deserialization failed!", null);
                return false;
            }
            return success;
        }

        /// <summary>
        /// Looks the curve up by index under "TrackCurve", then under "trackCurve_spline". A null
        /// result ends the caller's scan. Start is invoked by hand so the spline controller is set
        /// up before SplineCurve reads it. The scene object is destroyed afterwards.
        /// </summary>
        private SplineCurve LoadTrackCurve(int cnt)
        {
            var go = GameRaceWorld.FindSceneObject("TrackCurve", cnt);
            if (go == null)
            {
                go = GameRaceWorld.FindSceneObject("trackCurve_spline", cnt);

                if (go == null)
                    return null;
            }

            var singleSplineController = go.GetComponent<DSplineController>();
            if (singleSplineController == null)
            {
                Globals.ReportError("could not find spline controller on track curve " + go.name, null);
                return null;
            }

            singleSplineController.Start();
            SplineCurve trackCurve = new SplineCurve(singleSplineController, 1.0, false, true);
            UnityEngine.Object.Destroy(go);

            return trackCurve;
        }

        private bool InitializePreset()
        {
            SplineCurve newTrackCurve;
            while (true)
            {
                // The index is the current list count, so objects must be numbered contiguously
                // from 0; the first missing index stops the scan.
                newTrackCurve = LoadTrackCurve(TrackCurves.Count);
                if (newTrackCurve == null)
                    break;

                Globals.TraceCategoryMessage(LogCat.PHYSICS, "track curve " + TrackCurves.Count + " length= " + newTrackCurve.GetLength(), null);
                TrackCurves.Add(newTrackCurve);
            }

            if (TrackCurves.Count == 0)
            {
                Globals.ReportError("no TrackCurves found", null);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Timestamps around the asset load and the deserialize step feed the timing log lines.
        /// </summary>
        private bool InitializeDeserialize()
        {
            double t1 = Globals.RealtimeSinceStartup();
            var success = false;

            var path = "Physic/" + subfolder + "/" + TRACK_CURVES_ASSETNAME;
            var ta = AssetBundleManager.LoadBundledAsset(null, path, true) as TextAsset;
            double t2 = Globals.RealtimeSinceStartup();
            if (ta != null)
            {
                using (var memoryStream = new MemoryStream(ta.bytes))
                {
                    try
                    {
                        // A thrown exception is logged, and TrackCurves keeps whatever list it
                        // held before.
                        TrackCurves = Serializer.Deserialize<List<SplineCurve>>(memoryStream);
                    }
                    catch (Exception e)
                    {
                        Globals.ReportError(e.Message, null);
                    }
                    memoryStream.Close();
                }

                // Only a null list counts as failure here.
                if (TrackCurves != null)
                {
                    double t3 = Globals.RealtimeSinceStartup();

                    success = true;
                    Globals.LogCategoryTrace(LogCat.PHYSICS, "track curve loading done, path=" + path + ", count=" + TrackCurves.Count);
                    Globals.TraceCategoryMessage(LogCat.PHYSICS, "Load Times: ", null);
                    Globals.TraceCategoryMessage(LogCat.PHYSICS, "GetAsset = " + (t2 - t1), null);
                    Globals.TraceCategoryMessage(LogCat.PHYSICS, "Deserialize = " + (t3 - t2), null);
                }
                else
                {
                    Globals.LogCategoryTrace(LogCat.PHYSICS, "track curve loading failed.");
                }

                // The asset is released once its bytes have been deserialized.
                Resources.UnloadAsset(ta);
            }
            else
            {
                Globals.LogCategoryTrace(LogCat.PHYSICS, "track curve asset not found.");
            }

            return success;
        }

        /// <summary>
        /// Writes to a path relative to the process working directory. FileMode.Create overwrites
        /// an existing file, and the file is still created, left empty, when TrackCurves is null.
        /// </summary>
        private void Serialize()
        {
            Globals.LogCategoryTrace(LogCat.PHYSICS, "serializing track curve ...");
            using (var fileStream = new FileStream("Assets/Physic/" + subfolder + "/" + TRACK_CURVES_ASSETNAME, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (TrackCurves != null)
                {
                    try
                    {
                        Serializer.Serialize(fileStream, TrackCurves);
                        Globals.LogCategoryTrace(LogCat.PHYSICS, "serialized track curve");
                    }
                    catch (Exception e)
                    {
                        Globals.ReportError(e.Message, null);
                    }
                }
                fileStream.Close();
            }
        }
    }
}
