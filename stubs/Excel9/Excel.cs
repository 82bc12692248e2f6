// Stand-in for MIRORIA.Excel9.Interop, the interop assembly through which the program drives
// Excel (a host program that is not here). It keeps the cells the program writes into each sheet
// and, after every write, saves the workbook as text: one file per sheet, one line per row, cells
// separated by tabs (invariant culture), in the folder named by the environment variable
// EXCEL_STANDIN_DIR, else <temp>/excel-standin, as Book<n>-Sheet<m>.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MIRORIA.Excel9.Interop
{
    public enum XlWBATemplate
    {
        xlWBATChart = -4109,
        xlWBATExcel4IntlMacroSheet = 4,
        xlWBATExcel4MacroSheet = 3,
        xlWBATWorksheet = -4167
    }

    public interface Application
    {
        bool Visible { get; set; }
        Workbooks Workbooks { get; }
    }

    public class ApplicationClass : Application
    {
        readonly Workbooks m_wbs = new Workbooks();

        public bool Visible { get; set; }

        public Workbooks Workbooks
        {
            get { return m_wbs; }
        }
    }

    public class Workbooks
    {
        static int s_nBooks;

        /// <summary>
        /// The template argument is ignored, so every workbook acts as one made from the worksheet
        /// template, whereas Excel builds a chart or macro sheet for those template values.
        /// </summary>
        public _Workbook Add(object template)
        {
            s_nBooks++;
            return new _Workbook(s_nBooks);
        }
    }

    public class _Workbook
    {
        readonly Sheets m_sheets;

        internal _Workbook(int nBook)
        {
            m_sheets = new Sheets(nBook);
        }

        public Sheets Worksheets
        {
            get { return m_sheets; }
        }
    }

    public class Sheets
    {
        readonly int m_nBook;
        readonly Dictionary<int, _Worksheet> m_sheets = new Dictionary<int, _Worksheet>();

        internal Sheets(int nBook)
        {
            m_nBook = nBook;
        }

        // Sheets are numbered from 1, as in Excel; a new workbook from the worksheet template
        // holds one sheet, and asking for another adds it.
        public object this[object index]
        {
            get
            {
                // An index past the sheets that exist creates a sheet here, where Excel's Sheets
                // collection reports an error.
                int n = Convert.ToInt32(index, CultureInfo.InvariantCulture);
                _Worksheet sh;
                if (!m_sheets.TryGetValue(n, out sh))
                {
                    sh = new _Worksheet(m_nBook, n);
                    m_sheets[n] = sh;
                }
                return sh;
            }
        }
    }

    public class _Worksheet
    {
        readonly string m_strFile;
        readonly SortedDictionary<int, SortedDictionary<int, object>> m_cells = new SortedDictionary<int, SortedDictionary<int, object>>();

        internal _Worksheet(int nBook, int nSheet)
        {
            string strDir = Environment.GetEnvironmentVariable("EXCEL_STANDIN_DIR");
            if (string.IsNullOrEmpty(strDir))
                strDir = Path.Combine(Path.GetTempPath(), "excel-standin");
            Directory.CreateDirectory(strDir);
            m_strFile = Path.Combine(strDir, string.Format(CultureInfo.InvariantCulture, "Book{0}-Sheet{1}.txt", nBook, nSheet));
        }

        public Range get_Range(object cell1, object cell2)
        {
            int r1, c1, r2, c2;
            ParseCell((string)cell1, out r1, out c1);
            ParseCell(cell2 == null ? (string)cell1 : (string)cell2, out r2, out c2);
            return new Range(this, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
        }

        // "C4" gives row 3, column 2 (both from 0).
        static void ParseCell(string strCell, out int nRow, out int nCol)
        {
            int i = 0;
            nCol = 0;
            while (i < strCell.Length && char.IsLetter(strCell[i]))
            {
                nCol = nCol * 26 + (char.ToUpperInvariant(strCell[i]) - 'A' + 1);
                i++;
            }
            nCol--;
            nRow = int.Parse(strCell.Substring(i), CultureInfo.InvariantCulture) - 1;
        }

        internal object GetCell(int nRow, int nCol)
        {
            SortedDictionary<int, object> row;
            object o;
            if (m_cells.TryGetValue(nRow, out row) && row.TryGetValue(nCol, out o))
                return o;
            return null;
        }

        internal void SetCell(int nRow, int nCol, object value)
        {
            SortedDictionary<int, object> row;
            if (!m_cells.TryGetValue(nRow, out row))
            {
                row = new SortedDictionary<int, object>();
                m_cells[nRow] = row;
            }
            row[nCol] = value;
        }

        internal void Save()
        {
            int nLastRow = -1, nLastCol = -1;
            foreach (KeyValuePair<int, SortedDictionary<int, object>> row in m_cells)
            {
                nLastRow = Math.Max(nLastRow, row.Key);
                foreach (int nCol in row.Value.Keys)
                    nLastCol = Math.Max(nLastCol, nCol);
            }
            StringBuilder sb = new StringBuilder();
            for (int r = 0; r <= nLastRow; r++)
            {
                for (int c = 0; c <= nLastCol; c++)
                {
                    if (c > 0)
                        sb.Append('\t');
                    object o = GetCell(r, c);
                    if (o != null)
                        sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
                }
                sb.Append('\n');
            }
            File.WriteAllText(m_strFile, sb.ToString());
        }
    }

    public class Range
    {
        readonly _Worksheet m_sh;
        readonly int m_nRow1, m_nCol1, m_nRow2, m_nCol2;

        internal Range(_Worksheet sh, int nRow1, int nCol1, int nRow2, int nCol2)
        {
            m_sh = sh;
            m_nRow1 = nRow1;
            m_nCol1 = nCol1;
            m_nRow2 = nRow2;
            m_nCol2 = nCol2;
        }

        // A two-dimensional array fills the range from its top left cell; cells of the array
        // outside the range are not written. A single value goes into every cell of the range.
        public object Value2
        {
            get
            {
                // Reading always gives a zero-based array, even for one cell, whereas Excel gives
                // a one-based array, or a lone value for a single cell.
                object[,] a = new object[m_nRow2 - m_nRow1 + 1, m_nCol2 - m_nCol1 + 1];
                for (int r = m_nRow1; r <= m_nRow2; r++)
                    for (int c = m_nCol1; c <= m_nCol2; c++)
                        a[r - m_nRow1, c - m_nCol1] = m_sh.GetCell(r, c);
                return a;
            }
            set
            {
                object[,] a = value as object[,];
                for (int r = m_nRow1; r <= m_nRow2; r++)
                {
                    for (int c = m_nCol1; c <= m_nCol2; c++)
                    {
                        // Cells of the range beyond a smaller array keep their old contents here,
                        // where Excel writes #N/A into them.
                        if (a == null)
                            m_sh.SetCell(r, c, value);
                        else if (r - m_nRow1 < a.GetLength(0) && c - m_nCol1 < a.GetLength(1))
                            m_sh.SetCell(r, c, a[r - m_nRow1, c - m_nCol1]);
                    }
                }
                m_sh.Save();
            }
        }
    }
}
