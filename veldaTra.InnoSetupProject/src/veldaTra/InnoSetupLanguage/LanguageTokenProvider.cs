using System;
using System.Collections.Generic;
using System.IO;
using veldaTra.InnoSetupLanguage.Lexer;

namespace veldaTra.InnoSetupLanguage
{
    /// <summary>
    /// The words of the Inno Setup script language, read from a .map resource of this assembly.
    /// Each line is "TOKEN word word ...", TOKEN a LanguageToken name; lines starting with ';'
    /// are comments. Words match ignoring case.
    /// </summary>
    public class LanguageTokenProvider : ILanguageTokenProvider
    {
        private readonly Dictionary<string, LanguageToken> mWords = new Dictionary<string, LanguageToken>(StringComparer.OrdinalIgnoreCase);

        public LanguageTokenProvider(string resourceName)
        {
            using (Stream stream = typeof(LanguageTokenProvider).Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == ';')
                        continue;
                    string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    LanguageToken token = (LanguageToken)Enum.Parse(typeof(LanguageToken), words[0]);
                    for (int i = 1; i < words.Length; i++)
                        mWords[words[i]] = token;
                }
            }
        }

        /// <summary>A known word's token (a directive, a parameter, a flag, a reserved word, ...); IDENTIFIER for any other.</summary>
        public LanguageToken GetTokenFromIdentifier(string text)
        {
            LanguageToken token;
            return mWords.TryGetValue(text, out token) ? token : LanguageToken.IDENTIFIER;
        }
    }
}
