/*
 * Exposes an EnvDTE document's selection as text that can be read or replaced. When nothing is
 * selected, CurrentWord first selects the word under the caret.
 */
using EnvDTE;

using SpindleSSMSAddInCore;

namespace SpindleSSMSAddIn10
{
  class AddIn10DocumentWrapper : IDocumentWrapper
  {
    private Document _doc;
    public AddIn10DocumentWrapper(Document doc)
    {
      this._doc = doc;
    }

    public string Text
    {
      get
      {
        TextSelection selection = (TextSelection)_doc.Selection;
        return selection.Text;
      }
      set
      {
        TextSelection selection = (TextSelection)_doc.Selection;
        // Insert replaces the selected text, and the collapse flag leaves the caret after the
        // inserted text with nothing selected.
        selection.Insert(value, (int)vsInsertFlags.vsInsertFlagsCollapseToEnd);
      }
    }

    public string CurrentWord
    {
      get
      {
        TextSelection selection = (TextSelection)_doc.Selection;
        string text = selection.Text;
        if (string.IsNullOrEmpty(text))
        {
          SelectCurrentWord();
          text = selection.Text;
        }
        return text;
      }
    }
    internal void SelectCurrentWord()
    {
      TextSelection selection = (TextSelection)_doc.Selection;
      EditPoint wordStart = selection.ActivePoint.CreateEditPoint();
      // Stepping one character right past a non-blank character keeps WordLeft from jumping to the
      // previous word when the caret already sits at the start of a word.
      if (wordStart.GetText(1).Trim() != "")
        wordStart.CharRight();
      wordStart.WordLeft();
      selection.MoveToPoint(wordStart);
      selection.WordRight(true, 1);
    }
  }
}
