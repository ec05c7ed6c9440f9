/*
 * Reuses ScriptForm's dialog and error handling but overrides Run to execute the folder's .sql
 * files, one command each, in ordinal name order. A failing script stops the rest, and its error
 * becomes the form's message.
 */
using System;
using System.IO;
using System.Linq;

namespace SpindleSSMSAddInCore
{
  /// <summary>Runs each *.sql file of a folder, in ordinal name order.</summary>
  public class DeployForm : ScriptForm
  {
    public DeployForm(string dbName, string connectionString) : base("Deploy", dbName, connectionString)
    {
    }

    protected override string Run(SpindleDatabase db, string folder)
    {
      var files = Directory.GetFiles(folder, "*.sql").OrderBy(file => file, StringComparer.Ordinal).ToList();
      files.ForEach(file => db.Run(File.ReadAllText(file)));
      return "Ran " + files.Count + " scripts from " + folder;
    }
  }
}
