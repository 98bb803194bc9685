using Ixtarex.Engine;

namespace Game.Components
{
	/// <summary>
	/// Custom component for Booster Settings
	/// </summary>
	public class BoosterSettings : Component
	{
	    /// <summary>
	    /// Configure the time between flying out boosters which we want to go into board
	    /// </summary>
	    public int BoosterMoveDelayMS { get; set; } = 100;

	    /// <summary>
	    /// Configure the delay before a booster's particle trail is destroyed
	    /// </summary>
	    public float BoosterParticleVanishDelaySeconds { get; set; } = 1.0f;

		/// <summary>
		///  Configure the speed of the boosters when they are flying to the tile 
		/// </summary>
	    public float BoosterToTileTime { get; set; } = 0.3f;

		/// <summary>
		/// Configure the speed of the boosters when they are flying to the top scene
		/// </summary>
	    public float BoosterToTopSceneTime { get; set; } = 0.4f;

		/// <summary>
		/// Configure the speed of the boosters when they have gameplay influence (activate on complete)
		/// </summary>
	    public float EventBoosterTime { get; set; } = 0.1f;

		/// <summary>
		/// Configure the delay between flying out event boosters booster(s) which we want to go into board
		/// </summary>
	    public int EventBoosterDelayMS { get; set; } = 0;

		/// <summary>
		/// Configure the from button flying movement Y axis (0,0 is the bottom left corner of the screen)
		/// </summary>
	    public float BoosterFromButtonY { get; set; } = 4.0f;

		/// <summary>
		/// Configure the time that booster will be visible outside of screen space during booster fly from button
		/// </summary>
	    public float BoosterFromButtonTimeMS { get; set; } = 150.0f;

		/// <summary>
		/// Configure the minimum distance that user can cover starting from BoosterControlDistanceReferenceTile.
		/// Usually equal or similar with the size of a tile.
		/// </summary>
	    public float ControlDistance { get; set; } = 20.0f;

		/// <summary>
		/// Size multiplier for prelevel boosters when they first appear; 1.4 starts them 40% larger
		/// than normal.
		/// </summary>
		public float InitialPrelevelBoosterScale { get; set; } = 1.4f;

	    /// <summary>
	    /// Size multiplier for event boosters when they first appear; 0.3 starts them at 30% of
	    /// normal size.
	    /// </summary>
	    public float InitialEventBoosterScale { get; set; } = 0.3f;

	    public string VFXShowTemplate { get; set; } = "Templates/FX/fx_BoosterShow.tx";

	    public string VFXArriveTemplate { get; set; } = "Templates/FX/fx_BoosterArrive.tx";

	    public string VFXTrailTemplate { get; set; } = "Templates/FX/fx_BoosterFly.tx";

	    /// <summary>
	    /// Upper bound for waiting on a booster spawn, in seconds rather than milliseconds.
	    /// </summary>
	    public Time MaxSpawnWaitingTime { get; set; } = Time.FromSeconds(1.0f);

	    /// <summary>
	    /// Default delay before an event booster triggers.
	    /// EventBoosterDuringTutorialGeneratorModifier can overwrite it at level start, and nothing
	    /// here restores 500 afterwards.
	    /// </summary>
	    public int EventTriggerDelayMS { get; set; } = 500;

	    /// <summary>
	    /// Delay in milliseconds before prelevel boosters are generated.
	    /// </summary>
	    public int PrelevelGenerationDelayMS { get; set; } = 150;

	    public float DistanceDivider { get; set; } = 45.0f;

	    /// <summary>
	    /// Wait in milliseconds before the fade-out starts.
	    /// </summary>
	    public int WaitBeforeFadeOutMS { get; set; } = 500;

	    /// <summary>
	    /// Wait in milliseconds for the Merlin animation.
	    /// </summary>
	    public int MerlinAnimWaitTimeMS { get; set; } = 350;

		/// <summary>
		/// Comma-separated sprite layer names used to set main booster renderer layers
		/// </summary>
	    public string BoosterRenderLayers { get; set; } = "Menu + 1";


		/// <summary>
		/// Comma-separated sprite layer names used to set event booster renderer layers
		/// </summary>
		public string EventBoosterRenderLayers { get; set; } = "Menu + 2";

		/// <summary>
		/// Comma-separated sprite layer names used to set event character renderer layers
		/// </summary>
		public string EventCharacterRenderLayers { get; set; } = "Menu + 3";

		/// <summary>
		/// Enables black overlay and lowers particles and booster layers while Event booster is active
		/// </summary>
		public bool IsEventDarkeningEnabled { get; set; } = true;
	}
}
