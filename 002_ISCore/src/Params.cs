/*
 * Keeps named sections of parameters, each parameter with a name, description, value and integer
 * type, and writes or reads them as Params elements that hold Param children. Text goes through
 * Injection.ChangeSpecialCharacters on both sides, with true when writing and false when reading.
 * Deserialize adds to the public ps list without clearing it, so loading twice keeps both copies.
 */
using System.Collections.Generic;

namespace IS.Core
{
    using System;
    using IS.Helper;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Globalization;
    using System.Text;
    using System.Windows;

    public class Params : IISSerializable
    {
        public section_param FindSection(string name)
        {
            // Returns the first section whose name matches exactly, or null when none does; when
            // names repeat, the later sections are never found.
            return ps.Find(x => x.section == name);
        }
        public void Serialize(StringBuilder sb)
        {
            foreach (var section in ps)
            {
                sb.AppendLine(string.Format("<Params Section=\"{0}\">", Injection.ChangeSpecialCharacters(section.section, true)));
                foreach (var p in section.paramss)
                {
                    // Values are written with XML escaping only, while Deserialize decodes them through
                    // Injection.ChangeSpecialCharacters, so any encoding has to be applied before
                    // values are stored here.
                    sb.AppendLine(string.Format("<Param Name=\"{0}\" Description=\"{1}\" Value=\"{2}\" Type=\"{3}\"/>", Injection.ChangeSpecialCharacters(p.name, true), Injection.ChangeSpecialCharacters(p.description, true), Injection.ChangeSpecialCharacters(p.value, true), p.type));
                }
                sb.AppendLine("</Params>");
            }
        }

        public List<section_param> ps = new List<section_param>();

        public void Deserialize(XmlNode node)
        {
            // Every child node is taken as a section, and a missing Section attribute leaves that
            // section's name at its default.
            foreach (XmlNode item in node.ChildNodes)
            {
                section_param section = new section_param();

                XmlNode attr = item.Attributes.GetNamedItem("Section");
                if (attr != null)
                {
                    section.section = Injection.ChangeSpecialCharacters(attr.Value, false);
                }

                foreach (XmlNode n in item.ChildNodes)
                {
                    DeserializeParam(section, n);
                }

                ps.Add(section);
            }
        }

        private void DeserializeParam(section_param sect, XmlNode node)
        {
            param p = new param();

            XmlNode attr = node.Attributes.GetNamedItem("Name");
            if (attr != null)
            {
                p.name = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            attr = node.Attributes.GetNamedItem("Description");
            if (attr != null)
            {
                p.description = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            attr = node.Attributes.GetNamedItem("Value");
            if (attr != null)
            {
                p.value = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            attr = node.Attributes.GetNamedItem("Type");
            if (attr != null)
            {
                // The type is parsed with the invariant culture and written back unformatted, so
                // the integer survives a save and reload; a missing Type leaves the default.
                p.type = int.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            sect.paramss.Add(p);
        }
    }
}
