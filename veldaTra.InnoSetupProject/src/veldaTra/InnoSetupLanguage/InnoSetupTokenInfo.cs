/*
 * Holds what is known about one editor token: its name, text span, member declaration and language
 * token; a new instance starts as the end-of-file token over a zeroed span.
 */
using System.ComponentModel.Composition;
using veldaTra.InnoSetupLanguage.Lexer;
using veldaTra.InnoSetupProject;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace veldaTra.InnoSetupLanguage
{
    public class InnoSetupTokenInfo
    {
        public string Name;
        public TextSpan TextSpan;
        public MemberDeclaration MemberDeclaration;
        public LanguageToken LanguageToken;

        public InnoSetupTokenInfo()
        {
            LanguageToken = LanguageToken.EOF;
            TextSpan = new TextSpan();
        }
    }
}
