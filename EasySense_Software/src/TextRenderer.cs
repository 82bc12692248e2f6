/*
 * Draws one line of text that does not wrap, using GDI+ and a solid colour. Only three
 * TextFormatFlags (VerticalCenter, HorizontalCenter and Right) are mapped onto the StringFormat;
 * every other flag is ignored.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace EasySense_Software
{
  //Replacement classes
  public sealed class TextRenderer
  {
    public static void DrawText(Graphics g, string str, Font font, Rectangle rectBounds, Color colorText, TextFormatFlags tff)
    {
      using (Brush brText = new SolidBrush(colorText))
      {
        using (StringFormat sfText = new StringFormat(StringFormatFlags.NoWrap))
        {
          if ((tff & TextFormatFlags.VerticalCenter) != 0)
            sfText.LineAlignment = StringAlignment.Center;

          // HorizontalCenter takes priority when both it and Right are set. With neither set, the
          // alignment stays at the StringFormat default (near).
          if ((tff & TextFormatFlags.HorizontalCenter) != 0)
            sfText.Alignment = StringAlignment.Center;
          else if ((tff & TextFormatFlags.Right) != 0)
            sfText.Alignment = StringAlignment.Far;

          g.DrawString(str, font, brText, rectBounds, sfText);
        }
      }
    }
  }
}
