// Part of the stand-in PowerShell engine (Automation.cs): reads back what pwsh's Export-Clixml wrote
// (PowerShell's serialization, CliXml) as the objects the pipeline gave: a primitive as its .NET value,
// any other object as a PSObject with its type names, its text and its properties (each a primitive,
// or a PSObject of its own).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace System.Management.Automation
{
    internal static class CliXml
    {
        internal static IEnumerable<PSObject> Read(string path)
        {
            Dictionary<string, object> objects = new Dictionary<string, object>();
            Dictionary<string, List<string>> typeNames = new Dictionary<string, List<string>>();
            List<PSObject> results = new List<PSObject>();
            foreach (XElement element in XDocument.Load(path).Root.Elements())
            {
                object value = Value(element, objects, typeNames);
                results.Add(value == null ? null : PSObject.AsPSObject(value));
            }
            return results;
        }

        /// <summary>The text of an object's property; null if it has none</summary>
        internal static string Property(PSObject obj, string name)
        {
            foreach (PSPropertyInfo property in obj.Properties)
                if (property.Name == name && property.Value != null)
                    return property.Value.ToString();
            return null;
        }

        private static object Value(XElement element, Dictionary<string, object> objects, Dictionary<string, List<string>> typeNames)
        {
            switch (element.Name.LocalName)
            {
                case "Nil": return null;
                case "Ref": return objects[(string)element.Attribute("RefId")];
                case "Obj": return Object(element, objects, typeNames);
            }
            string text = XmlConvert.DecodeName(element.Value);
            switch (element.Name.LocalName)
            {
                case "B": return XmlConvert.ToBoolean(text);
                case "C": return (char)XmlConvert.ToUInt16(text);
                case "DT": return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                case "TS": return XmlConvert.ToTimeSpan(text);
                case "By": return XmlConvert.ToByte(text);
                case "SB": return XmlConvert.ToSByte(text);
                case "I16": return XmlConvert.ToInt16(text);
                case "U16": return XmlConvert.ToUInt16(text);
                case "I32": return XmlConvert.ToInt32(text);
                case "U32": return XmlConvert.ToUInt32(text);
                case "I64": return XmlConvert.ToInt64(text);
                case "U64": return XmlConvert.ToUInt64(text);
                case "Sg": return XmlConvert.ToSingle(text);
                case "Db": return XmlConvert.ToDouble(text);
                case "D": return XmlConvert.ToDecimal(text);
                case "G": return new Guid(text);
                case "URI": return new Uri(text, UriKind.RelativeOrAbsolute);
                case "Version": return new Version(text);
                case "BA": return Convert.FromBase64String(text);
                default: return text;
            }
        }

        // <Obj>: its type names (TN, or TNRef to earlier ones), ToString, a value of its own (a primitive,
        // a list LST/IE/STK/QUE, or a dictionary DCT), its extended members (MS) and properties (Props)
        private static PSObject Object(XElement element, Dictionary<string, object> objects, Dictionary<string, List<string>> typeNames)
        {
            List<string> names = new List<string>();
            string text = null;
            object value = null;
            XElement[] members = new XElement[0];
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "TN":
                        names = child.Elements().Select(t => XmlConvert.DecodeName(t.Value)).ToList();
                        typeNames[(string)child.Attribute("RefId")] = names;
                        break;
                    case "TNRef":
                        names = typeNames[(string)child.Attribute("RefId")];
                        break;
                    case "ToString":
                        text = XmlConvert.DecodeName(child.Value);
                        break;
                    case "MS":
                    case "Props":
                        members = members.Concat(child.Elements()).ToArray();
                        break;
                    case "LST":
                    case "IE":
                    case "STK":
                    case "QUE":
                        value = child.Elements().Select(item => Value(item, objects, typeNames)).ToList();
                        text = text ?? names.FirstOrDefault();
                        break;
                    case "DCT":
                        Dictionary<object, object> dictionary = new Dictionary<object, object>();
                        foreach (XElement entry in child.Elements())
                            dictionary[Value(entry.Elements().First(), objects, typeNames)] = Value(entry.Elements().Last(), objects, typeNames);
                        value = dictionary;
                        text = text ?? names.FirstOrDefault();
                        break;
                    default:
                        value = Value(child, objects, typeNames);
                        break;
                }
            }
            // an enum: as itself if its type is here, else as its name
            if (names.Contains("System.Enum"))
            {
                Type type = Type.GetType(names[0]);
                value = type != null && type.IsEnum ? Enum.ToObject(type, value) : text;
            }
            PSObject obj = new PSObject(value ?? new PSCustomObject(), names, text);
            objects[(string)element.Attribute("RefId")] = obj;
            foreach (XElement member in members)
                obj.Properties.Add(new PSNoteProperty((string)member.Attribute("N"), Value(member, objects, typeNames)));
            return obj;
        }
    }
}
