using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EasySense_Software
{
	/// <summary>
	/// Puts an enhanced metafile on the clipboard as CF_ENHMETAFILE, which Clipboard.SetImage
	/// cannot do. Returns false where the system clipboard does not take a metafile handle or
	/// the graphics library recorded nothing (libgdiplus keeps no metafile records); the caller
	/// then puts the picture on the clipboard as a bitmap.
	/// </summary>
	public static class ClipboardMetafileHelper
	{
		private const uint CF_ENHMETAFILE = 14;

		[DllImport("user32.dll")]
		private static extern bool OpenClipboard(IntPtr hWndNewOwner);
		[DllImport("user32.dll")]
		private static extern bool EmptyClipboard();
		[DllImport("user32.dll")]
		private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);
		[DllImport("user32.dll")]
		private static extern bool CloseClipboard();
		[DllImport("gdi32.dll")]
		private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr hNULL);
		[DllImport("gdi32.dll")]
		private static extern bool DeleteEnhMetaFile(IntPtr hemf);

		public static bool PutEnhMetafileOnClipboard(IntPtr hWnd, Metafile mf)
		{
			bool bResult = false;
			if (mf.Width == 0 || mf.Height == 0)
				return false;
			try
			{
				IntPtr hEMF = mf.GetHenhmetafile();
				if (hEMF != IntPtr.Zero)
				{
					IntPtr hEMF2 = CopyEnhMetaFile(hEMF, IntPtr.Zero);
					if (hEMF2 != IntPtr.Zero)
					{
						if (OpenClipboard(hWnd))
						{
							if (EmptyClipboard())
							{
								IntPtr hRes = SetClipboardData(CF_ENHMETAFILE, hEMF2);
								bResult = hRes == hEMF2;
							}
							CloseClipboard();
						}
						if (!bResult)
							DeleteEnhMetaFile(hEMF2);
					}
					DeleteEnhMetaFile(hEMF);
				}
			}
			catch (Exception)
			{
				// No Windows clipboard API here (EntryPointNotFound, DllNotFound) or no handle
				bResult = false;
			}
			return bResult;
		}
	}
}
