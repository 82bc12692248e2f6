/*
 * Holds an ordered list of Windows Forms ColumnHeader objects in an ArrayList. Add builds each
 * header from its text, width and alignment, and the indexer and Count give read and write access
 * by position.
 */
using System.Collections;
using System.Windows.Forms;

namespace EasySense_Software
{
  public class ColumnHeaderCollection
  {
    private ArrayList m_alData;
    public ColumnHeaderCollection()
    {
      m_alData = new ArrayList();
    }
    public void Clear()
    {
      m_alData.Clear();
    }
    public void Add(string strText, int nWidth, HorizontalAlignment nHAlign)
    {
      ColumnHeader ch = new ColumnHeader();
      ch.Text = strText;
      ch.Width = nWidth;
      ch.TextAlign = nHAlign;
      m_alData.Add(ch);
    }
    public ColumnHeader this[int nIndex]
    {
      get
      {
        // An index outside 0..Count-1 throws from the ArrayList.
        return (ColumnHeader)m_alData[nIndex];
      }
      set
      {
        m_alData[nIndex] = value;
      }
    }
    public int Count
    {
      get
      {
        return m_alData.Count;
      }
    }
  }
}
