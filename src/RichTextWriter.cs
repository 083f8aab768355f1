/*
 * Extends the Fungus Writer so a serialized flag can make it report rich-text support even when
 * the base writer reports none.
 */
using Fungus;
using UnityEngine;

public class RichTextWriter : Writer
{
    [Tooltip("Make Fungus assume rich text is supported.  Useful when the dialog uses a text object that Fungus doesn't natively understand.")]
    [SerializeField]
    protected bool fakeRichText;

    public RichTextWriter()
  {
  }

  public override bool SupportsRichText() {
    return this.fakeRichText || base.SupportsRichText();
  }
}
