using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;

namespace EasySense_Software
{
	/// <summary>
	/// The pictures of the pictogram mode. Pictograms.txt names the picture of each sensor, one
	/// "sensor ID,picture file" per line (lines starting with ';' are comments); a picture file is
	/// looked for in the user's pictogram folder first, then in the supplied one. Sensor ID 0 is
	/// the picture for a sensor that has none of its own.
	/// </summary>
	public static class PictogramObjects
	{
		public static string LocalImagesDirectory;
		public static string MiroriaImagesDirectory;
		public static readonly string[] FileFilters = { "*.png", "*.jpg", "*.jpeg", "*.bmp", "*.gif" };
		public static int IconSize = 64;

		private static Hashtable m_htSensorImages = new Hashtable();

		public static void LoadPictogramIcons(string strFile)
		{
			m_htSensorImages.Clear();
			if (!File.Exists(strFile))
				return;

			using (StreamReader sr = new StreamReader(strFile))
			{
				string strLine;
				while ((strLine = sr.ReadLine()) != null)
				{
					strLine = strLine.Trim();
					if (strLine.Length == 0 || strLine.StartsWith(";"))
						continue;

					int nComma = strLine.IndexOf(',');
					int nId;
					if (nComma < 0 || !int.TryParse(strLine.Substring(0, nComma).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nId))
						continue;
					m_htSensorImages[nId] = strLine.Substring(nComma + 1).Trim();
				}
			}
		}

		/// <summary>Full path of a picture file, or null when neither folder holds it.</summary>
		private static string FindImageFile(string strFile)
		{
			if (string.IsNullOrEmpty(strFile))
				return null;
			if (Path.IsPathRooted(strFile))
				return File.Exists(strFile) ? strFile : null;

			foreach (string strDir in new string[] { LocalImagesDirectory, MiroriaImagesDirectory })
			{
				if (strDir == null)
					continue;
				string strPath = Path.Combine(strDir, strFile);
				if (File.Exists(strPath))
					return strPath;
			}
			return null;
		}

		/// <summary>The picture in a file; a blank square of IconSize when it cannot be found.</summary>
		public static Image GetSensorImage(string strFile)
		{
			string strPath = FindImageFile(strFile);
			if (strPath == null)
				return new Bitmap(IconSize, IconSize);

			// Copied, so the file is not kept open.
			using (Image img = Image.FromFile(strPath))
				return new Bitmap(img);
		}

		public static Image GetSensorImage(int nSensorId)
		{
			string strFile = null;
			return GetSensorImage(nSensorId, ref strFile);
		}

		/// <summary>The picture of a sensor; strFile is set to the picture's file name.</summary>
		public static Image GetSensorImage(int nSensorId, ref string strFile)
		{
			string strName = m_htSensorImages[nSensorId] as string;
			if (strName == null)
				strName = m_htSensorImages[0] as string;
			strFile = strName == null ? "" : strName;
			return GetSensorImage(strFile);
		}

		/// <summary>The picture files of the user's pictogram folder.</summary>
		public static bool GetFileListing(out string[] astrFiles)
		{
			astrFiles = null;
			if (LocalImagesDirectory == null || !Directory.Exists(LocalImagesDirectory))
				return false;

			ArrayList al = new ArrayList();
			foreach (string strFilter in FileFilters)
				al.AddRange(Directory.GetFiles(LocalImagesDirectory, strFilter));
			astrFiles = (string[])al.ToArray(typeof(string));
			return true;
		}

		/// <summary>
		/// Scales an image to fit nWidth by nHeight, keeping its proportions, centred on a
		/// transparent image of that size.
		/// </summary>
		public static void CreateThumbnail(Image img, int nWidth, int nHeight, ref Image imgThumbnail)
		{
			if (nWidth < 1) nWidth = 1;
			if (nHeight < 1) nHeight = 1;
			Bitmap bmp = new Bitmap(nWidth, nHeight);
			if (img != null && img.Width > 0 && img.Height > 0)
			{
				float fScale = Math.Min((float)nWidth / img.Width, (float)nHeight / img.Height);
				int w = Math.Max(1, (int)(img.Width * fScale));
				int h = Math.Max(1, (int)(img.Height * fScale));
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.DrawImage(img, (nWidth - w) / 2, (nHeight - h) / 2, w, h);
				}
			}
			imgThumbnail = bmp;
		}
	}
}
