using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EasySense_Software
{
	/// <summary>
	/// Puts an enhanced metafile on the clipboard as CF_ENHMETAFILE, which Clipboard.SetImage
	/// cannot do. Where the system clipboard does not take a metafile handle, the picture goes
	/// on the clipboard as a bitmap instead.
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
			// A copy for the bitmap route: GetHenhmetafile leaves mf unusable.
			System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(mf);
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

			if (!bResult)
			{
				Clipboard.SetImage(bmp);
				bResult = true;
			}
			return bResult;
		}
	}
}
