/*
 * A tree node filled from XML through IXmlSerializable, whose ReadXml builds the whole subtree by
 * recursing into child elements. Its properties also carry JsonFx names for JSON mapping. Name,
 * Data and Action describe one node. Children holds the subtree and is created on first use. The
 * read-only helpers ContainesNode and GetParentNodeForChild walk the tree recursively, and
 * WriteString renders it as indented text for debugging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.objectmodel
{
	/// <summary>
	/// Describes difference tre as Tree.
	/// </summary>
	[XmlRootAttribute("node")]
	public class DifferenceTreeNode : IXmlSerializable
	{
		#region Public Aliases

		[JsonName("action")]
		public NodeActions Action { get; set; }
		[JsonName("name")]
		public string Name { get; set; }

		[JsonName("data")]
		public string Data { get; set; }

		/// <summary>
		/// The getter creates an empty list on first access, so callers can Add without a null
		/// check.
		/// </summary>
		[JsonName("children")]
		public List<DifferenceTreeNode> Children
		{
			get
			{
				if ( _children == null )
				{
					_children = new List<DifferenceTreeNode>();
				}
				return _children;
			}
			set
			{
				_children = value;
			}
		}

		/// <summary>
		/// Reads the backing field directly so that counting never allocates the child list.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public int ChildCount
		{
			get
			{
				return _children == null ? 0 : _children.Count;
			}
		}

		/// <summary>
		/// Returns the first direct child with this name, or null when there are no children or no
		/// match.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public DifferenceTreeNode this[string name]
		{
			get
			{
				if ( _children == null )
				{
					return null;
				}

				return _children.FirstOrDefault(node => node.Name == name);
			}
		}

		#endregion

		#region Variables

		private List<DifferenceTreeNode> _children;

		#endregion

		/// <summary>
		/// A nestingLevel of 0 checks only this node, and a positive value allows that many levels
		/// below it. A negative value searches the whole subtree.
		/// </summary>
		public bool ContainesNode(string nodeName, int nestingLevel = 0)
		{
			if ( Name == nodeName )
			{
				return true;
			}
			if ( nestingLevel != 0 && ChildCount > 0 )
			{
				foreach ( DifferenceTreeNode child in _children )
				{
					// With nestingLevel 1, children are checked with 0, so only they are compared.
					// A negative level stays -1 at every depth.
					if ( child.ContainesNode(nodeName, nestingLevel > 0 ? nestingLevel - 1 : -1) )
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets parent node for child with specified name and data.
		/// </summary>
		/// <returns>Name of parent to which should be appended child element.</returns>
		public DifferenceTreeNode GetParentNodeForChild(string childName, string childData)
		{
			if ( ChildCount > 0 )
			{
				// check current level for the element
				foreach ( DifferenceTreeNode child in _children )
				{
					if ( child.Name == childName && child.Data == childData )
					{
						return this;
					}
				}

				// go throw children of this nine
				DifferenceTreeNode someNode = null;
				// Searches only after the whole current level has failed, so a match nearer the
				// top wins. Among deeper matches, the one reached first depth-first is returned.
				foreach ( DifferenceTreeNode child in _children )
				{
					if ( child.ChildCount > 0 )
					{
						someNode = child.GetParentNodeForChild(childName, childData);
						if ( someNode != null )
						{
							return someNode;
						}
					}
				}
			}

			return null;
		}

		#region IXmlSerializable implementation

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads all node's data.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// Falls back to the element's own tag when there is no name attribute.
			Name = reader.GetAttribute("name");
			if ( Name == null )
			{
				Name = reader.Name;
			}

			string attrValue = reader.GetAttribute("action");
			if ( !string.IsNullOrEmpty(attrValue) )
			{
				// Enum.Parse throws if the attribute text is not a NodeActions member name.
				Action = (NodeActions)Enum.Parse(typeof(NodeActions), attrValue);
			}

			Data = reader.GetAttribute("data");

			// IsEmptyElement must be read before Read() moves the reader off the start tag; an
			// empty element has no end tag to consume.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.Read();
			if ( isEmptyElement )
			{
				return;
			}


			// Text content overrides any data attribute.
			if ( reader.NodeType == XmlNodeType.Text )
			{
				Data = reader.ReadString();
			}
			else if ( reader.NodeType == XmlNodeType.EndElement )
			{
				// For <x></x> with no data attribute, Data becomes an empty string rather than
				// staying null.
				if ( Data == null )
				{
					Data = string.Empty;
				}
			}
			else
			{
				// Each child's ReadXml consumes its own element through its end tag, which leaves
				// the reader on the next sibling or on this element's end tag.
				while ( reader.NodeType != XmlNodeType.EndElement )
				{
					var diffNode = new DifferenceTreeNode();
					diffNode.ReadXml(reader);
					Children.Add(diffNode);
				}
			}

			// Consumes this element's closing tag so the caller's loop continues at the next
			// sibling.
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
		}

		#endregion

		#region Debug

		public void WriteString(StringBuilder sb, int level)
		{
			sb.Append(string.Format("[Node: Action='{0}', Name='{1}', Data='{2}'", Action, Name, Data));
			if ( ChildCount > 0 )
			{
				foreach ( DifferenceTreeNode child in Children )
				{
					sb.AppendLine();
					// Children are indented one tab deeper than their parent. The closing bracket
					// goes back to the parent's indent on its own line.
					sb.Append('\t', level + 1);
					child.WriteString(sb, level + 1);
				}
				sb.AppendLine();
				sb.Append('\t', level);
			}
			sb.Append("]");
		}

		#endregion
	}
}
