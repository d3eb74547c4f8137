/*
 * Runs the avatar customization screen. A coroutine chain loads the GUI and scenes, clones the
 * skier model, builds one descriptor per feature and then applies the saved profile. Each
 * descriptor ties an open button, its canvases and its callbacks to a feature. Opening one lays
 * its variations out as tiles on swipeable pages. Edits go into currentSettings, and
 * committedSettings keeps the values from when the descriptor was opened so that a cancel can
 * revert them. RefreshMode delays re-applying the appearance to the customizer by a frame.
 * Snapshot strings decide when OnPostUpdate saves to AvatarSettings and the profile. OnDeactivate
 * restores the cameras and lights that were switched off and destroys the options scene root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

using AvatarCustomization;
using Appearances;
using ColorPicking;
using Core;
using Markup;
using RaceControls;

using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Fid = CustomAvatar.FeatureId;


public partial class StateGameAvatar : State
{
    /// <summary>
    /// Configuration for one customizable feature. The state builds these in BuildDescriptors and
    /// calls their delegates when the feature's button is pressed, a tile is chosen, a randomize is
    /// requested or the chooser closes.
    /// </summary>
    [ObfuscatorSkipType(Fields = true, Properties = true, Methods = true)]
    protected class AvatarFeatureDescriptor
    {
        /// <summary>
        /// With canChooseAnything true, RandomizeVariation picks from the full range
        /// 0..NumVariations-1 instead of from RandomlySelectableVariations.
        /// </summary>
        public delegate void Randomizer(AvatarFeatureDescriptor descriptor, bool canChooseAnything);
        /// <summary>
        /// The value is boxed. It is an int variation for most features and a Color for the dress
        /// colors, and each handler casts it to the type it expects.
        /// </summary>
        public delegate void SwitchToObject(AvatarFeatureDescriptor descriptor, object newValue);
        public delegate void BeforeCanvasOpened(AvatarFeatureDescriptor descriptor);
        public delegate void OnCanvasClosed(AvatarFeatureDescriptor descriptor, bool cancel);
        public delegate void AvatarItemChangedValue(Button button);
        public delegate void AfterSetupBehaviour(AvatarFeatureDescriptor descriptor, AvatarItem item);

        /// <summary>
        /// Left null when the customizer has no such feature, so the code that uses it checks for
        /// null first.
        /// </summary>
        public CustomAvatar.AvatarFeature       Feature;
          
        /// <summary>
        /// Used in tile canvas ids, swatch image ids and thumbnail paths.
        /// </summary>
        public string                           Prefix;
        public Fid                              FeatureId;

        public BeforeCanvasOpened               BeforeOpened;               //!< set this when you need another call before your canvas is opened.
        /// <summary>
        /// OpenDescriptor shows this canvas. A descriptor whose MainCanvas equals another
        /// descriptor's SecondaryCanvas is treated as its companion, as the dress colors are for
        /// the dress, when randomizing or disabling randomization.
        /// </summary>
        public Canvas                           MainCanvas;
        public Canvas                           SecondaryCanvas;

        public Button                           OpenButton;

        public SwitchToObject                   SwitchTo;                   //!< the function must switch the current selection. 
        public Randomizer                       Randomize;
        public int[]                            RandomlySelectableVariations; //!< can be null

        /// <summary>
        /// Number of tiles laid out and the exclusive upper bound for clamping and random picks. It
        /// is 0 when the feature is missing, unless BuildDescriptors overrides it.
        /// </summary>
        public int                              NumVariations;

        /// <summary>
        /// The restore handlers in this class act only when cancel is true, reverting to
        /// committedSettings.
        /// </summary>
        public OnCanvasClosed                   OnClosed;
        public AvatarItemChangedValue           OnItemChanged;

        /// <summary>
        /// When set, AvatarItem.SetupBehavior calls this instead of UsualAfterSetup to choose the
        /// tile image.
        /// </summary>
        public AfterSetupBehaviour              AfterSetup;

        /// <summary>
        /// Rebuilds the list as the identity sequence, so every variation becomes eligible. For
        /// example, NumVariations 4 gives {0,1,2,3}, and 0 gives an empty array, which makes a
        /// restricted RandomizeVariation pick nothing.
        /// </summary>
        public void RefreshRandomlySelectables(StateGameAvatar state)
        {
            RandomlySelectableVariations = new int[NumVariations];            
            for (int i = 0; i < NumVariations; ++i)
            {
                RandomlySelectableVariations[i] = i;                
            }
        }

        /// <summary>
        /// If TryGetFeature fails, Feature stays null and NumVariations stays 0.
        /// </summary>
        public AvatarFeatureDescriptor(CustomAvatar.AvatarCustomizer avatarCustomizer, Fid featureId)
        {
            FeatureId = featureId;
            Prefix    = featureId.ToString(String.Empty);

            if (avatarCustomizer.TryGetFeature(featureId, out Feature))
                NumVariations = Feature.GetVariationCount();                    
        }
    };


    /// <summary>
    /// One tile in the variation chooser, built from a clone of a template canvas. Its Button.Tag
    /// points back to the item, and Variation is the value passed to SwitchTo when the tile is
    /// picked.
    /// </summary>
    [ObfuscatorSkipType(Fields = true, Properties = true, Methods = true)]
    protected class AvatarItem
    {
        public AvatarFeatureDescriptor  AvatarFeatureDescriptor;

        public Button                   Button;
        public Canvas                   Canvas;

        public int                      Variation;

        /// <summary>
        /// Relative image roots. UsualAfterSetup builds a path like "Avatar/&lt;Prefix&gt;/2", and
        /// the ImagePath setter prepends GUI_IMAGE_PATH and appends ".png".
        /// </summary>
        public const string             DEFAULT_IMAGE_PATH = "Avatar/";
        public const string             GUI_IMAGE_PATH     = "Gui/Textures/";

        /// <summary>
        /// The setter reloads textures only when the path changes. The icon comes from the new
        /// path. The hover, selected and lock overlays load from fixed files, so they are set on
        /// the first distinct path, and re-assigning the same path does nothing.
        /// </summary>
        public string ImagePath
        {
            get { return mImagePath; }
            set 
            { 
                if (mImagePath != value)
                {
                    mImagePath = value;

                    if (ImageIcon != null)
                    {
                        ImageIcon.SetTexture((Texture2D)AssetBundleManager.LoadBundledAsset(mState, GUI_IMAGE_PATH + mImagePath + ".png", true));
                    }

                    if (ImageOver != null)
                    {
                        ImageOver.SetTexture((Texture2D)AssetBundleManager.LoadBundledAsset(mState, GUI_IMAGE_PATH + "Avatar/ButtonAvaCustOver.png", true));
                    }
                    if (ImageSelected != null)
                    {
                        ImageSelected.SetTexture((Texture2D)AssetBundleManager.LoadBundledAsset(mState, GUI_IMAGE_PATH + "Avatar/ButtonAvaItemDown.png", true));
                    }
                    if (ImageLocked != null)
                    {
                        ImageLocked.SetTexture((Texture2D)AssetBundleManager.LoadBundledAsset(mState, GUI_IMAGE_PATH + "Avatar/ArticleLock.png", true));                                        
                    }
                }
            }
        }
        protected string mImagePath;

        /// <summary>
        /// A change re-runs the Selected setter with the current value so the three state images
        /// are recomputed.
        /// </summary>
        public bool Over
        {
            get { return mOver;  }
            set 
            {
                if (mOver != value)
                {
                    mOver = value;
                    Selected = mSelected;
                }
            }
        }
        protected bool mOver;

        /// <summary>
        /// There is no early return, so assigning the current value refreshes visibility. With
        /// every image present: selected shows only ImageSelected; hovered but not selected shows
        /// only ImageOver; neither shows only Image.
        /// </summary>
        public bool Selected
        {
            get { 
                return mSelected; 
            }

            set 
            {
                bool selected = false;
                bool over     = false;

                mSelected = value;

                if (ImageSelected != null)
                    ImageSelected.Visible = selected = mSelected;

                // The over image can show only while the item is not selected and the pointer is
                // over it.
                if (ImageOver != null)
                    ImageOver.Visible = over = !selected && !mSelected && mOver;

                if (Image != null)
                    Image.Visible = !over && !selected && !(mSelected && mOver && ImageOver != null);
            
            }
        }
        protected bool mSelected;

        public State State                      { get { return mState; } }
        private StateGameAvatar mState;

        private Image      ImageOver;
        private Image      ImageSelected;
        private Image      Image;
        private Image      ImageIcon;
        private Image      ImageLocked;

        /// <summary>
        /// When canvasToClone is null, Canvas stays null and SetupBehavior skips the item. Child
        /// controls missing from the clone stay null, and each use of them is guarded.
        /// </summary>
        public AvatarItem(StateGameAvatar state, Canvas canvasToClone)            
        {
            Globals.AssertWithMessage(state != null, "No state, no AvatarItem, sorry!");
            mState = state;
            if (canvasToClone != null)
            {
                Canvas        = (Canvas)canvasToClone.Clone(true);
                Image         = Canvas.GetControlById<Image>("Image");
                ImageOver     = Canvas.GetControlById<Image>("ImageOver");
                ImageSelected = Canvas.GetControlById<Image>("ImageSelected");
                ImageIcon     = Canvas.GetControlById<Image>("ImageIcon");
                ImageLocked   = Canvas.GetControlById<Image>("ImageLocked");
                Button        = Canvas.GetControlById<Button>("Button");

                // The tag lets handlers get from the clicked button back to this item.
                if (Button != null)
                    Button.Tag = this;
            }
        }

        /// <summary>
        /// Converts the layout-time offsets to screen space and adds the grid cell. For example, a
        /// declared width of 100 drawn 50 wide gives a scale of 0.5. A left of 20, a parent xMin of
        /// 300 and a column of 2 then give x = 20*0.5 + 300 + 50*2 = 410.
        /// </summary>
        public void LayoutFinished() 
        {
            float scale = (Canvas.GetBounds().width / Canvas.GetWidth()).Value;
            Canvas.MoveToX((Canvas.GetLeft() * scale + Canvas.GetParent().GetBounds().xMin + Canvas.GetBounds().width * mCol).Value);
            Canvas.MoveToY((Canvas.GetTop()  * scale + Canvas.GetParent().GetBounds().yMin + Canvas.GetBounds().height * mRow).Value);
        }
        /// <summary>
        /// Grid cell set by SetupBehavior and applied in LayoutFinished.
        /// </summary>
        private int mCol, mRow;

        /// <summary>
        /// Sets ownership to true, so the lock overlay is hidden.
        /// </summary>
        public void RefreshBoughtState()
        {
            mOwnsItem = true;
            
            if (ImageLocked != null)
                ImageLocked.Visible = !mOwnsItem;
        }
        private bool mOwnsItem;

        /// <summary>
        /// Needs a cloned Canvas. It records the variation and grid cell, and gives the canvas a
        /// unique id such as "CanvasContent" + Prefix + 3. It then picks the image through the
        /// descriptor's AfterSetup or the default. Selected is set last, after the images exist, so
        /// their visibility is right.
        /// </summary>
        public void SetupBehavior(AvatarFeatureDescriptor descriptor, int i, int col, int row, bool selected) 
        {
            if (Canvas != null)
            {
                Globals.AssertWithMessage(Canvas != null, "No Canvas, no AvatarItem, sorry!");
                Variation = i;
                AvatarFeatureDescriptor = descriptor;
                mCol = col;
                mRow = row;
                Canvas.SetId("CanvasContent" + descriptor.Prefix + i);
                if (descriptor.AfterSetup != null)
                       descriptor.AfterSetup(descriptor, this);
                else
                    UsualAfterSetup(descriptor, this);
                Selected = selected;
            }
        }

        /// <summary>
        /// For example, variation 2 of a feature whose Prefix is P gets the path "Avatar/P/2".
        /// </summary>
        public static void UsualAfterSetup(AvatarFeatureDescriptor descriptor, AvatarItem item)
        {
            item.ImagePath = DEFAULT_IMAGE_PATH + descriptor.Prefix + "/" + item.Variation;
            item.RefreshBoughtState();
        }
    }


    #region Fields

    /// <summary>
    /// Denominator of LerpFactor, which scales the progress bar by loadStep.
    /// </summary>
    protected const int StepCount      = 6;
    /// <summary>
    /// RefreshMode values. A change sets it to 1, UpdateSnapshot counts it down to 0, and the
    /// appearance is applied on the following post-update, after which the mode sits at -1.
    /// </summary>
    protected const int RefreshPending = 1;
    protected const int RefreshNone    = 0;
    protected const int BodyColumn     = 2;

    public Button      ButtonBoots;
    public Button      ButtonCancel;
    public Button      ButtonDress;
    public Button      ButtonDressColor1;
    public Button      ButtonDressColor2;
    public Button      ButtonFlag;
    public Button      ButtonGloves;
    public Button      ButtonGoggles;
    public Button      ButtonHelmet;
    public Button      ButtonOkay;
    public Button      ButtonOneMinus;
    public Button      ButtonOnePlus;
    public Button      ButtonRandomize;
    public Button      ButtonSkiSticksBindings;
    public Button      ButtonSkinTone;
    public Button      ButtonStartingNumber;
    public Button      ButtonJersey;
    public Canvas      CanvasDots;
    public Canvas      CanvasDressColors;
    public Canvas      CanvasGender;
    public Canvas      CanvasMain;
    public Canvas      CanvasMenuBar;
    public Canvas      CanvasOneVariation;
    public Canvas      CanvasOneVariationPage;
    public Canvas      CanvasSpinner;
    public Canvas      CanvasStartingNumber;
    public Canvas      CanvasSwipeContent;
    public Canvas      CanvasVariationChooser;
    public Canvas      CanvasViewport;
    public Canvas      CanvasWheel;
    public Canvas      CanvasWheelActiveArea;
    public Image       ImageBackground;
    public Image       ImageColorPicker;
    public Image       ImageColorWheel;
    public Image       ImageDots;
    public Image       ImageProgress;
    public Image       ImageSpinner;
    public Label       LabelStartingNumber;
    public Label       LabelStartingNumberFrontPage;
    public RadioButton RadioButtonFemale;
    public RadioButton RadioButtonMale;
    public Slider      SliderBrightness;
    public Slider      SliderStartingNumber;
    public Text        TextSpinnerProgress;

    protected Animation                                     SkierAnimation;
    /// <summary>
    /// Countdown before UpdateSnapshot re-applies currentSettings; see RefreshPending.
    /// </summary>
    protected int                                           RefreshMode;
    /// <summary>
    /// The appearance string last saved. SaveAvatar compares it with currentSnapshot to decide
    /// whether to write.
    /// </summary>
    protected string                                        SavedSnapshot;
    protected CustomAvatar.AvatarCustomizer                 SkierCustomizer;
    protected Camera                                        OptionsCamera;
    protected ColorWheelPicker                              ColorPicker;
    /// <summary>
    /// Number of tiles that fit across the chooser, computed once in RunStep5.
    /// </summary>
    protected int                                           ItemsPerRow;
    protected string                                        currentSnapshot;
    /// <summary>
    /// The descriptor whose chooser is open, or null while the main canvas shows. OnPostUpdate
    /// auto-saves only while it is null.
    /// </summary>
    protected AvatarFeatureDescriptor                       selectedDescriptor;
    protected DressCustomizer[]                             dressCustomizers;
    /// <summary>
    /// Which of the two dress colors the color wheel currently edits.
    /// </summary>
    protected Fid                                           dressColorFeature;
    protected XmlGameEdition                                gameEdition;
    /// <summary>
    /// Built once per load by BuildDescriptors. Many methods index it directly, so they need it
    /// populated.
    /// </summary>
    protected Dictionary<Fid, AvatarFeatureDescriptor>      featureDescriptors;
    /// <summary>
    /// Location flag names in edition order. The Flag feature's variation index points into this
    /// list.
    /// </summary>
    protected List<string>                                  flagNames;
    private Rect                                            mSpinnerMaxSize;
    protected bool                                          skierPrepared;
    /// <summary>
    /// Tiles per page, ItemsPerRow times the row count of the current layout.
    /// </summary>
    protected int                                           pageOffset;
    /// <summary>
    /// Handles for the loading chain and the starting-number delay, kept so they can be stopped on
    /// deactivation or replacement.
    /// </summary>
    private IEnumerator                                     mCoyIntroLoading;
    private IEnumerator                                     mCoyContinousSpin;
    /// <summary>
    /// Set by FinishLayout so that the next UpdateOrdered reattaches the drop handler that
    /// ClearItems removed.
    /// </summary>
    protected bool                                          needsRecalc;
    /// <summary>
    /// Progress counter advanced by FirstOne. It is reset to -2 before each load.
    /// </summary>
    protected int                                           loadStep;
    /// <summary>
    /// Current and previous frame mouse state, used to detect press and release edges.
    /// </summary>
    private bool                                            mMouseDown;
    /// <summary>
    /// Name of the last load step, so repeated waits on the same name advance loadStep only once.
    /// </summary>
    protected string                                        currentLoadStep;
    private bool                                            mLastMouseDown;
    protected ProfileManager                                profileManager;
    protected GameObject                                    optionsRoot;
    /// <summary>
    /// Rows in the current layout. ArrangePages shrinks the viewport for fewer than three.
    /// </summary>
    protected int                                           rowCount;
    /// <summary>
    /// True once RunStep0 has finished. Per-frame preparation and saving wait on it.
    /// </summary>
    protected bool                                          guiLoaded;
    protected AvatarItem                                    selectedItem;
    /// <summary>
    /// Load flags read and written under mSemaphore. RunStep0 polls them between frames.
    /// </summary>
    private bool                                            mSemaphoreSkierCreated;
    private bool                                            skierSceneLoaded;
    protected GameObject                                    skierClone;
    protected SkierSetup                                    skierSetup;
    private ColorPicking.ImageSpinner                       mLoadingProgress;
    protected SwipeAnimator                                 wheelInput;

    protected List<AvatarItem>  items                = new List<AvatarItem>();
    /// <summary>
    /// Values captured when a descriptor opens; cancel handlers restore from here.
    /// </summary>
    protected AvatarAppearance  committedSettings    = new AvatarAppearance();
    protected List<Canvas>      pageCanvases         = new List<Canvas>();
    /// <summary>
    /// The live appearance being edited and applied to the skier.
    /// </summary>
    protected AvatarAppearance  currentSettings      = new AvatarAppearance();
    /// <summary>
    /// Parallel lists: each entry in a states list is the enabled flag its camera or light had
    /// before InitScene switched it off.
    /// </summary>
    protected List<Camera>      disabledCameras      = new List<Camera>();
    protected List<bool>        disabledCameraStates = new List<bool>();
    protected List<Light>       disabledLights       = new List<Light>();
    protected List<bool>        disabledLightStates  = new List<bool>();
    /// <summary>
    /// Filled by BuildDescriptors with each feature's variation count and passed to LoadFeatures.
    /// </summary>
    protected AvatarAppearance  pendingSettings      = new AvatarAppearance();
    protected System.Random     random               = new System.Random();
    private object              mSemaphore           = new object();

    #endregion

    #region Feature descriptors

    /// <summary>
    /// Ignored while a modal state blocks input. It clears the previous tiles and copies current
    /// values into committedSettings before BeforeOpened runs, because setups such as
    /// SetupDressColors read committedSettings. The main canvas is then swapped for the feature's
    /// chooser.
    /// </summary>
    protected void OpenDescriptor(AvatarFeatureDescriptor descriptor)
    {
        if (IsDisabledByModalState)
            return;

        ClearItems();
        committedSettings.CopyFrom(currentSettings);
        selectedDescriptor = descriptor;

        if (descriptor.SecondaryCanvas != null)
            descriptor.SecondaryCanvas.Visible = true;
        if (descriptor.BeforeOpened != null)
            descriptor.BeforeOpened(descriptor);

        CanvasMain.Visible = false;
        descriptor.MainCanvas.Visible = true;
        SetMenuBarVisible(true, false);
    }

    /// <summary>
    /// SwitchTo for the flag. After storing the clamped index, it maps the flag name at that index
    /// to its location id and saves that as the avatar location.
    /// </summary>
    protected virtual void ApplyFeatureValue(AvatarFeatureDescriptor descriptor, object value)
    {
        SetFeatureValueRaw(descriptor, value);
        int flagIndex = (int)currentSettings[Fid.Flag];
        AvatarSettings.GetInstance().SetLocation(GetLocationFlagId(flagNames[flagIndex]));
    }

    /// <summary>
    /// Hides the jersey image for the feature's old selected index and shows the one for the new
    /// index, using ids "ImageJersey0" and up. It does not touch currentSettings; callers store the
    /// value separately.
    /// </summary>
    protected void SetJerseyNumber(AvatarFeatureDescriptor descriptor, object value)
    {
        Image image = CanvasStartingNumber.GetControlById<Image>("ImageJersey" + descriptor.Feature.GetSelectedIndex());
        if (image != null)
            image.Visible = false;

        descriptor.Feature.SetSelectedIndex((int)value);

        image = CanvasStartingNumber.GetControlById<Image>("ImageJersey" + descriptor.Feature.GetSelectedIndex());
        if (image != null)
            image.Visible = true;
    }

    /// <summary>
    /// Both the stored and the new value must be boxed ints, because the early return unboxes them.
    /// The comparison runs before clamping. For example, with NumVariations 5, a value of 7 against
    /// a stored 4 gets past it and stores 4 again, still marking a refresh.
    /// </summary>
    protected void SetFeatureValueRaw(AvatarFeatureDescriptor descriptor, object value)
    {
        if ((int)currentSettings[descriptor.FeatureId] == (int)value)
            return;

        RefreshMode = RefreshPending;
        if (value is int)
        {
            value = Mathf.Clamp((int)value, 0, descriptor.NumVariations - 1);
            if (descriptor.Feature != null)
                descriptor.Feature.MarkRefreshNeeded(true);
        }
        currentSettings[descriptor.FeatureId] = value;
    }

    /// <summary>
    /// SwitchTo for the dress. The colour canvas shows only for variations above 10 or at most 8.
    /// RefreshNone is set right after the raw store so the next UpdateSnapshot applies at once. The
    /// customizers' blend texture is updated on every call, even when the value is unchanged.
    /// </summary>
    protected void SetDressVariation(AvatarFeatureDescriptor descriptor, object value)
    {
        int variation = (int)value;
        if (currentSettings.Dress != variation)
        {
            if (descriptor.MainCanvas.Visible)
                descriptor.SecondaryCanvas.Visible = variation > 10 || variation <= 8;

            SetFeatureValueRaw(descriptor, value);
            RefreshMode = RefreshNone;
        }

        if (dressCustomizers != null)
        {
            currentSettings.Dress = variation;
            foreach (DressCustomizer dressCustomizer in dressCustomizers)
                dressCustomizer.ColorblendTexture = variation;
        }
    }

    /// <summary>
    /// Creates every descriptor and wires its callbacks. Helmet, boots, gloves, sticks and goggles
    /// share a three-row chooser. The dress uses one row plus the colour canvas, and the two dress
    /// colors have no button because they are reached through that canvas. The skin tone chooser is
    /// paired with the gender canvas. The flag count comes from the edition's locations. Jersey has
    /// only a SwitchTo. It needs dressCustomizers to hold at least one entry.
    /// </summary>
    protected virtual void BuildDescriptors(CustomAvatar.AvatarCustomizer avatarCustomizer)
    {
        featureDescriptors = new Dictionary<Fid, AvatarFeatureDescriptor>();
        AvatarFeatureDescriptor descriptor;

        Fid[]    variationFeatures = { Fid.Helmet, Fid.Boots, Fid.Gloves, Fid.SkiSticksBindings, Fid.Goggles };
        Button[] variationButtons  = { ButtonHelmet, ButtonBoots, ButtonGloves, ButtonSkiSticksBindings, ButtonGoggles };
        for (int i = 0; i < variationFeatures.Length; ++i)
        {
            descriptor = new AvatarFeatureDescriptor(avatarCustomizer, variationFeatures[i]);
            descriptor.OpenButton   = variationButtons[i];
            descriptor.BeforeOpened = LayoutVariationsThree;
            descriptor.MainCanvas   = CanvasVariationChooser;
            descriptor.SwitchTo     = SetFeatureValueRaw;
            descriptor.Randomize    = RandomizeVariation;
            featureDescriptors[variationFeatures[i]] = descriptor;
        }

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.Dress);
        descriptor.OpenButton      = ButtonDress;
        descriptor.BeforeOpened    = SetupDressColors;
        descriptor.MainCanvas      = CanvasVariationChooser;
        descriptor.SecondaryCanvas = CanvasDressColors;
        descriptor.SwitchTo        = SetDressVariation;
        descriptor.Randomize       = RandomizeVariation;
        descriptor.NumVariations   = dressCustomizers[0].ColorblendTextures.Count;
        descriptor.OnClosed        = RestoreDressColors;
        featureDescriptors[Fid.Dress] = descriptor;

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.DressColor1);
        descriptor.MainCanvas = CanvasDressColors;
        descriptor.SwitchTo   = ApplyDressColor;
        descriptor.Randomize  = RandomizeDressColor;
        featureDescriptors[Fid.DressColor1] = descriptor;

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.DressColor2);
        descriptor.MainCanvas = CanvasDressColors;
        descriptor.SwitchTo   = ApplyDressColor;
        descriptor.Randomize  = RandomizeDressColor;
        featureDescriptors[Fid.DressColor2] = descriptor;

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.StartingNumber);
        descriptor.OpenButton    = ButtonStartingNumber;
        descriptor.BeforeOpened  = SetupStartingNumberSlider;
        descriptor.MainCanvas    = CanvasStartingNumber;
        descriptor.SwitchTo      = ApplyStartingNumberSlider;
        descriptor.Randomize     = RandomizeStartingNumber;
        descriptor.OnClosed      = ConfirmStartingNumber;
        descriptor.NumVariations = 100;
        featureDescriptors[Fid.StartingNumber] = descriptor;

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.SkinTone);
        descriptor.OpenButton      = ButtonSkinTone;
        descriptor.BeforeOpened    = SetupGender;
        descriptor.MainCanvas      = CanvasVariationChooser;
        descriptor.SecondaryCanvas = CanvasGender;
        descriptor.SwitchTo        = SetFeatureValueRaw;
        descriptor.Randomize       = RandomizeVariation;
        descriptor.OnClosed        = RestorePlayerModel;
        descriptor.AfterSetup      = SetGenderImagePath;
        // Skin tone thumbnails come in pairs, one per player model (see SetGenderImagePath). For
        // example, 8 feature variations give 4 tone tiles.
        descriptor.NumVariations  /= 2;
        featureDescriptors[Fid.SkinTone] = descriptor;

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.PlayerModel);
        descriptor.MainCanvas    = CanvasGender;
        descriptor.SwitchTo      = ApplySkinTone;
        descriptor.Randomize     = RandomizeVariation;
        descriptor.NumVariations = 2;
        featureDescriptors[Fid.PlayerModel] = descriptor;

        flagNames = new List<string>();
        foreach (XmlAppLocation location in EnsureRoot<GameArgumentsBase>().Edition.Locations)
            flagNames.Add(location.Flag);

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.Flag);
        descriptor.OpenButton    = ButtonFlag;
        descriptor.BeforeOpened  = LayoutVariationsThree;
        descriptor.MainCanvas    = CanvasVariationChooser;
        descriptor.SwitchTo      = ApplyFeatureValue;
        descriptor.Randomize     = RandomizeVariation;
        descriptor.NumVariations = flagNames.Count;
        descriptor.AfterSetup    = SetItemImagePath;
        featureDescriptors[Fid.Flag] = descriptor;

        descriptor = new AvatarFeatureDescriptor(avatarCustomizer, Fid.Jersey);
        descriptor.SwitchTo      = SetJerseyNumber;
        descriptor.NumVariations = 6;
        featureDescriptors[Fid.Jersey] = descriptor;

        // Records the variation count per feature id from Dress up to 15, or 0 without a
        // descriptor. Ids whose indexer rejects an int with FormatException are left unchanged.
        for (Fid featureId = Fid.Dress; (int)featureId < 16; ++featureId)
        {
            try
            {
                pendingSettings[featureId] = featureDescriptors.ContainsKey(featureId) ? featureDescriptors[featureId].NumVariations : 0;
            }
            catch (FormatException)
            {
            }
        }
    }

    /// <summary>
    /// Hue and saturation are uniform in [0,1). Brightness stays within 0.098 to 0.745, the same
    /// bounds RunStep4 gives the colour wheel's valueRange.
    /// </summary>
    protected void RandomizeDressColor(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
    {
        float hue        = (float)random.NextDouble();
        float saturation = (float)random.NextDouble();
        float brightness = Mathf.Lerp(0.098f, 0.745f, (float)random.NextDouble());
        descriptor.SwitchTo(descriptor, new HsbColor(hue, saturation, brightness).ToUnityColor());
    }

    /// <summary>
    /// Without a SwitchTo, nothing happens. A restricted pick draws from
    /// RandomlySelectableVariations and does nothing when that array is empty. A null array falls
    /// back to the full range.
    /// </summary>
    protected void RandomizeVariation(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
    {
        if (descriptor.SwitchTo == null)
            return;

        if (canChooseAnything || descriptor.RandomlySelectableVariations == null)
            descriptor.SwitchTo(descriptor, random.Next(descriptor.NumVariations));
        else if (descriptor.RandomlySelectableVariations.Length > 0)
            descriptor.SwitchTo(descriptor, descriptor.RandomlySelectableVariations[random.Next(descriptor.RandomlySelectableVariations.Length)]);
    }

    /// <summary>
    /// Uses the flag name rather than the index in the thumbnail path. Variation stays below
    /// flagNames.Count because NumVariations equals that count.
    /// </summary>
    protected void SetItemImagePath(AvatarFeatureDescriptor descriptor, AvatarItem item)
    {
        item.ImagePath = "Avatar/" + descriptor.Prefix + "/" + flagNames[item.Variation];
    }

    #endregion

    #region Dress colors

    /// <summary>
    /// Reads committedSettings, which OpenDescriptor has just filled, to decide whether the colour
    /// canvas shows. After laying out one row, it makes colour 1 the wheel's target and re-applies
    /// both colors so the swatch tints and the dress customizers match currentSettings.
    /// </summary>
    protected void SetupDressColors(AvatarFeatureDescriptor descriptor)
    {
        int variation = (int)committedSettings[descriptor.FeatureId];
        descriptor.SecondaryCanvas.Visible = variation > 10 || variation <= 8;

        ButtonDressColor1.OnClick = ButtonDressColor2.OnClick = OnDressColorPicked;
        LayoutVariations(descriptor, 1);

        Globals.AssertWithMessage(dressCustomizers != null && dressCustomizers.Length > 0, "No mCustomizerNodes[] for the skier!");

        dressColorFeature = Fid.DressColor1;
        descriptor = featureDescriptors[dressColorFeature];
        Color color = (Color)currentSettings[descriptor.FeatureId];
        ColorPicker.SetColor(color);
        ApplyDressColor(descriptor, color);

        descriptor = featureDescriptors[Fid.DressColor2];
        color = (Color)currentSettings[descriptor.FeatureId];
        ApplyDressColor(descriptor, color);
    }

    /// <summary>
    /// SwitchTo for both dress colors. It moves the wheel only when this color is the one being
    /// edited, then tints the feature's swatch image.
    /// </summary>
    protected void ApplyDressColor(AvatarFeatureDescriptor descriptor, object value)
    {
        Color color = (Color)value;
        SetDressColor(descriptor.FeatureId, color);
        if (dressColorFeature == descriptor.FeatureId)
            ColorPicker.SetColor(color);

        Image image = CanvasDressColors.GetControlById<Image>("Image" + descriptor.Prefix);
        image.Tint = ColorPicker.ColorToValue(color);
    }

    /// <summary>
    /// On cancel, reverts the dress variation and then both colors to the values committed when the
    /// chooser opened.
    /// </summary>
    protected void RestoreDressColors(AvatarFeatureDescriptor descriptor, bool cancel)
    {
        if (cancel)
        {
            descriptor.SwitchTo(descriptor, committedSettings[descriptor.FeatureId]);
            descriptor = featureDescriptors[Fid.DressColor1];
            descriptor.SwitchTo(descriptor, (Color)committedSettings[descriptor.FeatureId]);
            descriptor = featureDescriptors[Fid.DressColor2];
            descriptor.SwitchTo(descriptor, (Color)committedSettings[descriptor.FeatureId]);
        }
    }

    /// <summary>
    /// Any button other than ButtonDressColor1 selects colour 2. The wheel jumps to that color's
    /// stored value, and the swatch is tinted from the wheel.
    /// </summary>
    protected void OnDressColorPicked(Button button)
    {
        if (IsDisabledByModalState)
            return;

        dressColorFeature = button != ButtonDressColor1 ? Fid.DressColor2 : Fid.DressColor1;
        ColorPicker.SetColor((Color)currentSettings[dressColorFeature]);
        Image image = CanvasDressColors.GetControlById<Image>("Image" + dressColorFeature);
        image.Tint = ColorPicker.CurrentWheelColor();
    }

    #endregion

    #region Gender and skin tone

    /// <summary>
    /// Lays out two rows of tones and syncs the radio buttons to PlayerModel, where 0 selects male
    /// and any other value female.
    /// </summary>
    protected void SetupGender(AvatarFeatureDescriptor descriptor)
    {
        RadioButtonFemale.OnClick = OnGenderPressed;
        RadioButtonMale.OnClick   = OnGenderPressed;
        LayoutVariations(descriptor, 2);
        RadioButtonMale.SetSelected(currentSettings.PlayerModel == 0);
        RadioButtonFemale.SetSelected(!RadioButtonMale.IsSelected());
    }

    /// <summary>
    /// SwitchTo for PlayerModel. A change marks both the model and the skin tone features for
    /// refresh. If the tone chooser is open, it is rebuilt because its thumbnails depend on
    /// PlayerModel. ShowModel runs even when the model is unchanged.
    /// </summary>
    protected void ApplySkinTone(AvatarFeatureDescriptor descriptor, object value)
    {
        int model = (int)value;
        if (currentSettings.PlayerModel != model)
        {
            RefreshMode = RefreshPending;
            currentSettings.PlayerModel = model;
            if (descriptor.Feature != null)
            {
                descriptor.Feature.SetSelectedIndex(model);
                descriptor.Feature.MarkRefreshNeeded(true);
            }

            descriptor = featureDescriptors[Fid.SkinTone];
            if (descriptor.Feature != null)
                descriptor.Feature.MarkRefreshNeeded(true);
            if (selectedDescriptor == descriptor)
            {
                ClearItems();
                descriptor.BeforeOpened(descriptor);
            }
        }
        ShowModel(model);
    }

    /// <summary>
    /// Male maps to model 0 and female to 1.
    /// </summary>
    protected void OnGenderPressed(Button button)
    {
        if (IsDisabledByModalState)
            return;

        AvatarFeatureDescriptor descriptor = featureDescriptors[Fid.PlayerModel];
        descriptor.SwitchTo(descriptor, button == RadioButtonMale ? 0 : 1);
    }

    /// <summary>
    /// On cancel, restores the skin tone through its own SwitchTo, then the player model through
    /// ApplySkinTone.
    /// </summary>
    protected void RestorePlayerModel(AvatarFeatureDescriptor descriptor, bool cancel)
    {
        if (cancel)
        {
            descriptor.SwitchTo(descriptor, committedSettings[descriptor.FeatureId]);
            descriptor = featureDescriptors[Fid.PlayerModel];
            descriptor.SwitchTo(descriptor, committedSettings[descriptor.FeatureId]);
        }
    }

    /// <summary>
    /// Tone thumbnails interleave the models. For example, variation 3 with PlayerModel 1 uses
    /// image 3*2+1 = 7.
    /// </summary>
    protected void SetGenderImagePath(AvatarFeatureDescriptor descriptor, AvatarItem item)
    {
        item.ImagePath = "Avatar/" + descriptor.Prefix + "/" + (item.Variation * 2 + currentSettings.PlayerModel);
    }

    #endregion

    #region Start - Set/Update Starting Number

    /// <summary>
    /// Wires the step and jersey buttons and the slider, then loads the current number into the
    /// slider and runs the same refresh a drag would.
    /// </summary>
    protected void SetupStartingNumberSlider(AvatarFeatureDescriptor descriptor)
    {
        ButtonOneMinus.OnClick = ButtonOnePlus.OnClick = OnStartingNumberStep;
        ButtonJersey.OnClick = JerseyClicked;

        SliderStartingNumber.ValueChanged = RefreshStartingNumber;
        SliderStartingNumber.Value = currentSettings.StartingNumber;

        RefreshStartingNumber(SliderStartingNumber);
    }

    /// <summary>
    /// Goes through the slider so clamping to 1..99 and the delayed apply happen in
    /// RefreshStartingNumber.
    /// </summary>
    protected void ApplyStartingNumberSlider(AvatarFeatureDescriptor descriptor, object value)
    {
        SliderStartingNumber.Value = (int)value;
        RefreshStartingNumber(SliderStartingNumber);               
    }

    /// <summary>
    /// Next(1, 99) excludes its upper bound, giving 1 to 98. The delay that RefreshStartingNumber
    /// starts is cancelled and the number is applied at once with force.
    /// </summary>
    protected void RandomizeStartingNumber(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
    {
        descriptor.SwitchTo(descriptor, random.Next(1, 99));
                        
        if (mCoyContinousSpin != null)
        {
            StopCoroutine(mCoyContinousSpin);
            mCoyContinousSpin = null;
        }

        SetStartingNumber(currentSettings.StartingNumber, true);
    }

    /// <summary>
    /// Steps by one and clamps to 1..99. For example, plus at 99 stays at 99.
    /// </summary>
    protected void OnStartingNumberStep(Button button)
    {
        if (IsDisabledByModalState)
            return;

        SliderStartingNumber.Value = Mathf.Clamp(
            (int)SliderStartingNumber.Value + (button != ButtonOnePlus ? -1 : 1),
            1,
            99
        );

        RefreshStartingNumber(SliderStartingNumber);
    }

    /// <summary>
    /// Cycles the jersey through 0..5, so 5 wraps to 0. The image swap is done first, then the
    /// value is stored through SetFeatureValueRaw.
    /// </summary>
    protected void JerseyClicked(Button button)
    {
        if (IsDisabledByModalState)
            return;

        int val = (int)currentSettings[Fid.Jersey] + 1;
        AvatarFeatureDescriptor descriptor = featureDescriptors[Fid.Jersey];

        if (val >= 6)
            val = 0;

        SetJerseyNumber(descriptor, val);
        SetFeatureValueRaw(descriptor, val);
    }

    /// <summary>
    /// Applies the number half a second after the last change and clears its own handle.
    /// </summary>
    protected IEnumerator CreateDelayedApplyRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        SetStartingNumber(currentSettings.StartingNumber, true);
        mCoyContinousSpin = null;
    }

    /// <summary>
    /// Debounces slider changes. Each new value restarts the half-second timer, so a drag applies
    /// the number once it rests. The label updates immediately on every call.
    /// </summary>
    protected void RefreshStartingNumber(Slider sender)
    {
        int val = Mathf.Clamp((int)sender.Value, 1, 99);

        if (val != currentSettings.StartingNumber)
        {
            if (mCoyContinousSpin != null)
            {
                StopCoroutine(mCoyContinousSpin);
                mCoyContinousSpin = null;
            }

            currentSettings.StartingNumber = val;
            mCoyContinousSpin = CreateDelayedApplyRoutine();
            StartCoroutine(mCoyContinousSpin);
        }

        LabelStartingNumber.SetText(currentSettings.StartingNumber.ToString());
    }

    /// <summary>
    /// Stops any pending delay. A cancel restores the committed number, forcing only if it differs
    /// from the current one. A confirm passes the current number unforced, so it changes nothing
    /// unless that number lies outside 1..99.
    /// </summary>
    protected void ConfirmStartingNumber(AvatarFeatureDescriptor descriptor, bool cancel)
    {
        if (mCoyContinousSpin != null)
        {
            StopCoroutine(mCoyContinousSpin);
            mCoyContinousSpin = null;
        }

        SetStartingNumber(cancel ? committedSettings.StartingNumber : currentSettings.StartingNumber, cancel && committedSettings.StartingNumber != currentSettings.StartingNumber);    
    }

    #endregion

    #region State overrides

    /// <summary>
    /// Hook run by RunStep0 after the controls are prepared and before the scene waits.
    /// </summary>
    protected virtual void OnLoadComplete()
    {
    }

    /// <summary>
    /// Load progress in [0,1]. For example, loadStep 3 gives 0.5, and the reset value -2 gives 0.
    /// </summary>
    private float LerpFactor
    {
        get { return Mathf.Clamp01(loadStep / (float)StepCount); }
    }

    /// <summary>
    /// On the first post-update after loading, the skier clone is moved onto the options root's
    /// layer. It also loses its LOD switching, the ghost blender is disabled and ambient modulation
    /// is turned off. Every post-update then advances the refresh countdown and, while no chooser
    /// is open, saves any changed appearance.
    /// </summary>
    public override void OnPostUpdate()
    {
        base.OnPostUpdate();

        if (guiLoaded && !skierPrepared)
        {
            ChangeScreenOfGameObjectRecursively(skierClone, optionsRoot.layer);
            AddNodesFromGameObject(skierClone);

            GhostAlphaBlender blender = optionsRoot.GetComponentInChildren<GhostAlphaBlender>();
            if (blender != null)
                blender.enabled = false;

            FeatureMapModulator[] avatarFMM = skierClone.GetComponentsInChildren<FeatureMapModulator>();
            if (avatarFMM != null)
                foreach (var fapr in avatarFMM)
                    fapr.SetAmbientEnabled(false);

            skierPrepared = true;
        }

        if (guiLoaded)
        {
            UpdateSnapshot(false);
            if (selectedDescriptor == null)
                SaveAvatar(false);
        }
    }

    /// <summary>
    /// Forces a save if loading finished, stops both coroutines and resets the load flags under the
    /// lock. It then re-enables the cameras and lights InitScene switched off and destroys the
    /// options root.
    /// </summary>
    public override void OnDeactivate()
    {
        if (guiLoaded)
            SaveAvatar(true);

        if (mCoyIntroLoading != null)
        {
            StopCoroutine(mCoyIntroLoading);
            mCoyIntroLoading = null;
        }

        if (mCoyContinousSpin != null)
        {
            StopCoroutine(mCoyContinousSpin);
            mCoyContinousSpin = null;
        }
        lock (mSemaphore)
        {
            currentLoadStep = null;
            loadStep = -2;
            skierSceneLoaded       = false;
            mSemaphoreSkierCreated = false;
        }

        if (OptionsCamera != null)
            OptionsCamera.enabled = false;
        // Entry i of each states list belongs to entry i of the matching object list. Destroyed
        // objects are skipped.
        for (int i = 0; i < disabledCameras.Count; ++i)
            if (disabledCameras[i] != null)
                disabledCameras[i].enabled = disabledCameraStates[i];
        disabledCameras     .Clear();
        disabledCameraStates.Clear();


        for (int i = 0; i < disabledLights.Count; ++i)
            if (disabledLights[i] != null)
                disabledLights[i].enabled = disabledLightStates[i];
        disabledLights     .Clear();
        disabledLightStates.Clear();


        // Looks the root up by name in case loading stopped before InitScene stored it.
        if (optionsRoot == null) 
            optionsRoot = GameObject.Find("OptionsAvatar");
        if (optionsRoot != null)
        {
            Destroy(optionsRoot);
            optionsRoot = null;
        }
        OptionsCamera = null;
        guiLoaded     = false;
        skierPrepared = false;

        OnLateUpdate();
        EnsureRoot<MenuBarManager>().TryChangeState(this);

        base.OnDeactivate();
    }

    public override void OnActivate()
    {
        base.OnActivate();
        profileManager = EnsureRoot<ProfileManager>();
        gameEdition    = (XmlGameEdition)EnsureRoot<GameArgumentsBase>().Edition;
    }

    public override void OnEvent(object eventData, ref bool handled)
    {
        base.OnEvent(eventData, ref handled);
    }

    /// <summary>
    /// Resets the load flags under the lock before starting the loading chain, so stale flags from
    /// an earlier visit cannot let it skip its waits.
    /// </summary>
    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        lock (mSemaphore)
        {
            currentLoadStep = null;
            loadStep = -2;
            skierSceneLoaded       = false;
            mSemaphoreSkierCreated = false;
        }

        mCoyIntroLoading = RunStep0();
        StartCoroutine(mCoyIntroLoading);
    }

    #endregion

    #region Per Frame Update

    /// <summary>
    /// While the spinner shows, the progress bar width follows LerpFactor. Until descriptors, swipe
    /// input and the colour wheel exist, it only clears the mouse flags. After that it syncs the
    /// wheel into the active dress color, arbitrates drags between the wheel, slider and swipe, and
    /// updates tile hover states.
    /// </summary>
    public override void UpdateOrdered()
    {
        if (mLoadingProgress != null && ImageSpinner != null 
                                     && ImageSpinner.Visible)
        {
            mLoadingProgress.Update();
            if (ImageProgress != null)
                ImageProgress.ApplyWidth(mSpinnerMaxSize.width * LerpFactor);
        }

        if (featureDescriptors == null || wheelInput == null || ColorPicker == null)
        {
            mLastMouseDown = false;
            mMouseDown     = false;
            return;
        }

        mLastMouseDown = mMouseDown;
        mMouseDown = Input.GetMouseButton(0);

        // while the dress canvas is open the wheel drives the active dress color
        AvatarFeatureDescriptor featureDescriptor = featureDescriptors[Fid.Dress];
        if (featureDescriptor == selectedDescriptor
            && !IsDisabledByModalState)
        {
            ColorPicker.Update();

            featureDescriptor = featureDescriptors[dressColorFeature];
            // Pushes the wheel color into the setting only when it differs, so an idle wheel does
            // not mark a refresh every frame.
            if ((Color)currentSettings[dressColorFeature] != ColorPicker.CurrentColor())
                featureDescriptor.SwitchTo(featureDescriptor, ColorPicker.CurrentColor());
        }

        // On press, the control already dragging keeps input. The brightness slider blocks both
        // the wheel and the swipe, the wheel blocks the swipe, and a swipe gesture blocks the
        // wheel. A release re-enables both.
        if (mMouseDown && !mLastMouseDown)
        {
            if (SliderBrightness != null && SliderBrightness.IsDragging())
            {
                ColorPicker.inputEnabled = false;
                wheelInput.acceptsInput = false;
            }
            else if (ColorPicker.IsDragging())
                wheelInput.acceptsInput = false;
            else if (((PointerGesture)wheelInput).Phase() == PointerGesture.GesturePhase.Moved ||
                     ((PointerGesture)wheelInput).Phase() == PointerGesture.GesturePhase.Began ||
                     ((PointerGesture)wheelInput).Phase() == default(PointerGesture.GesturePhase))
                ColorPicker.inputEnabled = false;
        }
        else if (!mMouseDown && mLastMouseDown)
        {
            wheelInput.acceptsInput = true;
            ColorPicker.inputEnabled = true;
        }
    
        if (!IsDisabledByModalState)
            wheelInput.Update();

        // ClearItems detached the drop handler; it is reattached once FinishLayout has laid out
        // new tiles.
        if (needsRecalc)
        {
            wheelInput.ControlDropped = SelectItemAtPoint;
            needsRecalc = false;
        }

        // Hover depends only on the tile's button bounds containing the mouse.
        Vector2 mousePos = Control.GetMousePosition();
        foreach (AvatarItem avatarItem in items)                
            avatarItem.Over = avatarItem.Button != null && avatarItem.Button.GetBounds().Contains(mousePos);
    }

    #endregion

    #region Selection and layout

    /// <summary>
    /// Finds the tile from the drop position, not from the control passed in. A new tile deselects
    /// the old one and is switched to through the open descriptor. Re-dropping on the current tile
    /// only re-marks it selected.
    /// </summary>
    protected void SelectItemAtPoint(Control id, Vector2 pos)
    {
        if (IsDisabledByModalState)
            return;

        if (id != null)
        {
            AvatarItem avatarItem = items.Find(ai => ai.Button != null && ai.Button.GetBounds().Contains(pos));
            if (avatarItem != null)
            {
                if (avatarItem != selectedItem)
                {
                    if (selectedItem != null)
                        selectedItem.Selected = false;

                    selectedItem = avatarItem;
                    selectedItem.Selected = true;

                    if (selectedDescriptor.SwitchTo != null)
                    {
                        selectedDescriptor.SwitchTo(selectedDescriptor, selectedItem.Variation);
                    }
                    else
                        Globals.ReportErrorCategory(LogCat.GUI, "mCurrentFeatureDescriptor.SwitchTo() not implemented/set: " + avatarItem.AvatarFeatureDescriptor.FeatureId, null);
                }
                else
                    selectedItem.Selected = true;

                SetMenuBarVisible(true, false);
            }
        }
    }

    protected SkiSettings CreateTrackSelection()
    {
        XmlUserConfig config = EnsureRoot<UserConfigManager>().Config;
        return new SkiSettings(config.GameMode, config.TrackName, (Weather)config.Weather);
    }

    /// <summary>
    /// Uses the profile location's flag when the edition defines locations, otherwise the edition's
    /// own flag. An empty result falls back to "INT".
    /// </summary>
    protected string GetFlagCode()
    {
        string flag = string.Empty;
        XmlAppEdition edition = EnsureRoot<GameArgumentsBase>().Edition;
        if (edition != null)
        {
            if (edition.Locations.Length > 0)
                flag = edition.GetLocationFlag(EnsureRoot<ProfileManager>().CurrentProfile.Player.Location);
            else
                flag = edition.Flag;
        }
        return flag.Length <= 0 ? "INT" : flag;
    }

    /// <summary>
    /// Creates one tile per variation, paging them ItemsPerRow*rows at a time. For example, with 4
    /// per row and 3 rows, 12 tiles fit a page, and variation 14 lands on page 1 at column 2 and
    /// row (14/4)%3 = 0. Tiles are selected when their index equals the current value.
    /// </summary>
    protected void LayoutVariations(AvatarFeatureDescriptor avatarFeatureDescriptor, int rows)
    {
        pageOffset = ItemsPerRow * rows;
        rowCount   = rows;

        int selected = (int)currentSettings[avatarFeatureDescriptor.FeatureId];
        for (int variation = 0; variation < avatarFeatureDescriptor.NumVariations; ++variation)
        {
            AvatarItem item = new AvatarItem(this, CanvasOneVariation);
            Canvas page = GetPageCanvas(variation / pageOffset);
            item.SetupBehavior(avatarFeatureDescriptor, variation, variation % ItemsPerRow, variation / ItemsPerRow % rowCount, selected == variation);
            page.AddChild(item.Canvas);
            items.Add(item);
        }
        FinishLayout();
    }

    protected void LayoutVariationsThree(AvatarFeatureDescriptor descriptor)
    {
        LayoutVariations(descriptor, 3);
    }

    /// <summary>
    /// Runs after scene loading. It keeps the skier scene alive across later scene loads and sets
    /// the flag that RunStep0 waits for.
    /// </summary>
    protected bool KeepSkierSceneAlive()
    {
        GameObject skierScene = GameObject.Find("SkierScene");
        DontDestroyOnLoad(skierScene);
        lock (mSemaphore)
        {
            skierSceneLoaded = true;
        }
        return true;
    }

    /// <summary>
    /// Each page widens the dots strip's UV by 0.1, so 3 pages give 0.3. The templates are hidden,
    /// pages and tiles positioned, and the swipe scrolled to the page of the selected tile.
    /// </summary>
    protected void FinishLayout()
    {
        needsRecalc = true;
        Rect rect = ImageDots.GetUvRect();
        rect.width = pageCanvases.Count * 0.1f;
        ImageDots.SetUvRect(rect);
        wheelInput.Refresh();
        CanvasOneVariation.Visible = false;
        CanvasOneVariationPage.Visible = false;
        CanvasSwipeContent.Visible = true;
        CanvasDots.Relayout();
        ArrangePages();
        selectedItem = items.Find(ai => ai.Selected);
        if (selectedItem != null)
        {
            wheelInput.MoveTo(selectedItem.Canvas.GetParent());
            SetMenuBarVisible(true, false);
        } 
    }

    /// <summary>
    /// Applies currentSettings and records the snapshot when forced or when the countdown reaches
    /// RefreshNone. It then sets the mode to -1 and stops any pending starting-number delay. For
    /// example, a mode of 1 decrements to 0 on one call and applies on the next.
    /// </summary>
    protected void UpdateSnapshot(bool force = false)
    {
        if (force || RefreshMode == RefreshNone)
        {
            if (mCoyContinousSpin != null)
            {
                StopCoroutine(mCoyContinousSpin);
                mCoyContinousSpin = null;
            }
            SkierCustomizer.ApplyAppearance(currentSettings);
            RefreshMode = -1;
            currentSnapshot = currentSettings.ToString();
        }
        if (RefreshMode >= 0)
            RefreshMode--;
    }

    /// <summary>
    /// Also runs on every root layout change. Pages sit side by side from the template page's left
    /// edge, and then each tile is positioned.
    /// </summary>
    protected void ArrangePages()
    {
        float x = CanvasOneVariationPage.GetBounds().xMin;
        foreach (Canvas page in pageCanvases)
        {
            page.MoveToX(x);
            x += CanvasOneVariationPage.GetBounds().width;
        }

        foreach (AvatarItem item in items)
            item.LayoutFinished();

        if (pageCanvases.Count > 0)
        {
            // Centers the dots within their image. For example, width 200 and a UV width of 0.3
            // give a shift of 200*0.7*0.5 = 70.
            float offset = ImageDots.GetBounds().width * (1f - ImageDots.GetUvRect().width) * 0.5f;
            CanvasDots.MoveToX(CanvasDots.GetBounds().xMin + offset);

            // Layouts with fewer than three rows shrink the viewport and pages by the missing
            // rows. For example, one row of 80-high tiles removes 160.
            offset = (3 - rowCount) * CanvasOneVariation.GetBounds().height;
            CanvasDots.MoveToY(CanvasDots.GetBounds().yMin - offset);
            CanvasViewport.ApplyHeight(CanvasVariationChooser.GetBounds().height - offset, false);
            foreach (Canvas page in pageCanvases)
                page.ApplyHeight(page.GetBounds().height - offset, false);

            Image bevel = CanvasDots.GetControlById<Image>("ImageBevel");
            if (bevel != null)
                bevel.ApplyWidth(bevel.GetBounds().width * ImageDots.GetUvRect().width);
        }

        if (wheelInput != null)
            wheelInput.Initialize();
        if (ImageProgress != null)
            mSpinnerMaxSize = ImageProgress.GetBounds();
    }

    /// <summary>
    /// Turns off every Lod component, inactive ones included, and leaves only level 0 renderers
    /// enabled, so the skier always draws at full detail.
    /// </summary>
    protected void AddNodesFromGameObject(GameObject root)
    {
        Lod[] lods = root.GetComponentsInChildren<Lod>(true);
        for (int i = 0; i < lods.Length; ++i)
        {
            lods[i].enabled = false;
            if (lods[i].LodRoot.Count >= 1)
            {
                for (int level = 0; level < lods[i].LodRoot.Count; ++level)
                {
                    Renderer[] renderers = lods[i].LodRoot[level].GetComponentsInChildren<Renderer>(true);
                    foreach (Renderer renderer in renderers)
                        renderer.enabled = level == 0;
                }
            }
        }
    }

    /// <summary>
    /// With no chooser open, every feature gets a restricted random pick. With a chooser open, that
    /// feature and its companions pick from their full ranges, and the tile showing the new value
    /// becomes selected. A pending refresh is moved to RefreshNone so the result applies on the
    /// next post-update.
    /// </summary>
    protected void RandomizeAll()
    {
        if (IsDisabledByModalState)
            return;

        if (selectedDescriptor == null) {
            foreach (var kv in featureDescriptors)
                if (kv.Value.Randomize != null)
                    kv.Value.Randomize(kv.Value, false);
        } else {
            if (selectedDescriptor.Randomize != null) 
            {    
                if (selectedItem != null)
                    selectedItem.Selected = false;

                selectedDescriptor.Randomize(selectedDescriptor, true);
                // With no tiles laid out, -1 matches no tile, leaving selectedItem null.
                int valtor = items.Count <= 0 ? -1 : (int)currentSettings[selectedDescriptor.FeatureId];
                selectedItem = items.Find(ai => ai.Variation == valtor);
            }
            foreach (var kv in featureDescriptors)
                if (kv.Value.Randomize != null &&
                    kv.Value.MainCanvas == selectedDescriptor.SecondaryCanvas)
                    kv.Value.Randomize(kv.Value, true);

            if (selectedItem != null)
            {
                selectedItem.Selected = true;
                wheelInput.MoveTo(selectedItem.Canvas.GetParent());
                SetMenuBarVisible(true, false);
            }
        }

        if (RefreshMode > 0)
            RefreshMode = RefreshNone;    
    }

    /// <summary>
    /// Detaches the drop handler before removing the tiles and pages, so a drop cannot reach
    /// removed tiles. The templates are shown again; FinishLayout hides them after the next layout.
    /// </summary>
    protected void ClearItems()
    {
        wheelInput.ControlDropped = null;

        foreach (AvatarItem item in items)
            item.Canvas.RemoveFromParent();
        items.Clear();

        foreach (Canvas page in pageCanvases)
            page.RemoveFromParent();
        pageCanvases.Clear();

        selectedItem = null;
        CanvasOneVariation.Visible = true;
        CanvasOneVariationPage.Visible = true;
    }

    /// <summary>
    /// Writes only when forced or when the applied appearance differs from the saved one, then
    /// refreshes the main button images.
    /// </summary>
    public virtual void SaveAvatar(bool force = false)
    {
        if (force || SavedSnapshot != currentSnapshot)
        {
            AvatarSettings.GetInstance().SaveFeatures(currentSettings);
            profileManager.save();
            SavedSnapshot = currentSnapshot;
            ResetButtonAnimations();
        }
    }

    /// <summary>
    /// The Okay button is updated on every show, even if the bar is already visible. The menu bar
    /// manager is told only when the bar's visibility actually changes.
    /// </summary>
    protected void SetMenuBarVisible(bool visible = true, bool hideOkay = false)
    {
        if (visible)
            ButtonOkay.Visible = !hideOkay;

        if (CanvasMenuBar.Visible == visible)
            return;

        CanvasMenuBar.Visible = visible;
        if (visible)
            EnsureRoot<MenuBarManager>().ChangeToState(this);
        else
            EnsureRoot<MenuBarManager>().TryChangeState(this);
    }

    /// <summary>
    /// Activates only the model at index, restoring full-detail rendering on it. Before the skier
    /// exists, skierSetup is null and nothing happens.
    /// </summary>
    protected void ShowModel(int index)
    {
        if (skierSetup == null)
            return;

        for (int i = 0; i < skierSetup.Models.Length; ++i)
        {
            GameObject model = skierSetup.Models[i].gameObject;
            if (i == index)
                AddNodesFromGameObject(model);
            model.SetActive(i == index);
        }
    }

    /// <summary>
    /// Clamps to 1..99. When the number changes or force is set, it stores the number, marks a
    /// refresh and shows the patch texture for the feature's selected index. It also mirrors the
    /// number on the front page label.
    /// </summary>
    protected void SetStartingNumber(int number, bool force)
    {
        number = Mathf.Clamp(number, 1, 99);
        if (currentSettings.StartingNumber != number || force)
        {
            RefreshMode = RefreshPending;
            currentSettings.StartingNumber = number;

            CustomAvatar.AvatarFeature feature = featureDescriptors[Fid.StartingNumber].Feature;
            if (feature != null)
            {
                feature.MarkRefreshNeeded(force);
                Image image = CanvasStartingNumber.GetControlById<Image>("ImageStartingNumber");
                if (image != null && feature.Patches.Count > 0)
                    image.SetTexture(feature.Patches[0].Variations[feature.GetSelectedIndex()]);
            }

            if (LabelStartingNumberFrontPage != null)
                LabelStartingNumberFrontPage.SetText(currentSettings.StartingNumber.ToString());
        }
    }

    public void RefreshItemStates()
    {
        foreach (AvatarItem item in items)
            item.RefreshBoughtState();

        foreach (AvatarFeatureDescriptor descriptor in featureDescriptors.Values)
            if (descriptor.Feature != null)
                descriptor.RefreshRandomlySelectables(this);
    }

    /// <summary>
    /// DressColor1 drives Color0, and any other id drives Color1. The customizers are updated even
    /// when the stored color is unchanged.
    /// </summary>
    protected virtual void SetDressColor(Fid featureId, Color color)
    {
        if ((Color)currentSettings[featureId] != color)
        {
            currentSettings[featureId] = color;
            RefreshMode = RefreshPending;
        }

        if (dressCustomizers != null)
        {
            foreach (DressCustomizer dressCustomizer in dressCustomizers)
            {
                if (featureId == Fid.DressColor1)
                    dressCustomizer.Color0 = color;
                else
                    dressCustomizer.Color1 = color;
            }
        }
    }

    /// <summary>
    /// Loads saved features over a copy of the current appearance and turns the saved location id
    /// back into a flag index. Each value is then applied through its descriptor's SwitchTo. Both
    /// snapshots are set equal before the forced apply, so the first post-update does not save
    /// again.
    /// </summary>
    protected virtual void LoadFromProfile()
    {
        AvatarSettings.GetInstance().SnapshotAvatar();

        AvatarAppearance appearance = new AvatarAppearance(currentSettings);
        AvatarSettings.GetInstance().LoadFeatures(ref appearance, pendingSettings);
        appearance.Flag = GetLocationFlag(AvatarSettings.GetInstance().GetLocation());

        foreach (AvatarFeatureDescriptor descriptor in featureDescriptors.Select(entry => entry.Value).Where(candidate => candidate.SwitchTo != null))
            descriptor.SwitchTo(descriptor, appearance[descriptor.FeatureId]);

        currentSettings.Jersey = AvatarSettings.GetInstance().GetFeature(Fid.Jersey);
        SetJerseyNumber(featureDescriptors[Fid.Jersey], currentSettings.Jersey);

        if (dressCustomizers != null)
        {
            foreach (DressCustomizer dressCustomizer in dressCustomizers)
            {
                dressCustomizer.Color0            = currentSettings.DressColor1;
                dressCustomizer.Color1            = currentSettings.DressColor2;
                dressCustomizer.ColorblendTexture = currentSettings.Dress;
            }
        }

        SetStartingNumber(currentSettings.StartingNumber, true);
        SavedSnapshot = currentSnapshot = currentSettings.ToString();
        UpdateSnapshot(true);
    }

    /// <summary>
    /// Requires tiles laid out for the open descriptor, because it indexes items directly by the
    /// current value. Selection and switching follow the same rules as SelectItemAtPoint.
    /// </summary>
    protected void OnAllResourcesLoaded()
    {
        if (selectedDescriptor == null)
            return;

        int ndx = (int)currentSettings[selectedDescriptor.FeatureId];
        AvatarItem avatarItem = items[ndx];
        if (avatarItem != null)
        {
            if (avatarItem != selectedItem)
            {
                if (selectedItem != null)
                    selectedItem.Selected = false;

                selectedItem = avatarItem;
                selectedItem.Selected = true;
                selectedItem.RefreshBoughtState();

                if (selectedDescriptor.SwitchTo != null)
                {
                    selectedDescriptor.SwitchTo(selectedDescriptor, selectedItem.Variation);
                }
                else
                    Globals.ReportErrorCategory(LogCat.GUI, "mCurrentFeatureDescriptor.SwitchTo() not implemented/set: " + avatarItem.AvatarFeatureDescriptor.FeatureId, null);
            }

            SetMenuBarVisible(true, false);
        }
    }

    /// <summary>
    /// Clones template pages until index exists. For example, asking for index 2 with one page
    /// present adds pages 1 and 2.
    /// </summary>
    protected Canvas GetPageCanvas(int index)
    {
        while (pageCanvases.Count <= index)
        {
            Canvas page = (Canvas)CanvasOneVariationPage.Clone(true);
            page.SetId("CanvasContentPage" + pageCanvases.Count);
            pageCanvases.Add(page);
            CanvasSwipeContent.AddChild(page);
        }
        return pageCanvases[index];
    }

    #endregion

    #region Intro initialisation coroutines

    /// <summary>
    /// Runs the load in order: GUI, scenes, controls, then waits for the skier scene, InitScene and
    /// the skier clone. After that it builds the descriptors, applies the profile and reveals the
    /// main screen. Each FirstOne call yields to the end of the frame.
    /// </summary>
    private IEnumerator RunStep0()
    {
        yield return FirstOne("first dummy");

        yield return RunStep1();
        yield return RunStep3();
        yield return RunStep4();

        OnLoadComplete();
        yield return FirstOne("CollectEconomyItemsForLaterUse");

        while (true)
        {
            bool loaded;
            lock (mSemaphore)
            {
                loaded = skierSceneLoaded;
            }
            if (loaded)
                break;
            yield return FirstOne("mSemaphoreSkierSceneLoaded");
        }

        yield return InitScene();

        while (true)
        {
            bool created;
            lock (mSemaphore)
            {
                created = mSemaphoreSkierCreated;
            }
            if (created)
                break;
            yield return FirstOne("mSemaphoreSkierCreated");
        }

        yield return RunStep5();
        yield return FirstOne("UpdateModelFromProfile");
        LoadFromProfile();

        yield return FirstOne("UpdateModelFromProfile");
        SetMenuBarVisible(false, false);

        CanvasSpinner.Visible   = false;
        ImageBackground.Visible = true;
        CanvasMain.Visible      = true;
        ButtonRandomize.Visible = true;
        mLoadingProgress.StopSpinning();
        mCoyIntroLoading = null;

        skierClone.transform.localPosition = Vector3.zero; // showing skier
        // Drives the shown skier with a single full-weight pose clip.
        SkierAnimation.GetComponent<Animation>()["finish_win"].weight = 1f;
        SkierAnimation.GetComponent<Animation>()["finish_win"].enabled = true;
        SkierAnimation.Play("finish_win");
        var plane = optionsRoot.transform.FindChild("SkierPlane");
        if (plane != null)
            plane.gameObject.SetActive(true);

        // Set last, so OnPostUpdate starts its one-time preparation and saving only after
        // everything above is in place.
        guiLoaded = true;
    }

    /// <summary>
    /// ArrangePages is hooked to layout changes before the first layout runs, so pages and tiles
    /// are positioned by it.
    /// </summary>
    private YieldInstruction RunStep1() 
    {
        SetRootControl((GuiLayout)GuiReader.LoadGuiSource(this, "StateGameAvatar", null));
        ((Control)RootControl).LayoutChanged = ArrangePages;
        RootControl.InvokeLayout();

        mLoadingProgress = new ColorPicking.ImageSpinner(ImageSpinner);
        mLoadingProgress.Start();

        return FirstOne("StepLoadGui");
    }

    /// <summary>
    /// Loads the skier scene only if none is already present. KeepSkierSceneAlive runs once loading
    /// finishes.
    /// </summary>
    private YieldInstruction RunStep3() 
    {
        LoadScene2("OptionsAvatar", true);
        GameObject GO = GameObject.Find("SkierScene");
        if (!GO)
            LoadScene2("Skier", true);

        AddPostLoadingAction2("InitScene", KeepSkierSceneAlive);

        return FirstOne("StepLoadSkierScene");
    }

    /// <summary>
    /// The wheel's value range matches the brightness bounds RandomizeDressColor uses. Okay and
    /// Cancel share one handler, which tells them apart by the sender.
    /// </summary>
    private YieldInstruction RunStep4()
    {
        ColorPicker = new ColorWheelPicker(ImageColorWheel, ImageColorPicker, SliderBrightness, CanvasWheelActiveArea, null);
        ColorPicker.valueRange.Set(0.098f, 0.745f);
        selectedDescriptor = null;
        CanvasVariationChooser.Visible = false;
        CanvasSwipeContent.Visible = false;
        CanvasOneVariation.Visible = false;
        ButtonCancel.OnClick = ButtonOkay.OnClick = OnButtonOkayCancelClicked;
        ButtonRandomize.OnClick = ButtonUniformRandomizerClicked;

        return FirstOne("StepPrepareTheControls");
    }

    /// <summary>
    /// Tiles per row is the whole number that fits. For example, a 700-wide chooser with 160-wide
    /// tiles gives 4. It needs the skier clone and dressCustomizers from InstantiateSkierClone
    /// before building descriptors.
    /// </summary>
    private YieldInstruction RunStep5() 
    {
        committedSettings.CopyFrom(currentSettings);
        ItemsPerRow = (int)Mathf.Floor(CanvasVariationChooser.GetBounds().width / CanvasOneVariation.GetBounds().width);
        wheelInput = new SwipeAnimator(CanvasVariationChooser, PointerGesture.GestureAxis.Horizontal, SwipeAnimator.SnapAlignment.Center);

        CustomAvatar.AvatarCustomizer avatarCustomizer = skierClone.GetComponentInChildren<CustomAvatar.AvatarCustomizer>();
        avatarCustomizer.AssignSwitchers(avatarCustomizer.gameObject);

        BuildDescriptors(avatarCustomizer);

        foreach (KeyValuePair<Fid, AvatarFeatureDescriptor> kv in featureDescriptors)
        {
            AvatarFeatureDescriptor descriptor = kv.Value;
            if (descriptor.OpenButton != null)
            {
                descriptor.OpenButton.Tag = descriptor;
                descriptor.OpenButton.OnClick = OnButtonClickedHighlight;
            }
            if (descriptor.MainCanvas != null)
                descriptor.MainCanvas.Visible = false;
            if (descriptor.SecondaryCanvas != null)
                descriptor.SecondaryCanvas.Visible = false;
            if (descriptor.Feature != null)
                descriptor.RefreshRandomlySelectables(this);

            // A hidden open button turns off randomizing for its feature and for its companion
            // features.
            if (descriptor.OpenButton != null && !descriptor.OpenButton.Visible)
            {
                descriptor.Randomize = null;
                foreach (KeyValuePair<Fid, AvatarFeatureDescriptor> other in featureDescriptors)
                    if (other.Value.MainCanvas == descriptor.SecondaryCanvas)
                        other.Value.Randomize = null;
            }
        }

        ResetButtonAnimations();
        return FirstOne("StepCreateAndSetupFeatureDescriptors");
    }

    #endregion

    #region Button images

    /// <summary>
    /// Refreshes each main-screen feature button image from the saved settings.
    /// </summary>
    void ResetButtonAnimations()
    {
        Button[] buttons = new Button[] { 
            ButtonHelmet, ButtonBoots, ButtonGloves, 
            ButtonSkiSticksBindings, ButtonGoggles, 
            ButtonDress, ButtonStartingNumber, ButtonSkinTone, ButtonFlag };
        foreach (var b in buttons)
            if (b != null)
                ButtonApplyLastSelection(b);
    }

    /// <summary>
    /// Shows the saved variation's thumbnail on the main-screen button tied to the descriptor in
    /// the button's Tag. A negative saved value is treated as 0. The flag uses the location code
    /// and skin tone uses the interleaved index. The starting number returns after making its image
    /// visible, without loading a texture.
    /// </summary>
    void ButtonApplyLastSelection(Button sender)
    {
        AvatarFeatureDescriptor featureDescriptor = (AvatarFeatureDescriptor)sender.Tag;
        if (featureDescriptor == null)
            return;
        
        int val = AvatarSettings.GetInstance().GetFeature(featureDescriptor.FeatureId);
        if (val < 0)
            val = 0;

        Image imageButton = CanvasMain.
                                FindControlsByIdPrefix<Image>("ImageButton" + featureDescriptor.FeatureId).
                                FirstOrDefault();
        if (imageButton != null)
        {
            imageButton.Visible = true;

            string path = val.ToString();

            // variations for buttons on the main canvas change depending on the active location in game edition
            if (sender == ButtonFlag)
            {
                path = GetFlagCode();

                Image imageButtonBackground = CanvasMain.GetControlById<Image>("ImageFlagBackground");
                imageButtonBackground.Visible = true;
            }
            else if (sender == ButtonSkinTone)
            {
                path = ((val * 2) + currentSettings.PlayerModel).ToString();
            }
            else if (sender == ButtonStartingNumber)
            {
                return;
            }

            Globals.LogCategoryTrace(LogCat.GUI, "featureId " + featureDescriptor.FeatureId + " value " + path);
            imageButton.SetTexture(GuiHelper.LoadTexture(this, "Textures/Avatar/" + featureDescriptor.FeatureId.ToString(string.Empty) + "/" + path + ".png", true));
        }
        else 
        {
            Globals.WarnCategoryMessage(LogCat.GUI, "Image belonging to avatar button " + sender.GetId() + " not set in flashbuilder", null);
        }
    }

    /// <summary>
    /// Counts a step only when the name changes or is null. For example, from -2 the first named
    /// step gives -1 and the GUI step gives 0, while the repeated wait names count once.
    /// </summary>
    private YieldInstruction FirstOne(string name = null) 
    {
        if (currentLoadStep != name || name == null) 
        {
            currentLoadStep = name;
            ++loadStep;
        }
        return new WaitForEndOfFrame();
    }

    #endregion

    #region Loading and instantiating resources and creating objects

    /// <summary>
    /// Clones the scene's skier model under the options root's SkierPosition, 100 units up until
    /// RunStep0 moves it into view. Each missing part is reported and ends the method, leaving
    /// later fields unset. The customizer material mode is used only when the edition allows dress
    /// customization and a fourth material exists.
    /// </summary>
    private void InstantiateSkierClone()
    {
        string cloneNetworkId = "SkierModel";
        string name           = "OptionsAvatarSkier";
        GameObject skierModel = GameObject.Find(cloneNetworkId);
        if (skierModel == null)
        {
            Globals.ReportError("Could not find skier model", null);
            return;
        }

        // Create a clone of the source network
        skierClone = UnityEngine.Object.Instantiate(skierModel) as GameObject;
        if (skierClone == null)
        {
            Globals.ReportError("Could not instantiate skier '"+cloneNetworkId+"'", null);
            return;
        }

        Transform skierPositions = optionsRoot.transform.Find("SkierPosition");
        if (skierPositions == null)
        {
            Globals.ReportError("SkierPositions not found", null);
            return;
        }

        GameObject skierPosition = skierPositions.gameObject;

        skierClone.name = name + "Model";
        skierClone.transform.parent = skierPosition.transform;
        skierClone.transform.localPosition = Vector3.up * 100;
        skierClone.transform.localRotation = Quaternion.identity;

        skierSetup = skierClone.GetComponent<SkierSetup>();
        if (skierSetup == null)
        {
            Globals.ReportError("Could not find SkierSetupScript", null);
            return;
        }

        SkierCustomizer = skierClone.GetComponentInChildren<CustomAvatar.AvatarCustomizer>();
        if (SkierCustomizer == null)
        {
            Globals.ReportError("Could not find AvatarCustomizerScript", null);
            return;
        }

        MaterialSwitcher[]   materialSwitcher   = skierClone.GetComponentsInChildren<MaterialSwitcher>();
        if (materialSwitcher != null)
        {
            foreach (var switcher in materialSwitcher)
            {
                if (gameEdition.DressCustomization && switcher.Materials.Length > 3 && switcher.Materials[3] != null)
                    switcher.SetMaterialMode(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
            }
        }

        SkierAnimation = skierClone.GetComponentsInChildren<Animation>().Where(x => x.gameObject.name == "Skier").FirstOrDefault();

        FeatureMapModulator[] avatarFMM = skierClone.GetComponentsInChildren<FeatureMapModulator>();
        if (avatarFMM != null)
            foreach (var fapr in avatarFMM)
                fapr.SetAmbientEnabled(false);

        // Searched under the options root, which now contains the clone.
        dressCustomizers = optionsRoot.GetComponentsInChildren<DressCustomizer>();
    }


    int GetLocationFlagId(string flag)
    {
        var loc = EnsureRoot<GameArgumentsBase>().Edition.Locations.FirstOrDefault(xal => xal.Flag == flag);
        Globals.AssertWithMessage(loc != null, "Such a flag name was found in the appearance that this edition does not contain: " + flag);
        return loc.Id;
    }

    /// <summary>
    /// Returns the flag's index in flagNames, or -1 when the name is not in the list.
    /// </summary>
    int GetLocationFlag(int idFlag)
    {
        var loc = EnsureRoot<GameArgumentsBase>().Edition.Locations.FirstOrDefault(xal => xal.Id == idFlag);
        Globals.AssertWithMessage(loc != null, "Such a flag id was found in the profile that this edition does not contain: " + idFlag);
        return flagNames.IndexOf(loc.Flag);
    }

    /// <summary>
    /// Applies the layer to the object and all its descendants, depth first.
    /// </summary>
    void ChangeScreenOfGameObjectRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        for (int i = 0; i < obj.transform.childCount; ++i)
        {
            ChangeScreenOfGameObjectRecursively(obj.transform.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Enables the options camera. Every camera and light on another layer is disabled, with its
    /// prior enabled state stored for OnDeactivate. The skier clone is then created and the flag
    /// RunStep0 waits on is set.
    /// </summary>
    private YieldInstruction InitScene()
    {
        optionsRoot = GameObject.Find("OptionsAvatar");
        if (optionsRoot == null)
        {
            Globals.ReportError("Root Scene Node not found.", null);
            return null;
        }

        optionsRoot.SetActive(true);

        var findName = optionsRoot.transform.Find("OptionsAvatarCamera");
        OptionsCamera = findName != null ? findName.gameObject.GetComponent<Camera>() : null;

        if (OptionsCamera == null)
        {
            Globals.ReportError("OptionsAvatarCamera not found.", null);
            return null;
        }

        // store the other cameras and turn them off
        UnityEngine.Object[] otherCameras = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
        foreach (UnityEngine.Object otherCamera in otherCameras)
        {
            Camera cam = otherCamera as Camera;
            if (cam != null && cam.gameObject.layer != OptionsCamera.gameObject.layer)
            {
                disabledCameras.Add(cam);
                disabledCameraStates.Add(cam.enabled);                        
                cam.enabled = false;
            }
        }

        OptionsCamera.enabled = true;

        UnityEngine.Object[] otherLights = UnityEngine.Object.FindObjectsOfType(typeof(Light));        
        foreach (UnityEngine.Object otherLight in otherLights)
        {
            Light l = otherLight as Light;
            if (l != null && l.gameObject.layer != OptionsCamera.gameObject.layer)
            {
                disabledLights.Add(l);
                disabledLightStates.Add(l.enabled);
                l.enabled = false;
            }
        }
        
        InstantiateSkierClone();

        lock (mSemaphore)
        {
            mSemaphoreSkierCreated = true;
        }

        return FirstOne("StepCreateSkierClone");
    }

    #endregion

    #region Interactive Button States

    void OnButtonClickedHighlight(Button sender)
    {
        OpenDescriptor((AvatarFeatureDescriptor)sender.Tag);
    }
    
    /// <summary>
    /// Passes whether Cancel, rather than Okay, was pressed.
    /// </summary>
    void OnButtonOkayCancelClicked(Button button) 
    {
        ButtonHighlight(selectedDescriptor, button == ButtonCancel);
    }

    void ButtonUniformRandomizerClicked(Button button) 
    {
        RandomizeAll();
    }

    #endregion
}
