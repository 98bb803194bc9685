using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Util;
using Game.Scripts.TileActions.TileSwoop.Settings;
using Ixtarex.CaptainPlanet;

namespace Game.Components
{
    /// <summary>
    /// Game settings.
    /// </summary>
    [ComponentAttribute("Components/GameSettings")]
    public class GameSettings : Component
    {
        /// <summary>
        /// Settings for collecting tiles by tile swoop; TileFlySpeed does not apply to that
        /// collection.
        /// </summary>
        [Category("Tile Swoop parameters")]
        public MainSettings TileSwoopCollectingSettings { get; set; }

        /// <summary>
        /// The tile fly speed.
        /// </summary>
        [Category("Flyer parameters"), Description("General flyer speed, except for tile swoop tile collection. The speed is in the UI space, so just try out random, relatively big numbers.")]
        public float TileFlySpeed { get; set; } = 600;

        /// <summary>
        /// The list of curves that can be applied to flyer paths, to make them less uniform.
        /// </summary>
        [Description("Flyer path offset curves, which can be applied to flyer paths to make them less uniform. The applied curve will be randomly selected from this list.")]
        public List<Curve> FlyerPathCurves { get; set; } = new List<Curve>();


        /// <summary>
        /// The color of crossed out locked building on Map.
        /// </summary>
        public Color LockedBuildingColorOnMap { get; set; } = new Color(Color.Black, 0.8f);

        /// <summary>
        /// Displayed alpha ratio of not unlocked char on Char Selector screen
        /// </summary>
        public float CharacterSelectorLockedFadeRatio { get; set; } = 0.8f;

        /// <summary>
        /// The fade color of the locked character name plate and building icons on Map.
        /// </summary>
        public Color CharacterFadeColorOnMap { get; set; } = new Color(Color.Black, 0.8f);

        /// <summary>
        /// The color of silhuette of the not unlocked character on Album screen.
        /// </summary>
        public Color LockedCharacterColorInAlbum { get; set; } = new Color(Color.Black, 0.8f);

        /// <summary>
        /// The color of silhuette of the not unlocked character on Photo Wall screen.
        /// </summary>
        public Color LockedCharacterColorInPhotoWall { get; set; } = new Color(Color.Black, 0.8f);

        /// <summary>
        /// Color of the silhuette used on the actaully selected character.
        /// </summary>
        [Description("Color of the silhuette used on the actaully selected character.")]
        public Color SelectedCharacterSilhuetteColor { get; set; } = Color.Green;
        /// <summary>
        /// Blur and outline width for the selected-character silhouette drawn in
        /// SelectedCharacterSilhuetteColor.
        /// </summary>
        public float SelectedCharacterSilhuetteBlurAmount { get; set; } = 2f;
        public float SelectedCharacterSilhuetteOutlineWidth { get; set; } = 1f;

        /// <summary>
        /// Color of the silhuette used on the actaully selected character.
        /// </summary>
        [Description("Color of the silhuette used on the actaully selected character.")]
        public Color POISelectedCharacterSilhuetteColor { get; set; } = Color.Green;
        /// <summary>
        /// Same as the silhouette values above, but for the POI variant drawn in
        /// POISelectedCharacterSilhuetteColor.
        /// </summary>
        public float POISelectedCharacterSilhuetteBlurAmount { get; set; } = 2f;
        public float POISelectedCharacterSilhuetteOutlineWidth { get; set; } = 1f;

        /// <summary>
        /// The time between tile collection.
        /// </summary>
        [Description("The time between tile collection. Except for swoop collection. Only used on tile clusters. Powerups are using a differend, unique number.")]
        public Time TileCollectionDelay { get; set; } = Time.FromSeconds(.05f);

        /// <summary>
        /// The maximum distance between two neighbours.
        /// </summary>
        [Description("The maximum distance between two neighbours")]
        public float MaxNeighbourDistance { get; set; } = 2.35f;

        /// <summary>
        /// The failsafe minimum tiles to pop.
        /// </summary>
        /// <value><c>-1</c> means, the failsafe is truned off.</value>
        [Description("Don't trigger the failsafe, it there are less tiles than this.")]
        public int FailSafeMinimumTilesToPop { get; set; } = -1;
        /// <summary>
        /// With the default of 1, any collected cluster can trigger the celebration.
        /// </summary>
        [Description("Only trigger the celebration animation with the celebration text, if the collected cluster's size reaches this limit.")]
        public int CharacterCelebrationClusterSizeLimit { get; set; } = 1;

