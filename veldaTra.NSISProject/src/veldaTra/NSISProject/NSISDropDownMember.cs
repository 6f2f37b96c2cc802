/*
 * Extends the Visual Studio DropDownMember with two lexer tokens, an importance token and a token,
 * and uses the importance token to decide once, at construction, whether the entry is a type
 * member. Entries compare by label through IComparable, so sorting a list of them orders it by
 * label text. ToString prints the label followed by both tokens.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

using veldaTra.NSISLanguage.Lexer;

namespace veldaTra.NSISProject
{
    class NSISDropDownMember : DropDownMember, IComparable
    {
        public LanguageToken ImportanceToken;
        public LanguageToken Token;

        private bool isTypeMember = false;

        public NSISDropDownMember(LanguageToken impToken, LanguageToken token, string label, TextSpan span, int glyph) : base(label, span, glyph, DROPDOWNFONTATTR.FONTATTR_PLAIN)
        {
            this.ImportanceToken = impToken;
            this.Token = token;

            // Check if not defined, variable
            if (impToken == LanguageToken.FUNCTION || impToken == LanguageToken.VAR || impToken == LanguageToken.MACRO)
            {
                // FUNCTION, VAR and MACRO importance tokens are not type members, and any other
                // importance token makes one.
                isTypeMember = false;
            }
            else
            {
                isTypeMember = true;
            }
        }
        /// <summary>
        /// Uses the same classification as the first constructor, but takes the font attribute from
        /// the caller instead of always using plain.
        /// </summary>
        public NSISDropDownMember(LanguageToken impToken, LanguageToken token, string label, TextSpan span, int glyph, DROPDOWNFONTATTR fontAttribute) : base(label, span, glyph, fontAttribute)
        {
            this.ImportanceToken = impToken;
            this.Token = token;

            // Check if not defined, variable
            if (impToken == LanguageToken.FUNCTION || impToken == LanguageToken.VAR || impToken == LanguageToken.MACRO)
            {
                isTypeMember = false;
            }
            else
            {
                isTypeMember = true;
            }
        }

        public int CompareTo(object obj)
        {
            // A non-NSISDropDownMember argument throws InvalidCastException, and a null argument
            // throws NullReferenceException on Label.
            NSISDropDownMember npMember = (NSISDropDownMember)obj;

            // string.CompareTo is culture-sensitive, so "Alpha" sorts before "beta" despite the
            // capital letter.
            return base.Label.CompareTo(npMember.Label);
        }

        public override string ToString()
        {
            return string.Format("{0} (i: {1} {2})", this.Label, this.ImportanceToken.ToString(), this.Token.ToString());
        }

        public bool IsTypeMember
        {
            get
            {
                return isTypeMember;
            }
        }
    }
}
