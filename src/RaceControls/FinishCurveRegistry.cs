/*
 * Collects the spline curves of numbered finish-curve scene objects into a list indexed by object
 * number. LoadAll asks LoadCurves for index 0, 1, 2 and so on until a lookup fails. Each object
 * found has its spline controllers turned into SplineCurve instances and is then destroyed, and
 * GetCurves reads the results by index.
 */
#region

using System.Collections.Generic;
using System.Linq;
using App.Serialization;
using Core;
using UnityEngine;

#endregion

namespace RaceControls
{
    /// <summary>
    /// Holds the finish curves found in the race scene.
    /// </summary>
    public class FinishCurveRegistry
    {
        /// <summary>
        /// Finish curves per scene object index.
        /// </summary>
        private List<List<SplineCurve>> curvesByIndex = new List<List<SplineCurve>>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FinishCurveRegistry()
        {
        }

        /// <summary>
        /// Indices at or past the loaded count return null; a negative index throws from the list
        /// indexer.
        /// </summary>
        public List<SplineCurve> GetCurves(int index)
        {
            if (index >= curvesByIndex.Count)
            {
                return null;
            }

            return curvesByIndex[index];
        }

        /// <summary>
        /// Loads the finish curves of every index until no further scene object is found.
        /// </summary>
        public void LoadAll()
        {
            while (true)
            {
                // Passing the current count keeps the indices contiguous: the curves for object n
                // land at position n, and the first missing object stops loading.
                List<SplineCurve> curves = this.LoadCurves(curvesByIndex.Count);
                if (curves == null)
                {
                    return;
                }

                Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Format("finish curves {0}: {1} curves", curvesByIndex.Count, curves.Count));
                curvesByIndex.Add(curves);
            }
        }

        private List<SplineCurve> LoadCurves(int index)
        {
            GameObject gameObject = Skiing.GameRaceWorld.FindSceneObject("finishCurves", index);
            if (gameObject == null)
            {
                return null;
            }

            List<SplineCurve> list = new List<SplineCurve>();
            List<DSplineController> list2 = gameObject.GetComponentsInChildren<DSplineController>().ToList<DSplineController>();
            using (List<DSplineController>.Enumerator enumerator = list2.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DSplineController current = enumerator.Current;
                    // Start is called by hand before the curve is built from the controller.
                    current.Start();
                    SplineCurve item = new SplineCurve(current, 0.1, false, true);
                    list.Add(item);
                }
            }

            // The scene object is destroyed only after all of its curves are built.
            Object.Destroy(gameObject);
            return list;
        }
    }
}