        /// <summary>
        /// The board unlock delay after collection.
        /// </summary>
        [Description("After all the tile collections are done, wait before unfreezing the board.")]
        public Time BoardUnlockDelayAfterCollection { get; set; } = Time.FromSeconds(0f);

        /// <summary>
        /// Delay for the ball counter, defaulting to 0.6 seconds.
        /// </summary>
        public Time BallCounterDelay { get; set; } = Time.FromSeconds(.6f);

        /// <summary>
        /// The time when the game will show powerup hints.
        /// </summary>
        [Description("The time when the game will show powerup hints.")]
        public Time TimeToShowPowerupHint { get; set; } = Time.FromSeconds(1f);

        /// <summary>
        /// The time when the game will show hints, after the last successful tap.
        /// </summary>
        [Description("The time when the game will show hints, after the last successful tap.")]
        public Time TimeBeforeHelp { get; set; } = Time.FromSeconds(10f);

        /// <summary>
        /// The hint settings time.
        /// </summary>
        [Description("How long should the hint be shown.")]
        public Time HelperStayPeriod { get; set; } = Time.FromSeconds(3f);

        /// <summary>
        /// The hint settings time.
        /// </summary>
        [Description("Repeat interval of showing the hint.")]
        public Time HelperRepeatInterval { get; set; } = Time.FromSeconds(6f);

        /// <summary>
        /// The amount of time that should pass before showing the next hint bubble.
        /// </summary>
        [Description("The minimal time before the character will display a hint bubble after the previous one.")]
        public Time MinimumTimeBetweenHintBubbles { get; set; } = Time.FromSeconds(20);

        /// <summary>
        /// Both conditions must hold: the stage transition has finished and this time has elapsed
        /// since level start.
        /// </summary>
        [Description("Input unlocked on level start until stage level transition finished and this time elapsed")]
        public Time TimeToUnlockInputOnStart { get; set; } = Time.FromSeconds(3);

        /// <summary>
        /// Lower bound of the idle duration range; keep it no greater than
        /// CharacterAnimatorMaxIdleTime.
        /// </summary>
        [Description("Minimum time the character spent in Idle state")]
        public Time CharacterAnimatorMinIdleTime { get; set; } = Time.FromSeconds(3);

        /// <summary>
        /// Upper bound of the idle duration range, 3 to 10 seconds by default.
        /// </summary>
        [Description("Maximum time the character spent in Idle state")]
        public Time CharacterAnimatorMaxIdleTime { get; set; } = Time.FromSeconds(10);

        /// <summary>
        /// The move reminder settings.
        /// </summary>
        [Description("Show MoveReminder on steps."),]
        public List<int> MoveReminder { get; set; } = new List<int>() { 3 };

        /// <summary>
        /// Seed for Tile generation. If the value is less than 0, then a time-dependent seed value will be used.
        /// </summary>
        [Description("Seed for Tile generation. If the value is less than 0, then a time-dependent seed value will be used")]
        public int TileGeneratorRandomSeed
        {
            get { return tileGeneratorRandomSeed; }
            set
            {
                tileGeneratorRandomSeed = value;
                // A seed applied after construction still takes effect for tile generation.
                if ( value >= 0 )
                {
                    Random.Init(RandomType.TileGenerator, new Utils.SystemRandom(value));
                }
            }
        }

        private int tileGeneratorRandomSeed = -1;

        /// <summary>
        /// Sets up the random generators and purchases when the component is constructed, so it
        /// reads the property values present at that moment.
        /// </summary>
        public GameSettings()
        {
            // Default must be initialised first, because the time-dependent tile seed below is
            // drawn from it.
            Random.Init(RandomType.Default, new Utils.SystemRandom());

            // A negative seed, including the default -1, makes tile generation differ per run;
            // zero or above repeats the same tile sequence.
            if ( TileGeneratorRandomSeed < 0 )
            {
                // The tile generator gets its own generator seeded from Default, so its sequence
                // does not consume Default's draws.
                Random.Init(RandomType.TileGenerator, new Utils.SystemRandom(Random.Next(RandomType.Default)));
            }
            else
            {
                // A fixed seed makes tile generation reproducible across runs.
                Random.Init(RandomType.TileGenerator, new Utils.SystemRandom(TileGeneratorRandomSeed));
            }

           // The purchase system may be absent, in which case the setup is skipped.
           IAPManager iap = GameApplication.Instance.GetSystem<IAPManager>();
           // Passes the purchase signature, key and game object to the purchase manager.
           iap?.SetupParameters(IAPSignature.Signature, IAPSignature.Key , IAPSignature.Game_Object);
        }
    }
}
