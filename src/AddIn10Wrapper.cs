/*
 * Implements the add-in host interface over the Management Studio shell services reached through
 * ServiceCache. CreateDocument opens a blank SQL script on the active window's connection and then
 * wraps whatever document is active afterwards. ConnectionString reports the active window's
 * connection. ShowInfo finds the editor control of the active window frame and shows the text over
 * it.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.SqlServer.Management.UI.ConnectionDlg;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using EnvDTE;
using System.Windows.Forms;
using EnvDTE80;

using SpindleSSMSAddInCore;

namespace SpindleSSMSAddIn10
{
  class AddIn10Wrapper : IAddInWrapper
  {
    private DTE2 _dte;
    private AddIn _addin;
    public AddIn10Wrapper(DTE2 dte, AddIn addin)
    {
      this._dte = dte;
      this._addin = addin;
    }

    public IDocumentWrapper CreateDocument()
    {
      IVsProject externalFilesProject;
      int hr = ServiceCache.VsExternalFilesManager.GetExternalFilesProject(out externalFilesProject);
      // ThrowExceptionForHR turns a failing HRESULT into an exception, so a failed lookup stops
      // before any script is created.
      Marshal.ThrowExceptionForHR(hr);
      string newFileTemplate;
      hr = externalFilesProject.GenerateUniqueItemName(VSITEMID_CONST.VSITEMID_ROOT, string.Empty, string.Empty, out newFileTemplate);
      Marshal.ThrowExceptionForHR(hr);
      IScriptFactory factory = ServiceCache.ScriptFactory;
      // The active window's connection info is copied before a connection object is built from it.
      // The new script then opens on that connection, within the active window's connection group.
      var info = factory.CurrentlyActiveWndConnectionInfo.UIConnectionInfo.Copy();
      var connection = UIConnectionInfoUtil.GetServerType(info).GetConnectionObject(info);
      factory.CreateNewBlankScript(ScriptType.Sql, factory.CurrentlyActiveWndConnectionInfo.UIConnectionGroupInfo, connection);
      return CurrentDocument();
    }

    /// <summary>
    /// Wraps the shell's ActiveDocument at the moment of the call; the wrapper holds that document,
    /// not the active one at later calls.
    /// </summary>
    public IDocumentWrapper CurrentDocument()
    {
      return new AddIn10DocumentWrapper(_dte.ActiveDocument);
    }

    public string ConnectionString
    {
      get {
        IScriptFactory factory = ServiceCache.ScriptFactory;
        UIConnectionInfo info = factory.CurrentlyActiveWndConnectionInfo.UIConnectionInfo;
        var connection = UIConnectionInfoUtil.GetServerType(info).GetConnectionObject(info);
        return connection.ConnectionString;
      }
    }

    public void ShowInfo(string text)
    {
      object windowFrame = null;
      // The window frame is taken from the shell's current selection context, that is, the active
      // frame.
      ServiceCache.VSMonitorSelection.GetCurrentElementValue(
          (uint)VSConstants.VSSELELEMID.SEID_WindowFrame, out windowFrame);
      IVsWindowFrame frame = (IVsWindowFrame)windowFrame;
      object view;
      frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out view);
      // The editor control is read by reflection from the non-public m_Editor field of the
      // document view. If that field is absent, GetField returns null and the GetValue call
      // throws.
      Control editor = (Control)view.GetType().GetField("m_Editor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view);
      new InfoShower().Show(editor, text);
    }

    public string AppName
    {
        get
        {
            return "SpindleSSMSAddIn10";
        }
    }
  }
}
