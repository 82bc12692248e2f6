/*
 * Provides printing types named like the desktop printing classes; only PrintDocument does work.
 * Print opens a printer device context through the Win32 wrappers and computes the page and margin
 * rectangles once. It then raises PrintPage once per page, with StartDoc and EndDoc around the
 * whole run and StartPage and EndPage around each call. The remaining classes only carry fields.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using Microsoft.Win32;


namespace JalreNex
{
    public delegate void MethodInvoker();
    public delegate void PrintPageEventHandler(object sender, PrintPageEventArgs e);
    public enum PrintRange
    {
        AllPages = 0,
        SomePages = 1,
        Selection = 2,
        CurrentPage = 3
    }

    public class PageSettings
    {
        public bool m_bLandscape;

        public PageSettings()
        {
            m_bLandscape = false;
        }

        public bool Landscape
        {
            get
            {
                return m_bLandscape;
            }
            set
            {
                m_bLandscape = value;
            }
        }

    }
    public class PrintPageEventArgs : System.EventArgs
    {
        public System.Drawing.Graphics Graphics;
        public bool HasMorePages;
        public System.Drawing.Rectangle MarginBounds;
        public System.Drawing.Rectangle PageBounds;
    }

    public class PrintDocument
    {
        public PageSettings DefaultPageSettings;
        private PrintPageEventHandler PrintPageEvent;
        public string DocumentName;
        /// <summary>
        /// Device mode passed to CreateDC; dmSize must hold the structure's marshalled size before
        /// the call.
        /// </summary>
        public Win32.DEVMODE _dm;
        private Rectangle m_rectPageBounds;
        private Rectangle m_rectMarginBounds;

        public event PrintPageEventHandler PrintPage
        {
            add
            {
                PrintPageEvent += value;
            }
            remove
            {
                PrintPageEvent -= value;
            }
        }

        public PrintDocument()
        {
            PrintPageEvent = null;
            DefaultPageSettings = new PageSettings();

            _dm = new Win32.DEVMODE();
            _dm.dmSize = (short)Marshal.SizeOf(_dm);
            _dm.dmFields = 0x0800 | 0x0001;
            _dm.dmOrientation = (short)1;
            _dm.dmColor = 2;
        }

        public void Print()
        {
            // With no PrintPage handler, or when the device context can't be created, Print
            // returns without starting a document.
            if (PrintPageEvent == null)
                return;

            IntPtr dc;
            // Opens the context with the "pcl.dll" driver on the "LPT1:" port, using _dm for the
            // device settings.
            dc = Win32.CreateDC("pcl.dll", "Ignored CE2.0 and later", "LPT1:", ref _dm);
            if (dc == IntPtr.Zero)
                return;


            // Setup page bounds
            m_rectPageBounds = new Rectangle(0, 0, Win32.GetDeviceCaps(dc, 8), Win32.GetDeviceCaps(dc, 10));

            // Setup margin bounds
            Size szMinMargins = new Size(Win32.GetDeviceCaps(dc, 88), Win32.GetDeviceCaps(dc, 90));
            Size szPageSizeMm = new Size(Win32.GetDeviceCaps(dc, 110), Win32.GetDeviceCaps(dc, 111));
            // Inflate with negative sizes shrinks each side, so width and height drop by twice the
            // margin, and the offset then shifts the rectangle back by the physical offset.
            // Example: size 2000 by 3000, margins 100 by 100 and offset 50 by 60 give (100, 100,
            // 1800, 2800), then (50, 40, 1800, 2800).
            m_rectMarginBounds = new Rectangle(0, 0, szPageSizeMm.Width, szPageSizeMm.Height);
            m_rectMarginBounds.Inflate(-szMinMargins.Width, -szMinMargins.Height);
            Point ptPhysicalOffset = new Point(Win32.GetDeviceCaps(dc, 112), Win32.GetDeviceCaps(dc, 113));
            m_rectMarginBounds.Offset(-ptPhysicalOffset.X, -ptPhysicalOffset.Y);

            Win32.DOCINFO docinfo = new Win32.DOCINFO();
            docinfo.cbSize = Marshal.SizeOf(typeof(Win32.DOCINFO));
            docinfo.lpszDocName = String.Format("EasySense Printout");
            docinfo.lpszOutput = String.Empty;
            docinfo.lpszDatatype = String.Empty;


            int result = Win32.StartDoc(dc, ref docinfo);
            PrintPageEventArgs pag = new PrintPageEventArgs();
            do
            {
                // A fresh Graphics is made from the device context for each page and disposed
                // after EndPage.
                Graphics gr = Graphics.FromHdc(dc);
                result = Win32.StartPage(dc);
                // HasMorePages is reset before every call, so a handler must set it true on each
                // page that is to be followed by another; every page gets the same bounds.
                pag.HasMorePages = false;
                pag.Graphics = gr;
                pag.PageBounds = m_rectPageBounds;
                pag.MarginBounds = m_rectMarginBounds;

                PrintPageEvent(this, pag);
                result = Win32.EndPage(dc);
                gr.Dispose();
            } while (pag.HasMorePages == true);
            result = Win32.EndDoc(dc);

            Win32.DeleteDC(dc);
        }
    }

    public class PageSetupDialog
    {
        public bool EnableMetric;
        public PrintDocument Document;
    }
    public class PrintPreviewDialog : System.Windows.Forms.Form
    {
        public PrintDocument Document;
    }

    public class PrinterSettings
    {
        public int ToPage;
        public int MaximumPage;
        public int FromPage;
        public PrintRange PrintRange;
    }



}
