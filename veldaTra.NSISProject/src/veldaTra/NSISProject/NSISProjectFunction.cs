/*
 * Holds signature data for NSIS commands so that Visual Studio's parameter-info tooltip can show
 * them. NsisMethods.ProcessIntellisenseItem parses a details string into a Function that keeps the
 * raw parameter strings. The overridden Methods members look these functions up by index.
 * FillParam then turns each stored parameter into a name, display text and description on demand.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;

namespace veldaTra.NSISProject
{
    public class Function
    {
        public string Name;
        private List<string> Parameters;
        public string Description;

        public Function(string name)
        {
            this.Name = name;
            this.Parameters = new List<string>();
        }

        public void AddParam(string name)
        {
            this.Parameters.Add(name);
        }

        public int GetParamsCount()
        {
            return this.Parameters.Count;
        }

        /// <summary>
        /// An index past the end sets all three outputs to "!" instead of throwing. For example,
        /// parameter 0 stored as "[mode=on|off]" is optional, gets the name "[mode" and values
        /// "on|off]", and has the description "Parameter 1 [Optional]\nPossible values: on|off]".
        /// </summary>
        public void FillParam(int parameter, out string name, out string display, out string description)
        {
            if (parameter >= GetParamsCount()) {
                name = "!";
                display = "!";
                description = "!";
                return;
            }

            // [parameter]
            Boolean optional = false;
            // A trailing ']' marks the parameter optional, so the stored string must be non-empty.
            if (this.Parameters[parameter][this.Parameters[parameter].Length-1] == ']') {
                optional = true;
            }

            // param=1|2   ->   1,2
            String values = null;
            int pos = this.Parameters[parameter].IndexOf('=');
            
            if (pos > -1)
            {
                values = this.Parameters[parameter].Substring(pos+1);
                name = this.Parameters[parameter].Substring(0, pos);
            }
            else
            {
                name = this.Parameters[parameter];
                // With no '=', a name such as "on|off" lists its own alternatives and serves as
                // both name and values.
                if (name.Contains("|")) {
                    values = name;
                }
            }

            display = name;

            // A parameter counts as optional if it either ends with ']' or starts with '['. The
            // number shown is one-based.
            if (optional || name[0] == '[') {
                description = String.Format("Parameter {0} [Optional]", parameter+1);
            }
            else {
                description = String.Format("Parameter {0}", parameter+1);
            }

            if (!String.IsNullOrEmpty(values))
            {
                description += String.Format("\nPossible values: {0}", values);
            }
        }

        public void SetDescription(String desc)
        {
            this.Description = desc;
        }

        public void AddParams(List<string> parameters)
        {
            foreach (string p in parameters) {
                this.Parameters.Add(p);
            }
        }
    }

    public class NsisMethods : Microsoft.VisualStudio.Package.Methods
    {
        List<Function> mMethods;
        public string Name;

        public NsisMethods()
            : base()
        {
            this.mMethods = new List<Function>(3);
        }

        /// <summary>
        /// NSIS arguments are separated by spaces rather than by brackets and commas, so both the
        /// delimiter and the open bracket are a space.
        /// </summary>
        public override string Delimiter
        {
            get
            {
                return " ";
            }
        }
        public override string OpenBracket
        {
            get
            {
                return " ";
            }
        }

        public override int GetCount()
        {
            return this.mMethods.Count;
        }

        public override string GetDescription(int index)
        {
            return this.mMethods[index].Description;
        }

        public override string GetName(int index)
        {
            return this.mMethods[index].Name;
        }

        public override int GetParameterCount(int index)
        {
            return this.mMethods[index].GetParamsCount();
        }

        public override void GetParameterInfo(int index, int parameter, out string name, out string display, out string description)
        {
            this.mMethods[index].FillParam(parameter, out name, out display, out description);
        }

        public override string GetType(int index)
        {
            return String.Empty;
        }

        /// <summary>
        /// Name is set even when details is empty, but a Function is added only when details is
        /// non-empty. paramsDetails becomes the tooltip description.
        /// </summary>
        public void ProcessIntellisenseItem(string name, string details, string paramsDetails)
        {
            this.Name = name;

            if (!String.IsNullOrEmpty(details))
            {
                try
                {
                    //  Function param1 param2 param3...
                    //          ^ split here

                    Function function = new Function(name);
                    
                    // For example, name "Exec" and details "Exec command\nRuns it" give "
                    // command", which is trimmed to "command". If details lacks a newline, IndexOf
                    // returns -1 and Substring throws. The catch then skips the item, leaving the
                    // list unchanged.
                    string parameters = details.Substring(name.Length);
                    parameters = parameters.Substring(0, parameters.IndexOf('\n'));

                    function.AddParams(NavigationBars.ProcessFunctionParameters(parameters.Trim()));
                    function.SetDescription(paramsDetails);

                    this.mMethods.Add(function);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
