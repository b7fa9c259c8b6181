/*
 * XML form of a condition tree. ReadXml loads the whole element into an XmlDocument and keeps a
 * description child as text. It turns each other child into a condition through ParsePrerequisite,
 * which picks one parser per condition type by element name. Parsers for composite elements call
 * ParsePrerequisite again for their own children. WriteXml does the reverse through
 * WritePrerequisite, writing the same element names and attributes the parsers read. Confirm
 * delegates to the parsed condition.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using com.fenbenix.td.core;

namespace com.fenbenix.td.prerequisits
{
    [Serializable]
    public class PrerequisiteSL : BasePrerequisite, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// A fresh instance has an empty description and the base condition, so before ReadXml it
        /// confirms any non-null argument.
        /// </summary>
        public PrerequisiteSL()
        {
            Description = String.Empty;
            Prerequisite = new BasePrerequisite();
        }

        #endregion

        #region Overrides

        public override Boolean Confirm(Object args)
        {
            // A null Prerequisite, which ParsePrerequisite returns for an unknown element name,
            // makes every check fail.
            return Prerequisite != null ? Prerequisite.Confirm(args) : false;
        }

        #endregion

        #region Properties

        public String Description { get; private set; }

        public BasePrerequisite Prerequisite
        {
            get;
            private set;
        }

        #endregion

        #region IXmlSerializable implementation

        /// <summary>
        /// No schema is supplied; ReadXml and WriteXml define the format between them.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // ReadOuterXml consumes the whole element with its children and moves the reader past
            // it. The parsing below therefore works on a detached DOM copy.
            reader.MoveToContent();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(reader.ReadOuterXml());
            // The loaded text is exactly one element, so FirstChild is that element. Its child
            // nodes are the description and the condition.
            XmlNode root = doc.FirstChild;
            if (root != null)
            {
                foreach (XmlNode node in root)
                {
                    switch (node.Name)
                    {
                        case "description":
                            Description = node.InnerText;
                            break;
                        default:
                            // Every other child node goes through ParsePrerequisite. A later node
                            // replaces an earlier one, and a name the parser doesn't know stores
                            // null.
                            Prerequisite = ParsePrerequisite(node);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads an if element. The type attribute names a CompareTypes member, property names the
        /// member to read, and value is the text to compare against. A missing attribute leaves the
        /// constructor default: Equals, or a null name or value.
        /// </summary>
        PropertyPrerequisite ParsePropertyPrerequisite(XmlNode node)
        {
            PropertyPrerequisite result = new PropertyPrerequisite();

            XmlAttribute attr = node.Attributes["type"];
            if (attr != null)
            {
                // An unknown type name falls back to Equals instead of failing the whole parse.
                try
                {
                    result.CompareType = (CompareTypes)Enum.Parse(typeof(CompareTypes), attr.Value);
                }
                catch
                {
                    result.CompareType = CompareTypes.Equals;
                }
            }
            attr = node.Attributes["property"];
            if (attr != null)
            {
                result.PropertyName = attr.Value;
            }
            attr = node.Attributes["value"];
            if (attr != null)
            {
                result.Value = attr.Value;
            }

            return result;
        }

        /// <summary>
        /// Reads if_any as Any and every other name as All. The collection attribute is optional.
        /// The select and condition children each hold a nested condition, and only the first child
        /// node of each is parsed.
        /// </summary>
        CollectionPrerequisite ParseCollectionPrerequisite(XmlNode node)
        {
            CollectionPrerequisite result = new CollectionPrerequisite();
            if (node.Name == "if_any")
            {
                result.SelectType = SelectTypes.Any;
            }
            else
            {
                result.SelectType = SelectTypes.All;
            }

            XmlAttribute attr = node.Attributes["collection"];
            if (attr != null)
            {
                result.CollectionName = attr.Value;
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "select":
                        // A missing select leaves SelectPrerequisite null, so every element is
                        // selected. A condition element without children keeps the default base
                        // check.
                        if (child.ChildNodes.Count > 0)
                        {
                            result.SelectPrerequisite = ParsePrerequisite(child.FirstChild);
                        }
                        break;
                    case "condition":
                        if (child.ChildNodes.Count > 0)
                        {
                            result.ItemPrerequisite = ParsePrerequisite(child.FirstChild);
                        }
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// The element name sets the logic, and every child node becomes an item in document order.
        /// </summary>
        PrerequisiteContainer ParsePrerequisiteContainer(XmlNode node)
        {
            PrerequisiteContainer result = new PrerequisiteContainer();
            switch (node.Name)
            {
                case "and":
                    result.Logic = LogicTypes.AND;
                    break;
                case "or":
                    result.Logic = LogicTypes.OR;
                    break;
                case "xor":
                    result.Logic = LogicTypes.XOR;
                    break;
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                result.Items.Add(ParsePrerequisite(child));
            }
            return result;
        }
        
        /// <summary>
        /// Reads a get element. The property attribute names the member to fetch, and the first
        /// child node, if any, is the condition applied to its value.
        /// </summary>
        PropertySelector ParsePropertySelector(XmlNode node)
        {
            PropertySelector result = new PropertySelector();
            XmlAttribute attr = node.Attributes["property"];
            if (attr != null)
            {
                result.PropertyName = attr.Value;
            }

            XmlNode child = node.FirstChild;
            if (child != null)
            {
                result.Prerequisite = ParsePrerequisite(child);
            }

            return result;
        }

        /// <summary>
        /// The element name itself is the value, so only the names true and false reach here.
        /// </summary>
        FixedPrerequisite ParseFixedPrerequisite(XmlNode node)
        {
            FixedPrerequisite result = new FixedPrerequisite();
            result.Result = Boolean.Parse(node.Name);
            return result;
        }

        /// <summary>
        /// Reads a progress element. The levelkey attribute is the level to compare progress with,
        /// and type is the comparison, falling back to Equals when unknown.
        /// </summary>
        ProfileProgressPrepequisite ParseProfileProgressPrepequisite(XmlNode node)
        {
            ProfileProgressPrepequisite result = new ProfileProgressPrepequisite();
            XmlAttribute attr = node.Attributes["levelkey"];
            if (attr != null)
            {
                result.LevelKey = attr.Value;
            }
            attr = node.Attributes["type"];
            if (attr != null)
            {
                try
                {
                    result.CompareType = (CompareTypes)Enum.Parse(typeof(CompareTypes), attr.Value);
                }
                catch
                {
                    result.CompareType = CompareTypes.Equals;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a card element. A missing or unknown key becomes Cards.None. The indeck attribute
        /// is not guarded, so a value Boolean.Parse rejects throws out of the parse.
        /// </summary>
        CardPrerequisite ParseCardPrerequisite(XmlNode node)
        {
            CardPrerequisite result = new CardPrerequisite();

            XmlAttribute attr = node.Attributes["key"];
            if (attr != null)
            {
                try
                {
                    result.Key = (Cards)Enum.Parse(typeof(Cards), attr.Value);
                }
                catch
                {
                    result.Key = Cards.None;
                }
            }
            else
            {
                result.Key = Cards.None;
            }

            attr = node.Attributes["indeck"];
            if (attr != null)
            {
                result.InDeck = Boolean.Parse(attr.Value);
            }

            return result;
        }

        /// <summary>
        /// Maps element names to parsers. Names are matched case-sensitively, and an unknown name
        /// returns null.
        /// </summary>
        BasePrerequisite ParsePrerequisite(XmlNode node)
        {
            switch (node.Name)
            {
                case "if":
                    return ParsePropertyPrerequisite(node);
                case "if_all":
                case "if_any":
                    return ParseCollectionPrerequisite(node);
                case "and":
                case "or":
                case "xor":
                    return ParsePrerequisiteContainer(node);
                case "get":
                    return ParsePropertySelector(node);
                case "true":
                case "false":
                    return ParseFixedPrerequisite(node);
                case "progress":
                    return ParseProfileProgressPrepequisite(node);
                case "card":
                    return ParseCardPrerequisite(node);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the inner content is written here; XmlSerializer writes the enclosing element
        /// around it. Description is non-null after construction, so the description element is
        /// normally written even when empty.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (Description != null)
            {
                writer.WriteElementString("description", Description);
            }
            if (Prerequisite != null)
            {
                WritePrerequisite(writer, Prerequisite);
            }
        }

        /// <summary>
        /// Writes one condition as the element that ParsePrerequisite reads back.
        /// </summary>
        void WritePrerequisite(XmlWriter writer, BasePrerequisite pr)
        {
            if (pr is ProfileProgressPrepequisite)
            {
                ProfileProgressPrepequisite p = pr as ProfileProgressPrepequisite;
                writer.WriteStartElement("progress");
                if (!String.IsNullOrEmpty(p.LevelKey))
                {
                    writer.WriteAttributeString("levelkey", p.LevelKey);
                }
                // The type attribute is always written, even for Equals, while an empty level key
                // is left out.
                writer.WriteAttributeString("type", p.CompareType.ToString());
                writer.WriteEndElement();
            }
            else if (pr is CardPrerequisite)
            {
                CardPrerequisite p = pr as CardPrerequisite;
                writer.WriteStartElement("card");
                writer.WriteAttributeString("key", p.Key.ToString());
                // The bool is written in lower case, so True becomes true.
                writer.WriteAttributeString("indeck", p.InDeck.ToString().ToLowerInvariant());
                writer.WriteEndElement();
            }
            else if (pr is PropertyPrerequisite)
            {
                PropertyPrerequisite p = pr as PropertyPrerequisite;
                writer.WriteStartElement("if");
                if (!String.IsNullOrEmpty(p.PropertyName))
                {
                    writer.WriteAttributeString("property", p.PropertyName);
                }
                writer.WriteAttributeString("type", p.CompareType.ToString());
                // A null Value is written as the literal {null}, the same text Confirm uses for a
                // null string member. After reading back, a check that a null string member equals
                // null still holds.
                writer.WriteAttributeString("value", p.Value != null ? p.Value : "{null}");
                writer.WriteEndElement();
            }
            else if (pr is PropertySelector)
            {
                PropertySelector p = pr as PropertySelector;
                writer.WriteStartElement("get");
                if (!String.IsNullOrEmpty(p.PropertyName))
                {
                    writer.WriteAttributeString("property", p.PropertyName);
                }
                if (p.Prerequisite != null)
                {
                    WritePrerequisite(writer, p.Prerequisite);
                }
                writer.WriteEndElement();
            }
            else if (pr is CollectionPrerequisite)
            {
                CollectionPrerequisite p = pr as CollectionPrerequisite;
                if (p.SelectType == SelectTypes.All)
                {
                    writer.WriteStartElement("if_all");
                }
                else
                {
                    writer.WriteStartElement("if_any");
                }

                if (!String.IsNullOrEmpty(p.CollectionName))
                {
                    writer.WriteAttributeString("collection", p.CollectionName);
                }

                if (p.SelectPrerequisite != null)
                {
                    writer.WriteStartElement("select");
                    WritePrerequisite(writer, p.SelectPrerequisite);
                    writer.WriteEndElement();
                }

                // A default base check matches no branch and writes nothing. This emits an empty
                // condition element, which the parser reads back as that same default.
                if (p.ItemPrerequisite != null)
                {
                    writer.WriteStartElement("condition");
                    WritePrerequisite(writer, p.ItemPrerequisite);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            else if (pr is PrerequisiteContainer)
            {
                PrerequisiteContainer p = pr as PrerequisiteContainer;
                // Logic picks the element name, and ParsePrerequisiteContainer reads the logic
                // back from that name.
                switch (p.Logic)
                {
                    case LogicTypes.AND:
                        writer.WriteStartElement("and");
                        break;
                    case LogicTypes.OR:
                        writer.WriteStartElement("or");
                        break;
                    case LogicTypes.XOR:
                        writer.WriteStartElement("xor");
                        break;
                }

                if (p.Items != null && p.Items.Count > 0)
                {
                    foreach (BasePrerequisite it in p.Items)
                    {
                        WritePrerequisite(writer, it);
                    }
                }
                writer.WriteEndElement();
            }
            else if (pr is FixedPrerequisite)
            {
                FixedPrerequisite p = pr as FixedPrerequisite;
                // The element name is the lower-case result, true or false, matching the names
                // ParsePrerequisite dispatches on.
                writer.WriteStartElement(p.Result.ToString().ToLowerInvariant());
                writer.WriteEndElement();
            }
        }
        #endregion
    }

}
