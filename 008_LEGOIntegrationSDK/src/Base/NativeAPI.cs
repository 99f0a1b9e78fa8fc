/*
 * Picks the platform-specific INativeAPI from Application.platform. Windows gets a
 * NativeWindowsAPI directly, while the other listed platforms look up a class by full name in the
 * assembly that holds NativeUtils and create it through reflection. Those classes must therefore
 * be in that assembly. Unlisted platforms throw NotImplementedException.
 */
using System;
using UnityEngine;
using System.Reflection;
using Assembly = System.Reflection.Assembly;

namespace LEGO.IntegrationSDK.Base
{
	public class NativeApiFactory
	{
		public INativeAPI GetNativeApi() {
			INativeAPI newNativeApi = null;
			switch (Application.platform)
			{
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
					newNativeApi = (INativeAPI)NativeUtils.CreateType("LEGO.IntegrationSDK.Base.NativeLinuxAPI");
					break;
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					newNativeApi = (INativeAPI)NativeUtils.CreateType("LEGO.IntegrationSDK.Base.NativeMacAPI");
					break;
				case RuntimePlatform.IPhonePlayer:
					newNativeApi = (INativeAPI)NativeUtils.CreateType("LEGO.IntegrationSDK.Base.NativeIOSAPI");
					break;
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					newNativeApi = new NativeWindowsAPI();
					break;
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
					newNativeApi = (INativeAPI)NativeUtils.CreateType("LEGO.IntegrationSDK.Base.NativeWindowsUniversalAPI");
					break;
				case RuntimePlatform.Android:
					newNativeApi = (INativeAPI)NativeUtils.CreateType("LEGO.IntegrationSDK.Base.NativeAndroidAPI");
					break;
				default:
					throw new NotImplementedException();
			}

			return newNativeApi;
		}
	}

	static class NativeUtils
	{
		/// <summary>
		/// Used only in the error message; the lookup itself searches whichever assembly contains
		/// NativeUtils.
		/// </summary>
		internal static readonly string DefaultUnityAssemblyName = "Unity.com.lego.sdk.base";

		internal static object CreateType(string typeName)
		{
			Type type = null;

			type = typeof(NativeUtils).Assembly.GetType(typeName);

			if (type == null)
			{
				throw new TypeLoadException("Failed to find '" + typeName + "' in '" + DefaultUnityAssemblyName + "'.");
			}

			// Needs a parameterless constructor on the found type; otherwise Activator throws.
			return Activator.CreateInstance(type);
		}
	}
}
