/*
 * Drives the add-in end to end through SsmsForm, which loads it when built, and acts through its
 * menus, toolbar and editor. Each test first deletes the saved settings and recreates an empty
 * spindle_copy database, so it starts unregistered and with an empty deploy target. Tests run one
 * at a time because they share the server, the settings file and the static
 * AddinSettings.Instance. ClickEntry answers the modal dialogs that menu entries open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using SpindleSSMSAddInCore;
using Ssms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SsmsTests : IDisposable
{
  private const string SettingsFolder = "/usr/share/Spindle/SpindleSSMSAddIn10";
  private readonly SsmsForm _ssms;

  public SsmsTests()
  {
    File.Delete(SettingsFolder + "/settings.xml");
    using (var db = new SpindleDatabase(System.Configuration.ConfigurationManager.ConnectionStrings["Server"].ConnectionString))
      db.Run("DROP DATABASE IF EXISTS spindle_copy; CREATE DATABASE spindle_copy");
    _ssms = new SsmsForm();
    _ssms.Show();
  }

  public void Dispose() => _ssms.Close();

  private TabControl Queries => _ssms.Controls.OfType<TabControl>().Single();
  private TextBox Editor => (TextBox)Queries.SelectedTab.Controls[0];
  private TreeNode Server => _ssms.Controls.OfType<TreeView>().Single().Nodes[0];
  private TreeNode Database(string name) => Server.Nodes.Cast<TreeNode>().Single(node => node.Text == name);

  // Fills and presses the dialog that the entry opens; its message, or null when none opened.
  private string ClickEntry(string database, int entry, params string[] fields)
  {
    string message = null;
    // A modal dialog blocks the PerformClick below, so the dialog is filled from a timer tick
    // running inside the dialog's message loop. If no dialog opens, the click returns before any
    // tick and the timer is stopped untouched.
    var timer = new Timer { Interval = 100 };
    timer.Tick += (sender, e) =>
    {
      var form = Application.OpenForms.Cast<Form>().First(open => open.Modal);
      timer.Stop();
      // Boxes fill in the form's control order; on the register form that order is e-mail, then
      // name.
      var boxes = form.Controls.OfType<TextBox>().ToList();
      for (int i = 0; i < fields.Length; i++)
        boxes[i].Text = fields[i];
      form.Controls.OfType<Button>().Single().PerformClick();
      // The first label is the message label on both ScriptForm and RegisterForm, since it was
      // added first.
      message = form.Controls.OfType<Label>().First().Text;
      form.Close();
    };
    timer.Start();
    ((ToolStripMenuItem)_ssms.RightClick(Database(database)).Items[0]).DropDownItems[entry].PerformClick();
    timer.Stop();
    return message;
  }

  [Fact]
  public void LoadingPutsTheCommandOnTheSqlEditorBar()
  {
    Assert.Equal("Script Table", ((ToolStrip)_ssms.Controls["SQL Editor"]).Items.Cast<ToolStripItem>().Single().Text);
    vsCommandStatus status = 0;
    object text = null;
    _ssms.Connect.QueryStatus("SpindleSSMSAddIn10.Connect.SingleScripter", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
    Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, status);
  }

  [Fact]
  public void OnlyDatabaseNodesGetTheSpindleMenu()
  {
    Assert.Empty(_ssms.RightClick(Server).Items);
    var item = (ToolStripMenuItem)_ssms.RightClick(Database("spindle")).Items.Cast<ToolStripItem>().Single();
    Assert.Equal("SPINDLE Scripting Tools: Script Database To..., Deploy Database From..., Register SPINDLE...",
      item.Text + ": " + string.Join(", ", item.DropDownItems.Cast<ToolStripItem>().Select(entry => entry.Text)));
    // Both database nodes share one menu handler, so its single item's Parent follows the last
    // database right-clicked. After OnDisconnection, a further right-click must leave it on
    // spindle_copy.
    var copy = Database("spindle_copy");
    _ssms.RightClick(copy);
    var handler = (DefaultMenuHandler)((INodeInformation)copy).GetService(typeof(IMenuHandler));
    Assert.Same(copy, handler.Items.Cast<ToolsMenuItemBase>().Single().Parent);
    Array custom = null;
    _ssms.Connect.OnDisconnection(default, ref custom);
    _ssms.RightClick(Database("spindle"));
    Assert.Same(copy, handler.Items.Cast<ToolsMenuItemBase>().Single().Parent);
  }

  [Theory]
  [InlineData(14, 0, "CREATE TABLE customer (\n  id int NOT NULL,\n  name varchar(50) NOT NULL,\n  email varchar(100) NULL,\n  balance decimal(10,2) NULL\n)\n")]
  [InlineData(28, 6, "CREATE TABLE orders (\n  id int NOT NULL,\n  customer_id int NOT NULL,\n  code char(8) NULL,\n  placed datetime NOT NULL,\n  note text NULL\n)\n")]
  [InlineData(42, 0, null)]
  public void ScriptTableOpensTheScriptOfTheTableUnderTheCaret(int start, int length, string script)
  {
    // 14 puts the caret at the start of customer, and 28 with length 6 selects orders. 42 falls
    // inside nosuchtable, for which no new window is expected, so one tab remains.
    Editor.Text = "select * from customer join orders join nosuchtable";
    Editor.Select(start, length);
    ((ToolStrip)_ssms.Controls["SQL Editor"]).Items[0].PerformClick();
    Assert.Equal(script == null ? 1 : 2, Queries.TabCount);
    Assert.Equal(script ?? Editor.Text, Editor.Text);
  }

  [Fact]
  public void ScriptingADatabaseAndDeployingItIntoAnotherCopiesItsTables()
  {
    // A fresh temp folder is used for each run; the copy's scripts go to the same path with copy
    // appended, and the two must match.
    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    Assert.Equal("Scripted 2 tables to " + folder, ClickEntry("spindle", 0, folder));
    Assert.Equal("Ran 2 scripts from " + folder, ClickEntry("spindle_copy", 1, folder));
    ClickEntry("spindle_copy", 0, folder + "copy");
    foreach (string table in new[] { "/customer.sql", "/orders.sql" })
      Assert.Equal(File.ReadAllText(folder + table), File.ReadAllText(folder + "copy" + table));
  }

  [Fact]
  public void AnEmptyFolderIsShownOnTheForm()
  {
    // A lone space is trimmed to empty, so the form shows its prompt without opening the database.
    Assert.Equal("Enter a folder.", ClickEntry("spindle", 0, " "));
  }

  [Fact]
  public void RegisteringRecordsTheUserOnce()
  {
    // The e-mail field is blank here, so nothing is saved. Init later rereads the file that the
    // second click wrote, and the third click opens no dialog.
    Assert.Equal("Enter your name and e-mail.", ClickEntry("spindle", 2, "", "Ann"));
    Assert.False(AddinSettings.Instance.IsRegistered || File.Exists(SettingsFolder + "/settings.xml"));
    ClickEntry("spindle", 2, "ann@example.com", "Ann");
    AddinSettings.Init(SettingsFolder);
    Assert.Equal("True Ann ann@example.com", AddinSettings.Instance.IsRegistered + " " + AddinSettings.Instance.Name + " " + AddinSettings.Instance.Email);
    Assert.Null(ClickEntry("spindle", 2));
  }
}
