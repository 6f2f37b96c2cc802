/*
 * Holds routine signatures for the parameter tooltips of the Visual Studio package framework.
 * Function keeps one routine's name, ordered (name, type) parameter pairs, description and return
 * type. InnoMethods extends Methods and answers the framework's index-based queries from a list of
 * Functions. ProcessXmlFunction parses a Pascal-style signature string into a Function, using
 * NavigationBars.ProcessFunctionParameters to split the parameter text. The presence of a return
 * type decides whether a routine is shown as a procedure or a function.
 */
using System;
using System.Collections.Generic;

using Microsoft.VisualStudio.Package;

namespace veldaTra.InnoSetupProject
{
    public class Function
    {
        public string Name;
        /// <summary>
        /// Order matters: index 0 is the first parameter, and FillParam numbers parameters by
        /// position.
        /// </summary>
        List<KeyValuePair<string, string>> Parameters;
        public string Description;
        public string Returns;

        public Function(string name)
        {
            Name = name;
            Parameters = new List<KeyValuePair<string, string>>();
        }

        public void AddParam(string name, string value)
        {
            Parameters.Add(new KeyValuePair<string, string>(name, value));
        }
        public int GetParamsCount()
        {
            return Parameters.Count;
        }
        public void FillParam(int parameter, out string name, out string display, out string description)
        {
            // An index past the list yields "!" in all three outputs instead of throwing.
            if (parameter >= GetParamsCount())
            {
                name = "!";
                display = "!";
                description = "!";
                return;
            }

            name = Parameters[parameter].Key;

            // Only the first parameter has no leading space, so with the ";" delimiter the list
            // reads "a: Integer; b: String".
            if (parameter == 0)
            {
                display = string.Format("{0}: {1}", Parameters[parameter].Key, Parameters[parameter].Value);
            }
            else
            {
                display = string.Format(" {0}: {1}", Parameters[parameter].Key, Parameters[parameter].Value);
            }

            // Index 1 of type String gives "Parameter 2", two line breaks, then "Type: String".
            description = string.Format("Parameter {0}\r\n\r\nType: {1}", parameter + 1, Parameters[parameter].Value);
        }
        public void SetDescription(string desc)
        {
            Description = desc;
        }

        public void AddParams(List<KeyValuePair<string, string>> parameters)
        {
            foreach (var param in parameters)
            {
                Parameters.Add(param);
            }
        }

        public void SetReturn(string returns)
        {
            Returns = returns;
        }
    }

    public class InnoMethods : Methods
    {
        List<Function> mMethods;
        public string Name;

        public InnoMethods()
        {
            // 3 is only the starting capacity; the list grows as methods are added.
            mMethods = new List<Function>(3);
        }

        public override string Delimiter
        {
            get
            {
                // Separates parameters in the tooltip and also ends the text GetType returns.
                return ";";
            }
        }
        public override int GetCount()
        {
            return mMethods.Count;
        }
        public override string GetDescription(int index)
        {
            return mMethods[index].Description;
        }
        public override string GetName(int index)
        {
            // An empty Returns marks a procedure; any return type makes the entry a function.
            if (string.IsNullOrEmpty(mMethods[index].Returns))
            {
                return "procedure " + mMethods[index].Name;
            }
            else
            {
                return "function " + mMethods[index].Name;
            }
        }
        public override int GetParameterCount(int index)
        {
            return mMethods[index].GetParamsCount();
        }
        public override void GetParameterInfo(int index, int parameter, out string name, out string display, out string description)
        {
            mMethods[index].FillParam(parameter, out name, out display, out description);
        }
        /// <summary>
        /// Produces the text after the parameter list: ";" for a procedure, ": Boolean;" for a
        /// function returning Boolean.
        /// </summary>
        public override string GetType(int index)
        {
            if (string.IsNullOrEmpty(mMethods[index].Returns))
            {
                return ";";
            }
            else
            {
                return ": " + mMethods[index].Returns + ";";
            }
        }

        /// <summary>
        /// functionData needs at least two elements: the signature at index 0 and an optional
        /// description at index 1. Name is set even when the signature is empty and no method is
        /// added.
        /// </summary>
        public void ProcessXmlFunction(string name, string[] functionData)
        {
            Name = name;

            if (!string.IsNullOrEmpty(functionData[0]))
            {
                Function newMethod = new Function(name);

                string function = functionData[0];
                string returns = null;

                int index = functionData[0].IndexOf("function", StringComparison.OrdinalIgnoreCase);
                // "function" counts only within the first four characters, so a procedure whose
                // name or parameters merely contain the word is not treated as a function.
                if (index > -1 && index < 4)
                {
                    // The last ':' splits off the return type: "function Foo(a: Integer):
                    // Boolean;" gives "function Foo(a: Integer)" and " Boolean;". A function
                    // signature with no ':' makes Substring throw ArgumentOutOfRangeException.
                    index = functionData[0].LastIndexOf(':');
                    function = functionData[0].Substring(0, index);
                    returns = functionData[0].Substring(index + 1);
                    // The ';' becomes a space so that the Trim before SetReturn leaves just
                    // "Boolean".
                    returns = returns.Replace(';', ' ');
                }

                index = function.IndexOf('(');
                if (index > -1)
                {
                    // Keeps the text between the first '(' and the last ')', e.g. "a: Integer; b:
                    // String".
                    function = function.Substring(index + 1, function.LastIndexOf(')') - index - 1);
                }
                else
                {
                    // With no parentheses, the text after the name is kept, e.g. "procedure Foo;"
                    // leaves ";".
                    index = function.IndexOf(name, StringComparison.OrdinalIgnoreCase) + name.Length;
                    function = function.Substring(index);
                }

                newMethod.AddParams(NavigationBars.ProcessFunctionParameters(function.Trim()));

                if (!string.IsNullOrEmpty(functionData[1]))
                {
                    newMethod.SetDescription(functionData[1]);
                }
                if (!string.IsNullOrEmpty(returns))
                {
                    newMethod.SetReturn(returns.Trim());
                }

                mMethods.Add(newMethod);
            }
        }

        public void ProcessUserDefinedMethod(string name, string methodBody)
        {
            // The description slot stays null, so the added method has no description.
            string[] data = new string[2];

            data[0] = methodBody;

            ProcessXmlFunction(name, data);
        }
    }
}
