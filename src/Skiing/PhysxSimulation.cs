/*
 * Switches Unity's global time settings into and out of a mode marked by Time.timeScale equal to
 * PhysicsTimeScale. Prepare sets the fixed and maximum delta times, saves the current scale and
 * stamps realtime; UpdateUnityPhysics restores the saved scale and sets initPending. Init then
 * clears the flag, sets isRunning and returns the realtime elapsed since Prepare.
 */
using Core;
using UnityEngine;

namespace Skiing
{
    internal class PhysxSimulation
    {
        private const float PhysicsTimeScale = 99f;

        public bool initPending;

        public bool isRunning;

        private float fixedStep;

        private float maxDeltaTime;

        private float prepareTime;

        private float savedTimeScale = 1f;

        public PhysxSimulation(float fixedDeltaTime, float maximumDeltaTime)
        {
            fixedStep = fixedDeltaTime;
            maxDeltaTime = maximumDeltaTime;
            initPending = true;
            // Init runs here with prepareTime still 0, so its return value would be the full
            // realtime since startup; it is discarded.
            Init();
        }

        public float Init()
        {
            if (!initPending)
            {
                return 0f;
            }

            initPending = false;
            isRunning = true;

            Globals.TraceCategoryMessage(LogCat.PHYSICS, "PhysxDoInit", null);
            return Globals.RealtimeSinceStartup() - prepareTime;
        }

        public void Prepare()
        {
            Globals.TraceCategoryMessage(LogCat.PHYSICS, "PhysxPrepare", null);

            // A repeat Prepare while the marker scale is set returns early, so savedTimeScale is
            // not overwritten with 99.
            if (Time.timeScale == PhysicsTimeScale)
            {
                return;
            }

            Time.fixedDeltaTime = fixedStep;
            Time.maximumDeltaTime = maxDeltaTime;
            savedTimeScale = Time.timeScale;
            Time.timeScale = PhysicsTimeScale;
            prepareTime = Globals.RealtimeSinceStartup();
        }

        public void Stop()
        {
            Globals.TraceCategoryMessage(LogCat.PHYSICS, "PhysxStop", null);
            isRunning = false;
            Time.fixedDeltaTime = 10f;
            Time.maximumDeltaTime = 10f;

            // The scale is restored only while it is still the marker value.
            if (Time.timeScale == PhysicsTimeScale)
            {
                Time.timeScale = savedTimeScale;
            }
        }

        public void UpdateUnityPhysics()
        {
            if (Time.timeScale != PhysicsTimeScale)
            {
                return;
            }

            Time.timeScale = savedTimeScale;
            initPending = true;

            Globals.TraceCategoryMessage(LogCat.PHYSICS, "PhysxUpdateUnityPhysic", null);
        }
    }
}
