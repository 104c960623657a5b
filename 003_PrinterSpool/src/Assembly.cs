/*
 * Returns the version of the assembly that defines this object's runtime type, as text.
 */
using System;
using System.Reflection;

namespace PrinterSpool
{
    public class Assembly
    {
        public string GetAssemblyVersion()
        {
            return GetType().Assembly.GetName().Version.ToString();
        }
    }
}
