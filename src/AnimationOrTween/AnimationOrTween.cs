namespace AnimationOrTween
{
	/// <summary>
	/// Animation direction. Controls which direction the animation will play.
	/// </summary>

	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// How to handle the triggering of the disable bool flag.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// The sign pairs with Direction: -1 acts after Reverse, 1 after Forward, and 0 never acts.
		/// </summary>
		DisableAfterReverse = -1,	// Only set 'active' to false after reverse tween
		DoNotDisable = 0,			// Do not change the active state
		DisableAfterForward = 1,	// Only set 'active' to false after forward tween
	}

	/// <summary>
	/// How to handle the triggering of the enabled bool flag.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Implicit values: DoNothing is 0, EnableThenPlay is 1.
		/// </summary>
		DoNothing,				// Do not change the active state
		EnableThenPlay,			// Enable the game object and then play the tween
	}
}
