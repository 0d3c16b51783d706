#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management.Automation;
using System.Text;

#endregion

namespace PowerShellServer.core
{
    /// <summary>
    /// The reply to the cmdlet client (Invoke-PowerShellServer) for one command line: one XML document,
    /// every value in an attribute; each output object with its type and properties, each scalar with its
    /// type and value, each error record, then the root's closing element that ends the reply
    /// </summary>
    internal static class CmdletReply
    {
        /// <summary>The pty terminal type with which the cmdlet client asks for a shell</summary>
        internal const string TERMINAL_TYPE = "PowerShellServerCmdlet";

        public static string Write(IEnumerable<PSObject> results, IEnumerable<ErrorRecord> errors, Exception failure)
        {
            StringBuilder xml = new StringBuilder("<PSResult>\n");
            foreach (PSObject result in results)
            {
                if (result == null)
                    continue;
                object value = result.BaseObject;
                if (IsScalar(value) && !"".Equals(value))
                {
                    xml.Append("<Scalar Type=\"" + TypeOf(value) + "\" Value=\"" + Escape(Text(value)) + "\"/>\n");
                    continue;
                }
                // an empty string is an object without properties
                xml.Append("<Object Type=\"" + Escape(value is string ? typeof(string).FullName : TypeName(result)) + "\">");
                if (!(value is string))
                    foreach (PSPropertyInfo property in result.Properties)
                        xml.Append(Property(property.Name, property.Value));
                xml.Append("</Object>\n");
            }
            foreach (ErrorRecord error in errors)
                xml.Append("<Error Code=\"" + Escape(error.FullyQualifiedErrorId) + "\" Message=\"" + Escape(error.ToString()) + "\"/>\n");
            if (failure != null)
                xml.Append("<Error Code=\"" + Escape(failure.GetType().Name) + "\" Message=\"" + Escape(failure.Message) + "\"/>\n");
            return xml.Append("</PSResult>").ToString();
        }

        private static string Property(string name, object value)
        {
            if (value == null)
                return "<Property Name=\"" + Escape(name) + "\" Type=\"System.String\" IsNull=\"true\" Value=\"\"/>";
            return "<Property Name=\"" + Escape(name) + "\" Type=\"" + TypeOf(value) + "\" IsNull=\"false\" Value=\"" + Escape(Text(value)) + "\"/>";
        }

        private static string TypeName(PSObject obj)
        {
            return obj.TypeNames.Count > 0 ? obj.TypeNames[0] : obj.BaseObject.GetType().FullName;
        }

        private static bool IsScalar(object value)
        {
            value = value is PSObject ? ((PSObject)value).BaseObject : value;
            return value is string || value is DateTime || value is decimal || value is Enum || value.GetType().IsPrimitive;
        }

        // A primitive, string, DateTime or decimal as its own type, anything else as its text
        private static string TypeOf(object value)
        {
            value = value is PSObject ? ((PSObject)value).BaseObject : value;
            return IsScalar(value) && !(value is Enum) ? value.GetType().FullName : typeof(string).FullName;
        }

        private static string Text(object value)
        {
            object baseObject = value is PSObject ? ((PSObject)value).BaseObject : value;
            if (baseObject is DateTime)
                return ((DateTime)baseObject).ToString("o", CultureInfo.InvariantCulture);
            if (baseObject is bool)
                return (bool)baseObject ? "true" : "false";
            if (baseObject is IFormattable && !(baseObject is Enum) && IsScalar(baseObject))
                return ((IFormattable)baseObject).ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        private static string Escape(string text)
        {
            return (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;")
                .Replace("\r", "&#13;").Replace("\n", "&#10;").Replace("\t", "&#9;");
        }
    }
}
