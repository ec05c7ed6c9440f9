// Stand-in for SQL Server Management Studio 2008, the host that loads the add-in; Com stands in
// for the COM objects of its shell (EnvDTE, CommandBars, Shell.Interop).
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;
using MySqlConnector;
using SpindleSSMSAddIn10;

namespace Ssms
{
  public class SsmsForm : Form, IServiceProvider, IObjectExplorerService, IScriptFactory
  {
    private readonly TabControl _queries = new TabControl { Dock = DockStyle.Fill };
    private readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>();
    private Array _custom = new object[0];

    public Connect Connect { get; } = new Connect();

    private TreeView Tree { get; } = new TreeView { Dock = DockStyle.Left, Width = 200 };

    private TextBox Editor => (TextBox)_queries.SelectedTab.Controls[0];

    private string NextQueryName => "SQLQuery" + (_queries.TabCount + 1) + ".sql";

    [STAThread]
    static void Main()
    {
      Application.Run(new SsmsForm());
    }

    public SsmsForm()
    {
      Text = "SSMS stand-in";
      Size = new Size(900, 600);
      var connectionStrings = System.Configuration.ConfigurationManager.ConnectionStrings;
      string server = connectionStrings["Server"].ConnectionString;
      var serverNode = new Node("Server", "localhost", server, new DefaultMenuHandler());
      var databaseMenu = new DefaultMenuHandler();
      using (var connection = new MySqlConnection(server))
      {
        connection.Open();
        var reader = new MySqlCommand("SHOW DATABASES", connection).ExecuteReader();
        while (reader.Read())
          serverNode.Nodes.Add(new Node("Server/Database", reader.GetString(0), server, databaseMenu));
      }
      Tree.Nodes.Add(serverNode);
      serverNode.Expand();
      Tree.NodeMouseClick += (sender, e) =>
      {
        if (e.Button == MouseButtons.Right)
          RightClick(e.Node).Show(Tree, e.Location);
      };
      Controls.AddRange(new Control[] { _queries, Tree, new ToolStrip { Name = "SQL Editor" } });
      CreateNewBlankScript(ScriptType.Sql, null, new MySqlConnection(connectionStrings["Query"].ConnectionString));

      // Every member of a bar fetched here returns the name it was fetched by, so the bar's Name
      // is right but its other members are not, unlike real CommandBar objects.
      var bars = Com.Make<CommandBars>((m, a) => Com.Make<CommandBar>((m2, a2) => a[0]));
      var commands = Com.Make<Commands2>((m, a) => m == "Item" ? _commands[(string)a[0]] : AddCommand((AddIn)a[0], (string)a[1], (string)a[2], (string)a[3]));
      var window = Com.Make<Window>((m, a) => Handle);
      // Any DTE2 member other than Commands, CommandBars and MainWindow returns the active editor
      // as a Document, whereas DTE2 gives each member its own value.
      ServiceCache.ExtensibilityModel = Com.Make<DTE2>((m, a) => m == "get_Commands" ? commands : m == "get_CommandBars" ? bars : m == "get_MainWindow" ? window : ActiveDocument());
      var project = Com.Make<IVsProject>((m, a) => { a[3] = NextQueryName; return 0; });
      ServiceCache.VsExternalFilesManager = Com.Make<IVsExternalFilesManager>((m, a) => { a[0] = project; return 0; });
      var frame = Com.Make<IVsWindowFrame>((m, a) => { a[1] = new DocView(Editor); return 0; });
      ServiceCache.VSMonitorSelection = Com.Make<IVsMonitorSelection>((m, a) => { a[1] = frame; return 0; });
      ServiceCache.ScriptFactory = this;
      ServiceCache.ServiceProvider = this;
      Connect.OnConnection(ServiceCache.ExtensibilityModel, ext_ConnectMode.ext_cm_Startup, Com.Make<AddIn>((m, a) => "SpindleSSMSAddIn10.Connect"), ref _custom);
      Connect.OnStartupComplete(ref _custom);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      Connect.OnBeginShutdown(ref _custom);
      Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref _custom);
      base.OnFormClosed(e);
    }

    public ContextMenuStrip RightClick(TreeNode node)
    {
      Tree.SelectedNode = node;
      var menu = new ContextMenuStrip();
      foreach (ToolsMenuItemBase item in ((DefaultMenuHandler)((INodeInformation)node).GetService(typeof(IMenuHandler))).Items)
      {
        var entry = new ToolStripMenuItem(item.Text);
        if (item is IWinformsMenuHandler handler)
          entry.DropDownItems.AddRange(handler.GetMenuItems());
        menu.Items.Add(entry);
      }
      return menu;
    }

    /// <summary>
    /// Serves only the Object Explorer service and returns null for every other type, whereas
    /// SSMS's service provider offers many services.
    /// </summary>
    object IServiceProvider.GetService(Type serviceType) => serviceType == typeof(IObjectExplorerService) ? this : null;

    public void GetSelectedNodes(out int count, out INodeInformation[] nodes)
    {
      nodes = Tree.SelectedNode == null ? new INodeInformation[0] : new[] { (INodeInformation)Tree.SelectedNode };
      count = nodes.Length;
    }

