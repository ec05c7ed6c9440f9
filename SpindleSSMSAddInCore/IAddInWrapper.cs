/*
 * Lets commands reach the host's query windows, its connection string and its notices through two
 * interfaces that the host implements.
 */
namespace SpindleSSMSAddInCore
{
  /// <summary>What the commands need of the host.</summary>
  public interface IAddInWrapper
  {
    IDocumentWrapper CreateDocument();
    IDocumentWrapper CurrentDocument();
    string ConnectionString { get; }
    void ShowInfo(string text);
    string AppName { get; }
  }

  public interface IDocumentWrapper
  {
    string Text { get; set; }
    string CurrentWord { get; }
  }
}
