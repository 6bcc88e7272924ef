using System;

namespace ManagedSteam {
	/// <summary>
	/// Holds only obsolete constants kept for compatibility; the internal constructor stops outside
	/// code creating instances.
	/// </summary>
	public class Settings {
		/// <summary>
		/// The maximum length of an achievement name
		/// </summary>
		[Obsolete("Use the StatNameMax in the Constants.Stats class instead.")]
		public const int AchievementNameMaxLength = 128;

		/// <summary>
		/// The maximum length of a stat name, in bytes.
		/// </summary>
		[Obsolete("Use the values in the Constants class instead.")]
		public const int StatNameMaxLength = 128;

		/// <summary>
		/// The maximum length of a leaderboard name, in bytes.
		/// </summary>
		[Obsolete("Use the values in the Constants class instead.")]
		public const int LeaderboardNameMaxLength = 128;

		/// <summary>
		/// The maximum number of score details that you can store for a single leaderboard entry.
		/// </summary>
		[Obsolete("Use the values in the Constants class instead.")]
		public const int LeaderboardMaxDetails = 64;

		/// <summary>
		/// The maximum length of a cloud filename, in bytes.
		/// </summary>
		[Obsolete("Use the values in the Constants class instead.")]
		public const int CloudFilenameMaxLength = 260;

		/// <summary>
		/// Internal so code outside this assembly cannot create a Settings.
		/// </summary>
		internal Settings() { }
	}
}
