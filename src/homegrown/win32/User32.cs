/*
 * Declares a user32 window-message constant and a SendMessage import for sending messages to
 * windows.
 */
using System;
using System.Runtime.InteropServices;

namespace homegrown.win32
{
	/// <summary>
	/// Calls into user32.dll.
	/// </summary>
	public class User32
	{
		public const uint WM_CLOSE = 0x0010;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam);
	}
}
