// Stand-in for SSMS 2008's own API assemblies, which exist only inside SSMS: the types and
// members that the add-in calls, filled by the SSMS stand-in in stubs/Ssms.
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.VisualStudio.Shell.Interop;
using MySqlConnector;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
  public static class ServiceCache
  {
    public static IServiceProvider ServiceProvider;
    public static object ExtensibilityModel;
    public static IScriptFactory ScriptFactory;
    public static IVsExternalFilesManager VsExternalFilesManager;
    public static IVsMonitorSelection VSMonitorSelection;
  }

  public static class VSITEMID_CONST
  {
    public const uint VSITEMID_ROOT = 0xFFFFFFFE;
  }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
  public interface IScriptFactory
  {
    CurrentlyActiveWndConnectionInfo CurrentlyActiveWndConnectionInfo { get; }
    object CreateNewBlankScript(ScriptType type, UIConnectionGroupInfo group, IDbConnection connection);
  }

  public class CurrentlyActiveWndConnectionInfo
  {
    public UIConnectionInfo UIConnectionInfo;
    public UIConnectionGroupInfo UIConnectionGroupInfo;
  }

  public enum ScriptType { Sql }

  public class SqlScriptEditorControl : TextBox { }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
  public interface IObjectExplorerService
  {
    void GetSelectedNodes(out int count, out INodeInformation[] nodes);
  }

  public interface INodeInformation : IServiceProvider
  {
    string UrnPath { get; }
    string Name { get; }
    UIConnectionInfo Connection { get; }
  }

  public interface IMenuHandler { }

  public interface IWinformsMenuHandler
  {
    ToolStripItem[] GetMenuItems();
  }

  public abstract class ToolsMenuItemBase
  {
    public string Text;
    public INodeInformation Parent;
    protected abstract void Invoke();
    public abstract object Clone();
  }

  public class HierarchyObject { }

  public class DefaultMenuHandler : IMenuHandler
  {
    private ArrayList menuItemsInOrder = new ArrayList();
    public IEnumerable Items => menuItemsInOrder;
  }
}

namespace Microsoft.SqlServer.Management.UI.ConnectionDlg
{
  public static class UIConnectionInfoUtil
  {
    public static ServerType GetServerType(UIConnectionInfo info) => new ServerType();
  }

  public class ServerType
  {
    /// <summary>
    /// Returns a MySqlConnector connection for any info, whereas SSMS returns a SQL Server
    /// SqlConnection for its database engine server type.
    /// </summary>
    public IDbConnection GetConnectionObject(UIConnectionInfo info) => new MySqlConnection(info.ConnectionString);
  }
}

namespace Microsoft.SqlServer.Management.Smo.RegSvrEnum
{
  public class UIConnectionInfo
  {
    public string ConnectionString;
    public UIConnectionInfo Copy() => (UIConnectionInfo)MemberwiseClone();
  }

  public class UIConnectionGroupInfo { }
}
