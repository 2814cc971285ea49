/*
 * Hides a WPF window's title-bar close button by clearing the system-menu style bit on its native
 * window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Launcher.Native;

namespace Launcher.Utils
{
	public static class WindowExtensions
	{
		public static void HideCloseButton(this Window window)
		{
			IntPtr hwnd = new WindowInteropHelper(window).Handle;
			int currentStyle = NativeInterop.GetWindowLong(hwnd, Constants.GWL_STYLE);
			NativeInterop.SetWindowLong(hwnd, Constants.GWL_STYLE, currentStyle & ~Constants.WS_SYSMENU);
		}
	}
}
