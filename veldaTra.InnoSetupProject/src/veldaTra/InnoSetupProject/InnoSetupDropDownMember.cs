/*
 * Represents one entry in a Visual Studio navigation drop-down, carrying the lexer tokens that
 * produced it alongside the base label, span, glyph and font. Both constructors classify the entry
 * from the importance token, set the scope to local, leave Data unset and keep the incoming label
 * as ShortName. Setting Data may then extend the label. Entries sort by Label.
 */
using System;
using veldaTra.InnoSetupLanguage.Lexer;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace veldaTra.InnoSetupProject
{
  public class InnoSetupDropDownMember : DropDownMember, IComparable
  {
    public LanguageToken ImportanceToken;
    public string ShortName;
    public LanguageToken Token;

    private bool isTypeMember;
    public ScriptScope Scope;
    public bool ShowTypeInLabel;
    private string data;
    public string Data
    {
      get { return data; }
      set
      {
        // ShowTypeInLabel is read only here, so it must be set before Data; for example, label
        // "Foo" with data "Integer" becomes "Foo: Integer", while ShortName stays "Foo".
        this.data = value;
        if (ShowTypeInLabel)
        {
          Label = string.Format("{0}: {1}", Label, data);
        }
      }
    }

    public bool IsTypeMember
    {
      get { return isTypeMember; }
    }


    public InnoSetupDropDownMember(LanguageToken impToken, LanguageToken token, string label, TextSpan span, int glyph)
      : base(label, span, glyph, DROPDOWNFONTATTR.FONTATTR_PLAIN)
    {
      this.ImportanceToken = impToken;
      this.Token = token;
      // FUNCTION, PROCEDURE, VAR and DEFINE mark non-type members; any other importance token
      // marks a type member.
      switch (impToken)
      {
        case LanguageToken.FUNCTION:
        case LanguageToken.PROCEDURE:
        case LanguageToken.VAR:
        case LanguageToken.DEFINE:
          isTypeMember = false;
          break;
        default:
          isTypeMember = true;
          break;
      }
      this.data = null;
      this.ShowTypeInLabel = false;
      this.ShortName = label;
      this.Scope = ScriptScope.LocalScope;
    }
    public InnoSetupDropDownMember(LanguageToken impToken, LanguageToken token, string label, TextSpan span, int glyph, DROPDOWNFONTATTR fontAttribute)
      : base(label, span, glyph, fontAttribute)
    {
      this.ImportanceToken = impToken;
      this.Token = token;
      switch (impToken)
      {
        case LanguageToken.FUNCTION:
        case LanguageToken.PROCEDURE:
        case LanguageToken.VAR:
        case LanguageToken.DEFINE:
          isTypeMember = false;
          break;
        default:
          isTypeMember = true;
          break;
      }
      this.data = null;
      this.ShowTypeInLabel = false;
      this.ShortName = label;
      this.Scope = ScriptScope.LocalScope;
    }

    public int CompareTo(object obj)
    {
      // Throws InvalidCastException if obj is not an InnoSetupDropDownMember; the order is a
      // culture-sensitive comparison of Label.
      var other = (InnoSetupDropDownMember) obj;
      return Label.CompareTo(other.Label);
    }

    public override string ToString()
    {
      // The Data slot is empty while Data is null.
      return string.Format("{0} (i: {1} {2}) {3} [{4}]", Label, ImportanceToken.ToString(), Token.ToString(), Data, ShortName);
    }
  }
}
