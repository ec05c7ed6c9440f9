using System.Drawing;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
  /// <summary>Shows a short message over an editor control for a few seconds.</summary>
  public class InfoShower
  {
    private readonly ToolTip _tip = new ToolTip();

    public void Show(Control control, string text)
    {
      _tip.Show(text, control, new Point(10, 10), 3000);
    }
  }
}
