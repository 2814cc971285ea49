/*
 * Checks Authenticode signatures with WinVerifyTrust, for a given path or for the running
 * executable, and reads a machine identifier from the registry.
 */
using System;

using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Launcher.Native;

namespace Launcher.Utils
{
	public static class SecurityUtils
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsVerifyTrust(string filename)
		{
			using var wintrustFileInfo = new NativeInterop.WinTrustFileInfo(filename);
			var wintrustData = new NativeInterop.WinTrustData(wintrustFileInfo);
			var actionVerify = NativeInterop.WinTrustActionGenericVerifyV2;

			// Only a Success result counts; any other trust result, such as an unsigned or
			// untrusted file, gives false.
			return NativeInterop.WinVerifyTrust(NativeInterop.InvalidHandleValue, actionVerify, wintrustData) == NativeInterop.WinVerifyTrustResult.Success;
		}

		public static bool IsVerifyTrustSelf()
		{
			ProcessModule? mainModule = Process.GetCurrentProcess().MainModule;
			if (mainModule == null)
				return false;

			return SecurityUtils.IsVerifyTrust(mainModule.FileName);
		}

		public static string GetDeviceUniqueIdentifier()
		{
			using RegistryKey? rkDeviceUniqueIdentifier = Registry.LocalMachine?.OpenSubKey(@"Software\Microsoft\SQMClient", false);
			if (rkDeviceUniqueIdentifier == null)
				return String.Empty;
			
			string? rawMachineId = rkDeviceUniqueIdentifier.GetValue("MachineId")?.ToString();
			// The stored value loses its first and last characters; e.g. a ten-character value
			// yields its middle eight. A missing key or value gives an empty string.
			return rawMachineId?.Substring(1, rawMachineId.Length - 2) ?? String.Empty;
		}
	}
}
