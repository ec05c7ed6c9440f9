/*
 * Hooks the add-in into the Management Studio shell. OnConnection builds the host wrapper and
 * initialises settings under a Spindle folder in common application data. It then subscribes to
 * Object Explorer's tree selection by reflection and registers one named command and toolbar
 * button per entry in SpindleCommandsFactory.Commands. Each selection of a database node injects,
 * or retargets, a single SpindleMenuItem in that node's context menu. Exec and QueryStatus match
 * command names against the same command list. OnDisconnection detaches the selection handler
 * through the stored event, target and delegate.
 */
using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.SqlServer.Management.UI.ConnectionDlg;
using System.Data;
using Microsoft.VisualStudio.CommandBars;
using System.Diagnostics;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using System.Collections;

using SpindleSSMSAddInCore;


namespace SpindleSSMSAddIn10
{
  [ComVisible(true)]
  [Guid("18162D7A-1233-4CD9-BB31-9C5D33BCFA71")]
  public class Connect : IDTExtensibility2, IDTCommandTarget, IWin32Window
  {

    #region Implementation of IDTExtensibility2 Members

    private HierarchyObject _dbMenu;

    public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
    {
      try
      {
        _addInInstance = (AddIn)addInInst;
        // Without a service provider nothing is set up, so _applicationObject and _addinwrapper
        // stay null.
        if (ServiceCache.ServiceProvider == null)
        {
          return;
        }
          this._applicationObject = (DTE2)ServiceCache.ExtensibilityModel;
          this._addinwrapper = new AddIn10Wrapper(this._applicationObject, this._addInInstance);
          // Settings live in the folder Spindle under common application data, in a subfolder
          // named by the wrapper's AppName.
          AddinSettings.Init(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Spindle" ), _addinwrapper.AppName ));
          IObjectExplorerService oe = (IObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));
          if (oe == null)
          {
            return;
          }
          // Tree is a non-public property read by reflection. If the service, the property or its
          // value is missing, setup returns early, so neither the selection handler nor the
          // commands are created.
          var treeProperty = oe.GetType().GetProperty("Tree", BindingFlags.NonPublic | BindingFlags.Instance);
          if (treeProperty == null)
          {
            return;
          }
          TreeView tree = (TreeView)treeProperty.GetValue(oe, null);
          if (tree == null)
          {
            return;
          }
          ei = typeof(TreeView).GetEvent("AfterSelect");
          // The target, event and delegate are kept so OnDisconnection can remove this exact
          // handler. The handler ignores its arguments and re-reads the selection from the
          // service.
          ei.AddEventHandler(objectExplorerContext = tree, del = new TreeViewEventHandler((sender, e) => CreateMenuHandler()));
          CreateSingleScripterMenuItem();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message + ex.StackTrace);
      }
    }

    private static void CreateMenuHandler()
    {
      IObjectExplorerService oe = (IObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));

      INodeInformation[] selectedNodes;
      int count;
      oe.GetSelectedNodes(out count, out selectedNodes);
      // Only the first selected node is considered, and only a node whose UrnPath is exactly
      // "Server/Database" changes the menu.
      INodeInformation node = count > 0 ? selectedNodes[0] : null;

