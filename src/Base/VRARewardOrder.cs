namespace Modules.VROAModule.Base
{
	/// <summary>
	/// How the next reward video is chosen once a reward ends.
	/// </summary>
	public enum VRARewardOrder
	{
		/// <summary>
		/// The selected video stays.
		/// </summary>
		StimOnly,

		/// <summary>
		/// The playlist's videos in turn, back to the first after the last.
		/// </summary>
		FixedLast,

		/// <summary>
		/// Any other video of the playlist, at random.
		/// </summary>
		RandomOrder,

		Ordered = FixedLast,

		Random = RandomOrder
	}
}
