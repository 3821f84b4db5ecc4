using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WinApi
{
	/// <summary> The user32 entry points the controls call. </summary>
	public static class Fn
	{
		/// <summary>
		/// For messages whose lParam points to a POINT, such as EM.GETSCROLLPOS and
		/// EM.SETSCROLLPOS; the point is read or written in place.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref Point lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern int GetScrollPos(IntPtr hWnd, int nBar);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetScrollRange(IntPtr hWnd, int nBar, out int lpMinPos, out int lpMaxPos);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, Enums.SetWindowPosFlags uFlags);

		[DllImport("user32.dll")]
		public static extern IntPtr GetFocus();

		/// <summary>
		/// Win32 requires a 256-byte array, one entry per virtual key.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetKeyboardState(byte[] lpKeyState);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetKeyboardState(byte[] lpKeyState);

		/// <summary>
		/// Each DC obtained here must be handed back with ReleaseDC.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("user32.dll")]
		public static extern uint MapVirtualKey(uint uCode, Enums.MapVK uMapType);
	}

	/// <summary> The window handles SetWindowPos takes for a place in the z-order. </summary>
	public static class SpecialWindowHandles
	{
		public static readonly IntPtr TOP = new IntPtr(0);
		public static readonly IntPtr BOTTOM = new IntPtr(1);
		public static readonly IntPtr TOPMOST = new IntPtr(-1);
		public static readonly IntPtr NOTOPMOST = new IntPtr(-2);
	}
}

namespace WinApi.Enums
{
	public enum WindowMessages
	{
		WM_KEYDOWN = 0x0100,
		WM_HSCROLL = 0x0114,
		WM_VSCROLL = 0x0115,
		WM_MOUSEWHEEL = 0x020A,
	}

	public enum ScrollbarTypes
	{
		SB_HORZ = 0,
		SB_VERT = 1,
		SB_CTL = 2,
		SB_BOTH = 3,
	}

	/// <summary>
	/// Vertical and horizontal commands share codes, so LINEUP and LINELEFT are both 0; the scroll
	/// message decides the meaning.
	/// </summary>
	public enum ScrollbarCommands
	{
		SB_LINEUP = 0,
		SB_LINELEFT = 0,
		SB_LINEDOWN = 1,
		SB_LINERIGHT = 1,
		SB_PAGEUP = 2,
		SB_PAGELEFT = 2,
		SB_PAGEDOWN = 3,
		SB_PAGERIGHT = 3,
		SB_THUMBPOSITION = 4,
		SB_THUMBTRACK = 5,
		SB_TOP = 6,
		SB_LEFT = 6,
		SB_BOTTOM = 7,
		SB_RIGHT = 7,
		SB_ENDSCROLL = 8,
	}

	/// <summary>
	/// Flags combine, e.g. SWP_NOSIZE | SWP_NOMOVE changes only the z-order.
	/// </summary>
	[Flags]
	public enum SetWindowPosFlags : uint
	{
		SWP_NOSIZE = 0x0001,
		SWP_NOMOVE = 0x0002,
		SWP_NOZORDER = 0x0004,
		SWP_NOACTIVATE = 0x0010,
	}

	public enum MapVK : uint
	{
		VIRTUAL_KEY_TO_VSC = 0,
		VSC_TO_VIRTUAL_KEY = 1,
		VIRTUAL_KEY_TO_CHAR = 2,
		VSC_TO_VIRTUAL_KEY_EX = 3,
		VIRTUAL_KEY_TO_VSC_EX = 4,
	}
}

namespace WinApi.Types
{
	/// <summary>
	/// Sequential layout matches the Win32 RECT. Right and Bottom lie just past the rectangle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	/// <summary> What WM_NCCALCSIZE's lParam points to when its wParam is TRUE: the proposed new window rectangle first, then the old window and client rectangles. </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NCCALCSIZE_PARAMS
	{
		public RECT rect0;
		public RECT rect1;
		public RECT rect2;
		/// <summary>
		/// Pointer to the WINDOWPOS of the move in progress.
		/// </summary>
		public IntPtr lppos;
	}
}

namespace MisaZo.Win.Forms.Helpers
{
	/// <summary> Window messages the text boxes send or handle. </summary>
	public enum WM
	{
		/// <summary>
		/// Sent with wParam 0 to stop redrawing and 1 to resume it.
		/// </summary>
		SETREDRAW = 0x000B,
		PAINT = 0x000F,
		LBUTTONDBLCLK = 0x0203,
	}

	/// <summary> Virtual-key codes the text boxes send in WM_KEYDOWN. </summary>
	public enum VK
	{
		PRIOR = 0x21,
		NEXT = 0x22,
		LEFT = 0x25,
		UP = 0x26,
		RIGHT = 0x27,
		DOWN = 0x28,
	}

	/// <summary> Edit control messages. </summary>
	public enum EM
	{
		/// <summary>
		/// Rich edit messages; lParam points to a POINT holding the scroll position.
		/// </summary>
		GETSCROLLPOS = 0x04DD,
		SETSCROLLPOS = 0x04DE,
	}
}
