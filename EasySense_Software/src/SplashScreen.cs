using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace EasySense_Software
{
	/// <summary>
	/// The start-up picture with the version lines written on it. It runs on a thread of its own,
	/// so it stays on screen while the main window is built, until CloseForm.
	/// </summary>
	public class SplashScreen : Form
	{
		private static SplashScreen m_form;
		private static Thread m_thread;
		private static readonly ManualResetEvent m_evShown = new ManualResetEvent(false);

		private readonly string[] m_astrLines;

		private SplashScreen(string strPicture, string[] astrLines)
		{
			m_astrLines = astrLines;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			BackColor = Color.White;

			if (File.Exists(strPicture))
			{
				using (Image img = Image.FromFile(strPicture))
					BackgroundImage = new Bitmap(img);
				ClientSize = BackgroundImage.Size;
			}
			else
			{
				ClientSize = new Size(400, 250);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The lines go at the bottom left, one under the other.
			float y = ClientSize.Height - (m_astrLines.Length + 1) * Font.Height;
			foreach (string str in m_astrLines)
			{
				e.Graphics.DrawString(str, Font, Brushes.Black, 10, y);
				y += Font.Height;
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			m_evShown.Set();
		}

		public static void ShowSplashScreen(string strPicture, string[] astrLines)
		{
			if (m_thread != null)
				return;

			m_evShown.Reset();
			// Mono keeps one marshalling control for the program's BackgroundWorker and
			// SynchronizationContext posts, made on the thread that makes the first control:
			// made here on the program's thread, or the posts go to the ended splash thread.
			new Control().Dispose();
			m_thread = new Thread(delegate ()
			{
				m_form = new SplashScreen(strPicture, astrLines);
				Application.Run(m_form);
			});
			m_thread.IsBackground = true;
			m_thread.SetApartmentState(ApartmentState.STA);
			m_thread.Start();
			m_evShown.WaitOne(5000, false);
		}

		public static void CloseForm()
		{
			if (m_form == null)
				return;

			SplashScreen form = m_form;
			m_form = null;
			try
			{
				form.Invoke(new MethodInvoker(form.Close));
			}
			catch (InvalidOperationException)
			{
				// the form went before it was closed
			}
			m_thread.Join(5000);
			m_thread = null;
		}
	}
}
