/*
 * A link handler that opens a given URL string.
 */
using System;
using Studio.UI.Handler;

namespace Script.Services
{
	public interface IURLOpener : ILinkHandler
	{
		void OpenURL(String url);
	}
}
