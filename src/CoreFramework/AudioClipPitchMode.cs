namespace CoreFramework
{
	/// <summary>
	/// How much the pitch of a clip varies at random each time it plays. None keeps the pitch at
	/// 1; the variances are about one and two semitones either way (see LoadedAudioClip).
	/// </summary>
	public enum AudioClipPitchMode
	{
		None,
		SmallVariance,
		LargeVariance
	}
}
