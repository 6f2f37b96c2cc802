using System;
using System.Collections.Generic;
using System.IO;
using veldaTra.NSISLanguage.Lexer;

namespace veldaTra.NSISLanguage
{
    /// <summary>
    /// The keywords of a script language, read from a .map resource of this assembly. Each line
    /// is "TOKEN word word ...", TOKEN a LanguageToken name; "[semantics]" and "[identifiers]"
    /// open the two lists the lexer asks (commands and directives; parameters, callbacks and
    /// other named words). Lines starting with ';' are comments. Words match ignoring case.
    /// </summary>
    public class LanguageTokenProvider : ILanguageTokenProvider
    {
        private readonly Dictionary<string, LanguageToken> mSemantics = new Dictionary<string, LanguageToken>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, LanguageToken> mIdentifiers = new Dictionary<string, LanguageToken>(StringComparer.OrdinalIgnoreCase);

        public LanguageTokenProvider(string resourceName)
        {
            Dictionary<string, LanguageToken> list = mSemantics;
            using (Stream stream = typeof(LanguageTokenProvider).Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == ';')
                        continue;
                    if (line == "[semantics]" || line == "[identifiers]")
                    {
                        list = line == "[semantics]" ? mSemantics : mIdentifiers;
                        continue;
                    }
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    LanguageToken token = (LanguageToken)Enum.Parse(typeof(LanguageToken), words[0]);
                    for (int i = 1; i < words.Length; i++)
                        list[words[i]] = token;
                }
            }
        }

        /// <summary>A command's or directive's token; UNDEFINED for any other word.</summary>
        public LanguageToken GetTokenFromSemantics(string text)
        {
            LanguageToken token;
            return mSemantics.TryGetValue(text, out token) ? token : LanguageToken.UNDEFINED;
        }

        /// <summary>A named word's token (a parameter, a callback, ...); IDENTIFIER for any other.</summary>
        public LanguageToken GetTokenFromIdentifier(string text)
        {
            LanguageToken token;
            return mIdentifiers.TryGetValue(text, out token) ? token : LanguageToken.IDENTIFIER;
        }
    }
}
