using System;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
  /// <summary>The entries of the SPINDLE item in a database node's context menu.</summary>
  public static class ToolStripMenuItemsFactory
  {
    public static ToolStripItem[] GetMenuItems(EventHandler scriptTo, EventHandler deployFrom, EventHandler register)
    {
      return new ToolStripItem[]
      {
        new ToolStripMenuItem("Script Database To...", null, scriptTo),
        new ToolStripMenuItem("Deploy Database From...", null, deployFrom),
        new ToolStripMenuItem("Register SPINDLE...", null, register)
      };
    }
  }
}