    public CurrentlyActiveWndConnectionInfo CurrentlyActiveWndConnectionInfo =>
      new CurrentlyActiveWndConnectionInfo { UIConnectionInfo = (UIConnectionInfo)Editor.Tag, UIConnectionGroupInfo = new UIConnectionGroupInfo() };

    public object CreateNewBlankScript(ScriptType type, UIConnectionGroupInfo group, IDbConnection connection)
    {
      var editor = new SqlScriptEditorControl { Multiline = true, Dock = DockStyle.Fill, Tag = new UIConnectionInfo { ConnectionString = connection.ConnectionString } };
      var tab = new TabPage(NextQueryName);
      tab.Controls.Add(editor);
      _queries.TabPages.Add(tab);
      _queries.SelectedTab = tab;
      return editor;
    }

    private Command AddCommand(AddIn addIn, string name, string buttonText, string toolTip)
    {
      string fullName = addIn.ProgID + "." + name;
      return _commands[fullName] = Com.Make<Command>((m, a) =>
      {
        // Any call on the command other than Delete adds a toolbar button, whereas EnvDTE's
        // Command has distinct members.
        if (m == "Delete")
          return _commands.Remove(fullName);
        var button = new ToolStripButton(buttonText) { ToolTipText = toolTip };
        button.Click += (sender, e) =>
        {
          vsCommandStatus status = 0;
          object variant = null;
          bool handled = false;
          Connect.QueryStatus(fullName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref variant);
          if (status.HasFlag(vsCommandStatus.vsCommandStatusEnabled))
            Connect.Exec(fullName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variant, ref variant, ref handled);
        };
        ((ToolStrip)Controls[((CommandBar)a[0]).Name]).Items.Insert((int)a[1] - 1, button);
        return null;
      });
    }

    private Document ActiveDocument()
    {
      var box = Editor;
      var selection = Com.Make<TextSelection>((m, a) =>
      {
        switch (m)
        {
          case "get_Text":
            return box.SelectedText;
          case "Insert":
            return box.SelectedText = (string)a[0];
          case "get_ActivePoint":
            return Point<VirtualPoint>(box, box.SelectionStart + box.SelectionLength);
          case "MoveToPoint":
            box.Select(((TextPoint)a[0]).AbsoluteCharOffset - 1, 0);
            return null;
          // Any member not matched above falls through to here, unlike EnvDTE's TextSelection,
          // whose other members each do their own work.
          default:
            // WordRight, extending the selection to the next word's start
            int end = box.SelectionStart;
            while (end < box.TextLength && IsWordChar(box.Text[end])) end++;
            while (end < box.TextLength && char.IsWhiteSpace(box.Text[end])) end++;
            box.Select(box.SelectionStart, end - box.SelectionStart);
            return null;
        }
      });
      return Com.Make<Document>((m, a) => selection);
    }

    private static T Point<T>(TextBox box, int offset) => Com.Make<T>((m, a) =>
    {
      if (m == "CreateEditPoint")
        return Point<EditPoint>(box, offset);
      // Returns only the one character at the point, whatever count or end point is passed,
      // whereas EnvDTE's GetText returns the text up to that count or point.
      if (m == "GetText")
        return (box.Text + " ").Substring(offset, 1);
      offset += m == "CharRight" ? 1 : 0;
      while (m == "WordLeft" && offset > 0 && char.IsWhiteSpace(box.Text[offset - 1])) offset--;
      while (m == "WordLeft" && offset > 0 && IsWordChar(box.Text[offset - 1])) offset--;
      return offset + 1;
    });

    private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
  }

  class Node : TreeNode, INodeInformation
  {
    private readonly DefaultMenuHandler _menu;

    public Node(string urnPath, string name, string connectionString, DefaultMenuHandler menu) : base(name)
    {
      UrnPath = urnPath;
      Name = name;
      Connection = new UIConnectionInfo { ConnectionString = connectionString };
      _menu = menu;
    }

    public string UrnPath { get; }
    public UIConnectionInfo Connection { get; }

    public object GetService(Type serviceType) => serviceType == typeof(IMenuHandler) ? _menu : null;
  }

  class DocView
  {
    private Control m_Editor;

    public DocView(Control editor)
    {
      m_Editor = editor;
    }
  }

  class Com : RealProxy
  {
    private readonly Func<string, object[], object> _answer;

    private Com(Type type, Func<string, object[], object> answer) : base(type)
    {
      _answer = answer;
    }

    public static T Make<T>(Func<string, object[], object> answer) => (T)new Com(typeof(T), answer).GetTransparentProxy();

    public override IMessage Invoke(IMessage msg)
    {
      var call = (IMethodCallMessage)msg;
      object[] args = call.Args;
      try
      {
        object result = _answer(call.MethodName, args);
        if (((MethodInfo)call.MethodBase).ReturnType == typeof(void))
          result = null;
        return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
      }
      catch (Exception ex)
      {
        return new ReturnMessage(ex, call);
      }
    }
  }
}
