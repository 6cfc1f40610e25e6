namespace Evnorio.Smcl {
	/// <summary>
	/// Trade-off between memory use and speed for caching.
	/// </summary>
	public enum ObjectCacheTuning {
		MinMemory,
		FavorNone,
		MaxPerformance
	}
}
