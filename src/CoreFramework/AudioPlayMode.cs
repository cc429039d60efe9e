namespace CoreFramework
{
	/// <summary>
	/// How a loaded clip plays: once, or looping until it is stopped.
	/// </summary>
	public enum AudioPlayMode
	{
		OneShot,
		Looping
	}
}
