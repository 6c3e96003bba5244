using UnityEngine;

namespace OBTANEX.Lib
{
	/// <summary>What the phone platform tells: language, bundle, store and licence.</summary>
	public static class CommonLib
	{
		public static SystemLanguage GetLang()
		{
			return Platform.Bundle.Language;
		}

		public static string GetBundleVersion()
		{
			return Platform.Bundle.Version;
		}

		public static string GetBundleIdentifier()
		{
			return Platform.Bundle.Identifier;
		}

		/// <summary>The demo until the store says the full version is bought.</summary>
		public static bool IsDemoVersion()
		{
			return !Platform.Store.IsPaid;
		}

		public static void OpenStore()
		{
			Platform.Store.Open(GetBundleIdentifier());
		}

		public static bool AppLicenseCheck()
		{
			return Platform.Licence.Check();
		}
	}
}
