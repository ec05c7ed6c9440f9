/*
 * Holds the add-in's registration details in one shared instance, which Init loads from
 * settings.xml with XmlSerializer and Save writes back. Init must run before Instance or Save is
 * used, because Save reuses the path that Init stored.
 */
using System.IO;
using System.Xml.Serialization;

namespace SpindleSSMSAddInCore
{
  /// <summary>The add-in's settings, kept as an XML file in the folder given to Init.</summary>
  public class AddinSettings
  {
    private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(AddinSettings));
    private static string _file;

    public static AddinSettings Instance { get; private set; }

    public bool IsRegistered { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }

    public static void Init(string folder)
    {
      _file = Path.Combine(folder, "settings.xml");
      // A missing file gives fresh defaults: not registered, with name and e-mail null.
      if (!File.Exists(_file))
      {
        Instance = new AddinSettings();
        return;
      }
      using (var stream = File.OpenRead(_file))
      {
        Instance = (AddinSettings)_serializer.Deserialize(stream);
      }
    }

    public void Save()
    {
      Directory.CreateDirectory(Path.GetDirectoryName(_file));
      using (var stream = File.Create(_file))
      {
        _serializer.Serialize(stream, this);
      }
    }
  }
}
