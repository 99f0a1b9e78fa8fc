/*
 * Answers locale queries from Application.systemLanguage through a lookup table, so both answers
 * depend only on the system language.
 */
using UnityEngine;

namespace LEGO.IntegrationSDK.Base
{
	public class NativeWindowsAPI : INativeAPI
	{
		public string GetDeviceLocale()
		{
			return codesHelper.LANGUAGE_CODES[Application.systemLanguage].deviceLocaleCode;
		}

		public string GetDisplayStringForLocale(string locale)
		{
			return codesHelper.LANGUAGE_CODES[Application.systemLanguage].displayStringCode;
		}

		private NativeCodesHelper codesHelper = new NativeCodesHelper();

	}
}
