using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Autogen_WS;

namespace Misc
{
    /// <summary>
    /// Writes an object's public fields and properties to an XML file, one element per member and
    /// one child element per list item, and reads such a file back into an existing instance.
    /// Values are invariant text, and an IPEndPoint is "address:port".
    /// </summary>
    public static class SaveToXmlHepler
    {
        /// <summary>
        /// Creates the file's folder when it is missing. Null members are left out.
        /// </summary>
        public static void Save(string filepath, object obj)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(filepath));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            new XDocument(ToElement(obj.GetType().Name, obj)).Save(filepath);
        }

        /// <summary>
        /// Fills obj in place: lists are cleared and refilled, and members with no element keep
        /// their values.
        /// </summary>
        public static void Load(string filepath, object obj)
        {
            Fill(XDocument.Load(filepath).Root, obj);
        }

        private static XElement ToElement(string name, object value)
        {
            XElement element = new XElement(name);
            if (IsText(value.GetType()))
            {
                element.Value = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
            }
            else if (value is IList list)
            {
                foreach (object item in list)
                {
                    element.Add(ToElement(item.GetType().Name, item));
                }
            }
            else
            {
                foreach (MemberInfo member in Members(value.GetType()))
                {
                    object memberValue = GetValue(member, value);
                    if (memberValue != null) element.Add(ToElement(member.Name, memberValue));
                }
            }
            return element;
        }

        private static void Fill(XElement element, object obj)
        {
            foreach (MemberInfo member in Members(obj.GetType()))
            {
                XElement child = element.Element(member.Name);
                if (child == null) continue;

                FieldInfo field = member as FieldInfo;
                PropertyInfo property = member as PropertyInfo;
                object value = FromElement(child, field != null ? field.FieldType : property.PropertyType, GetValue(member, obj));
                if (field != null)
                {
                    field.SetValue(obj, value);
                }
                else
                {
                    property.SetValue(obj, value);
                }
            }
        }

        private static object FromElement(XElement element, Type type, object existing)
        {
            if (type == typeof(IPEndPoint)) return StringConverter.ToIPEndPoint(element.Value);
            if (IsText(type)) return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);

            object obj = existing ?? Activator.CreateInstance(type);
            if (obj is IList list)
            {
                Type itemType = type.GetGenericArguments()[0];
                list.Clear();
                foreach (XElement item in element.Elements())
                {
                    list.Add(FromElement(item, itemType, null));
                }
            }
            else
            {
                Fill(element, obj);
            }
            return obj;
        }

        private static bool IsText(Type type)
        {
            return type.IsPrimitive || type == typeof(string) || type == typeof(IPEndPoint);
        }

        /// <summary>
        /// Public instance fields, then public properties that can be read and written.
        /// </summary>
        private static IEnumerable<MemberInfo> Members(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                yield return field;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0) yield return property;
            }
        }

        private static object GetValue(MemberInfo member, object obj)
        {
            return member is FieldInfo field ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj);
        }
    }
}
