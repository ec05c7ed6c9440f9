using System.Collections.Generic;

namespace SpindleSSMSAddInCore
{
  /// <summary>The commands that the add-in puts on the host's command bars.</summary>
  public static class SpindleCommandsFactory
  {
    public static readonly IEnumerable<SingleScripterCommand> Commands = new[] { new SingleScripterCommand() };
  }

  /// <summary>Scripts the table named under the caret into a new query window.</summary>
  public class SingleScripterCommand
  {
    public string Name => "SingleScripter";
    public string ButtonText => "Script Table";
    public string ToolTip => "Script the table under the caret into a new query window";
    public string CommandBar => "SQL Editor";

    public void Exec(IAddInWrapper addIn)
    {
      string table = addIn.CurrentDocument().CurrentWord.Trim();
      string script;
      using (var db = new SpindleDatabase(addIn.ConnectionString))
      {
        script = db.ScriptTable(table);
      }
      if (script == null)
      {
        addIn.ShowInfo("No table named '" + table + "'");
        return;
      }
      addIn.CreateDocument().Text = script;
    }
  }
}
