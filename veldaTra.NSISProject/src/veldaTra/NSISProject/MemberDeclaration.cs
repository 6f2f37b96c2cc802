/*
 * Describes one completion entry: its name, icon index, descriptions, token kind and parameter
 * counts. GetParamsDescription turns the counts into a readable summary for keywords and
 * directives, and CompareTo orders entries by name so lists of them can be sorted.
 */
using System;
using veldaTra.NSISLanguage.Lexer;

namespace veldaTra.NSISProject
{
    public class MemberDeclaration : IComparable
    {
        public string Name;
        public int TypeImageIndex;
        public string Description;
        public string ShortDescription;

        public LanguageToken languageToken;

        /// <summary>
        /// The shorter constructor leaves both counts at zero, which a keyword or directive reports
        /// as "No parameters. ".
        /// </summary>
        private int parameters = 0;
        private int optionalParameters = 0;
        
        public MemberDeclaration(string name, int typeImageIndex, string description, string shortDescription, LanguageToken token)
        {
            this.Name = name;
            // The given index is shifted by 216, so for example 3 is stored as 219.
            this.TypeImageIndex = typeImageIndex + 216;
            this.Description = description;
            this.ShortDescription = shortDescription;
            this.languageToken = token;
        }

        public MemberDeclaration(string name, int typeImageIndex, string description, string shortDescription, LanguageToken token, int param, int optionalParams)
        {
            this.Name = name;
            this.TypeImageIndex = typeImageIndex + 216;
            this.Description = description;
            this.ShortDescription = shortDescription;
            this.parameters = param;
            this.optionalParameters = optionalParams;
            this.languageToken = token;
        }

        /// <summary>
        /// Other token kinds return an empty string. Example: 2 required and 1 optional give "2
        /// required parameters  [1 optional parameter]".
        /// </summary>
        public string GetParamsDescription()
        {
            if (this.languageToken == LanguageToken.KEYWORD || this.languageToken == LanguageToken.DIRECTIVE)
            {
                string mainParams = string.Empty;
                string optParams = string.Empty;

                mainParams = this.parameters == 1 ? string.Format("{0} {1}", parameters, "required parameter") : string.Format("{0} {1}", parameters, "required parameters");
                if (this.parameters == 0)
                {
                    mainParams = string.Empty;
                }


                optParams = this.optionalParameters == 1 ? string.Format(" [{0} {1}]", optionalParameters, "optional parameter") : string.Format(" [{0} {1}]", optionalParameters, "optional parameters");
                if (this.optionalParameters == 0)
                {
                    optParams = string.Empty;
                }
                else if (this.optionalParameters < 0)
                {
                    // A negative optional count means a variable number of optional parameters
                    // rather than a count.
                    optParams = " [Optional parameters may vary]";
                }


                if (parameters == 0 && optionalParameters == 0)
                {
                    mainParams = "No parameters.";
                    optParams = string.Empty;
                }

                return string.Format("{0} {1}", mainParams, optParams);
            }

            return string.Empty;
        }

        /// <summary>
        /// The cast has no type check, so an argument of another type throws InvalidCastException.
        /// Names are compared with culture-sensitive string ordering.
        /// </summary>
        public int CompareTo(object obj)
        {
            MemberDeclaration other = (MemberDeclaration)obj;

            return this.Name.CompareTo(other.Name);
        }
    }
}