      if (node == null || node.UrnPath != "Server/Database")
        return;
      try
      {
        var item = new SpindleMenuItem();
        var menuHandler = node.GetService(typeof(IMenuHandler));

        // The default menu handler keeps its items in the non-public menuItemsInOrder ArrayList of
        // DefaultMenuHandler, which is read by reflection and changed in place.
        Assembly assembly = Assembly.Load("ObjectExplorer");
        Type handlerType = assembly.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.DefaultMenuHandler");
        FieldInfo menuField = handlerType.GetField("menuItemsInOrder", BindingFlags.Instance | BindingFlags.NonPublic);

        var menuItems = (ArrayList)menuField.GetValue(menuHandler);

        // At most one SpindleMenuItem is added per item list. Later selections reuse it and only
        // move its Parent to the newly selected database node, so its actions use that database's
        // name and connection.
        var existingItem = menuItems.ToArray().OfType<SpindleMenuItem>().FirstOrDefault();
        if (existingItem == null)
        {
          existingItem = item;
          menuItems.Add(item);
        }

        existingItem.Parent = node;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    private Delegate del;
    private EventInfo ei;
    private object objectExplorerContext;

    public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
    {
      _dbMenu = null;
      // ei is set only once the tree was found, so this check covers an OnConnection that returned
      // early.
      if (ei != null)
        ei.RemoveEventHandler(objectExplorerContext, del);
      ei = null;
      objectExplorerContext = null;
      del = null;
    }

    public void OnAddInsUpdate(ref Array custom)
    {
    }

    public void OnStartupComplete(ref Array custom)
    {
    }

    public void OnBeginShutdown(ref Array custom)
    {
    }

    #endregion

    #region Implementation of IDTCommandTarget


    public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
    {
      Handled = false;
      // Only the default execution option runs a command. A match needs the full name
      // "SpindleSSMSAddIn10.Connect." followed by the command's Name.
      if (ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
      {
          foreach (var cmd in SpindleCommandsFactory.Commands)
          {
              if (CmdName == "SpindleSSMSAddIn10.Connect." + cmd.Name)
              {
                  try
                  {
                      cmd.Exec(_addinwrapper);
                  }
                  catch ( Exception ex ) {
                      MessageBox.Show(ex.Message + ex.StackTrace);
                  }
                  // Handled is set even when the command threw, after its error has been shown.
                  Handled = true;
                  return;
              }
          }
      }
    }

    public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
    {
      // Only queries that want no text are answered. Matching commands are reported as supported
      // and enabled, and StatusOption is left unchanged for all others.
      if (NeededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
      {
        foreach (var cmd in SpindleCommandsFactory.Commands)
        {
            if (CmdName == "SpindleSSMSAddIn10.Connect." + cmd.Name)
                  {
                      StatusOption = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
                      return;
                  }
              }
          }
    }

    private void CreateSingleScripterMenuItem()
    {
      try
      {
        Commands2 commands = (Commands2)_applicationObject.Commands;
        object[] contextGUIDS = new object[] { };

        foreach (var cmd in SpindleCommandsFactory.Commands)
        {
          CommandBar commandBar = ((CommandBars)_applicationObject.CommandBars)[cmd.CommandBar];
          Command command = null;
          try
          {
            // Item throws when no such command exists, so the exception is swallowed and command
            // stays null. An existing command is deleted so each start registers it afresh.
            command = commands.Item(_addInInstance.ProgID + "." + cmd.Name, -1);
          }
          catch (Exception)
          {
          }
          if (command != null) command.Delete();
          command = commands.AddNamedCommand2(_addInInstance, cmd.Name, cmd.ButtonText,
            cmd.ToolTip, true, 59, ref contextGUIDS, (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
            (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);

          // Position 1 places the button first on the command bar named by cmd.CommandBar.
          command.AddControl(commandBar, 1);
        }
      }
      catch (ArgumentException ex)
      {
        MessageBox.Show("ArgumentException " + ex.Message + ex.StackTrace);
      }
    }
    #endregion

    #region Implementation of Win32Window

    public IntPtr Handle
    {
      // Returns the shell's main window handle, letting this object serve as an owner window.
      get { return _applicationObject.MainWindow.HWnd; }
    }

    #endregion
    #region Privates

    private EnvDTE80.DTE2 _applicationObject;
    private EnvDTE.AddIn _addInInstance;
    private IAddInWrapper _addinwrapper;

    private System.Text.RegularExpressions.Regex _dbRegex = new System.Text.RegularExpressions.Regex(@"^Server\[[^\]]*\]/Database\[[^\]]*\]$");
    #endregion
  }

  /// <summary>
  /// Parent is assigned by CreateMenuHandler, and each action reads the database name and
  /// connection string from it. Clone returns a fresh item with no Parent set.
  /// </summary>
  class SpindleMenuItem : ToolsMenuItemBase, IWinformsMenuHandler
  {
      public SpindleMenuItem()
      {
          Text = "SPINDLE Scripting Tools";
      }
      protected override void Invoke()
      {
      }

      public override object Clone()
      {
          return new SpindleMenuItem();
      }

      public System.Windows.Forms.ToolStripItem[] GetMenuItems()
      {
          // The three handlers are passed to the factory in this order: script, deploy, register.
          return ToolStripMenuItemsFactory.GetMenuItems(ScriptDatabaseTo, DeployDatabaseFrom, RegisterSpindle);
      }

      private void ScriptDatabaseTo(object sender, EventArgs e)
      {
          string dbName = base.Parent.Name;
          string connectionString = base.Parent.Connection.ConnectionString;

          var scriptDbDlg = new ScriptForm(dbName, connectionString);
          // The dialog is modal, so disposal happens only after the user closes it.
          scriptDbDlg.ShowDialog();
          scriptDbDlg.Dispose(); 
      }

      private void DeployDatabaseFrom(object sender, EventArgs e)
      {
          string dbName = base.Parent.Name;
          string connectionString = base.Parent.Connection.ConnectionString;

          var deployDlg = new DeployForm(dbName, connectionString);
          deployDlg.ShowDialog();

          deployDlg.Dispose();
      }

      private void RegisterSpindle(object sender, EventArgs e)
      {
          // The registration form appears only while the settings report the add-in as
          // unregistered; otherwise the entry does nothing.
          if (!AddinSettings.Instance.IsRegistered)
          {
              var reg = new RegisterForm();
              reg.ShowDialog();
              reg.Dispose();
          }
      }
  }

}
