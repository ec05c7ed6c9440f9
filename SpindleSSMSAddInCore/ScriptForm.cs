/*
 * A dialog that asks for a folder. On its button it opens a SpindleDatabase on the named database,
 * passes it to the virtual Run, and shows Run's summary or any exception's message in its label.
 * The base Run writes the scripts; DeployForm overrides Run to execute them instead. The
 * connection is disposed after every click.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
  /// <summary>Writes each table's CREATE TABLE script into a folder.</summary>
  public class ScriptForm : Form
  {
    private readonly TextBox _folder = new TextBox { Dock = DockStyle.Bottom };
    private readonly Label _message = new Label { Dock = DockStyle.Fill, Text = "Folder:" };

    public ScriptForm(string dbName, string connectionString) : this("Script", dbName, connectionString)
    {
    }

    protected ScriptForm(string action, string dbName, string connectionString)
    {
      Text = action + " " + dbName;
      var button = new Button { Text = action, Dock = DockStyle.Bottom };
      button.Click += (sender, e) =>
      {
        string folder = _folder.Text.Trim();
        if (folder == "")
        {
          _message.Text = "Enter a folder.";
          return;
        }
        try
        {
          using (var db = new SpindleDatabase(connectionString, dbName))
            _message.Text = Run(db, folder);
        }
        catch (Exception ex)
        {
          _message.Text = ex.Message;
        }
      };
      Controls.AddRange(new Control[] { _message, _folder, button });
    }

    protected virtual string Run(SpindleDatabase db, string folder)
    {
      var tables = db.Tables();
      // Creates the folder if it is missing, and any existing <table>.sql file is overwritten.
      Directory.CreateDirectory(folder);
      foreach (string table in tables)
        File.WriteAllText(Path.Combine(folder, table + ".sql"), db.ScriptTable(table));
      return "Scripted " + tables.Count + " tables to " + folder;
    }
  }
}
