using System;
using System.ComponentModel;

namespace GARLAVIO.ezScreenCapture.License
{
	/// <summary>
	/// Licence provider of CaptureControl. No key is granted: the licence it hands back is always "invalid".
	/// </summary>
	public class GARLAVIOLicenseProvider : LicenseProvider
	{
		#region LicenseProvider

		public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return new GARLAVIOLicense();
		}

		#endregion

		#region GARLAVIOLicense

		private sealed class GARLAVIOLicense : System.ComponentModel.License
		{
			public override string LicenseKey
			{
				get{return "invalid";}
			}

			public override void Dispose()
			{
			}
		}

		#endregion
	}
}
