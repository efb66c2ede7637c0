namespace GARLAVIO.ezScreenCapture
{
	/// <summary>
	/// What Capture() takes.
	/// </summary>
	public enum CaptureTypes
	{
		/// <summary>
		/// A rectangle the user drags on the screen.
		/// </summary>
		Region = 0,
		/// <summary>
		/// The whole screen.
		/// </summary>
		FullScreen = 1
	}
}
