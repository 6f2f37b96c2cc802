/*
 * Holds two function names and an uninstall flag, and reports whether a given name matches either
 * function through StringUtils.Match_IC.
 */
using System;
using veldaTra.Helpers;

namespace veldaTra.NSISProject
{
    public class CustomPage
    {
        public string CreatorFunction;
        public string LeaveFunction;
        public bool Uninst;

        public bool IsPageFunction(string function)
        {
            if (StringUtils.Match_IC(CreatorFunction, function))
                return true;

            if (StringUtils.Match_IC(LeaveFunction, function))
                return true;

            return false;
        }

        /// <summary>
        /// Both names start as empty strings rather than null, and the flag starts false.
        /// </summary>
        public CustomPage()
        {
            this.CreatorFunction = String.Empty;
            this.LeaveFunction = String.Empty;
            this.Uninst = false;
        }
    }
}
