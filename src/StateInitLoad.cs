using Bitwise;
using Core;
    public class StateInitLoad : State
    {
        //obtain update manager
        protected UpdateManager updateManager = null;


        private float _lastStart;
        private bool _finish;

        /// <summary>
        /// Any removed child, such as the retry state, restarts loading.
        /// </summary>
        public override void OnChildRemoved(ControlNode pChild) {
            base.OnChildRemoved(pChild);
            StartLoading();
        } 

        public override void OnActivate() {
            base.OnActivate();

            // Both managers must be in the root before loading is queued, because loading goes
            // through them.
            GetRoot().AddChild(EnsureRoot<AssetBundleManager>());

            GetRoot().AddChild(updateManager = EnsureRoot<UpdateManager>());

            _lastStart = Globals.RealtimeSinceStartup();

            // no update manager in this build as indicated by GsEnableUpdateManager
            // => no cache => no background => no need to change to regular loading method
            if (!Globals.GetSettings().GsEnableUpdateManager) {
                updateManager = null;
                StartLoading();
            }
        }

        protected override void OnAllResourcesLoaded() {
            base.OnAllResourcesLoaded();
            // The config must be loaded before ApplicationArguments resolves the package from its
            // packages section.
            AppConfig.LoadAppConfig(true);
            EnsureRoot<ApplicationArguments>().OnLateUpdate();
            StringTable.GetData();
            _finish = true;
        }

        protected override void OnLoadingResult(LoadFailureReport pReport)  {
            Globals.ReportError(pReport.ToString(), null);
            // The retry node is a singleton child. Its removal triggers StartLoading again.
            AddSingletonNode<StateInitRetry>();
        }

        public override void UpdateOrdered() {
            base.UpdateOrdered();
            // if update manager is defined and instantiated and has finished the start the initialization
            if (updateManager != null && updateManager.IsInitialized())
            {
                StartLoading();
                // This is cleared so that loading starts only once per initialization.
                updateManager = null;
            }
			
            // The switch happens on the update after all resources are loaded.
            if (_finish)
                ChangeToState(EnsureRoot<StateInitApplication>());
        }


        #region Load:Loading
        /// <summary>
        /// Queues the app config, the strings, the GUI and the fonts.
        /// </summary>
        protected virtual void StartLoading() {
            // This queues trees in the order config, strings, GUI, fonts.
            Globals.TraceCategoryMessage(LogCat.STREAMING, "StateInitLoad.StartLoading()", null);

            PrintTree("AppConfig");

            // load Languages
            PrintTree("Strings");

            // GUI
            PrintTree("Gui");

            PrintTree("Fonts");
        }
        #endregion
    }
