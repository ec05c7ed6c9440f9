/*
 * A dialog that takes a name and an e-mail address. On Register it stores them in
 * AddinSettings.Instance with IsRegistered set, saves them to disk and closes; blank or
 * whitespace-only fields only show a prompt.
 */
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
  /// <summary>Records who registered this install in the add-in's settings.</summary>
  public class RegisterForm : Form
  {
    private readonly TextBox _name = new TextBox { Dock = DockStyle.Top };
    private readonly TextBox _email = new TextBox { Dock = DockStyle.Top };
    private readonly Label _message = new Label { Dock = DockStyle.Fill };

    public RegisterForm()
    {
      Text = "Register SPINDLE";
      var button = new Button { Text = "Register", Dock = DockStyle.Bottom };
      button.Click += (sender, e) => Register();
      // Docked controls are laid out starting from the last one added. So the button takes the
      // bottom, each label sits above its box, and the message label fills what remains.
      Controls.AddRange(new Control[] { _message, _email, new Label { Text = "E-mail:", Dock = DockStyle.Top },
        _name, new Label { Text = "Name:", Dock = DockStyle.Top }, button });
    }

    private void Register()
    {
      if (_name.Text.Trim() == "" || _email.Text.Trim() == "")
      {
        _message.Text = "Enter your name and e-mail.";
        return;
      }
      var settings = AddinSettings.Instance;
      settings.Name = _name.Text.Trim();
      settings.Email = _email.Text.Trim();
      settings.IsRegistered = true;
      settings.Save();
      Close();
    }
  }
}
