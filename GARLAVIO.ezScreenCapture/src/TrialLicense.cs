namespace GARLAVIO.ezScreenCapture
{
	/// <summary>
	/// Allows either the full or trial version of the control to be
	/// demonstrated
	/// </summary>
	internal sealed class TrialLicense
	{
		internal static bool IsTrial
		{
			get
			{
				// This is always true, whatever the build.
				return true;
			}
		}
	}
}
