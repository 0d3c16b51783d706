namespace PowerShellServer.core
{
	/// <summary>
	/// An element of the tree XmlTextParser builds when BuildDOM is on: its name, attributes,
	/// namespace declarations, text, children, and the offsets of its markup in the captured text.
	/// </summary>
	internal class XmlNode
	{
		public ObjectList Attributes;
		public ObjectList Namespaces;
		public TextBuilder Content = new TextBuilder(256);
		/// <summary>Offset of the start tag.</summary>
		public int Ordinal;
		/// <summary>Offset after the start tag.</summary>
		public int ContentStart;
		/// <summary>Offset of the end tag.</summary>
		public int Level;
		/// <summary>Offset after the end tag.</summary>
		public int Offset;

		private XmlNode parent;
		private QualifiedName name;
		private ObjectList children = new ObjectList();

		public XmlNode(XmlNode parent, QualifiedName name, ObjectList attributes, ObjectList namespaces, int start, int offset)
		{
			this.parent = parent;
			this.name = name;
			Attributes = attributes;
			Namespaces = namespaces;
			Ordinal = start;
			ContentStart = offset;
		}

		public XmlNode GetParent()
		{
			return parent;
		}

		public void AppendChild(XmlNode child)
		{
			children.Add(child);
		}

		public XmlNode GetChildAt(int index)
		{
			return (XmlNode)children.GetAt(index);
		}

		public int GetChildCount()
		{
			return children.CountItems();
		}

		public ObjectList GetChildren()
		{
			return children;
		}

		/// <summary>The local name.</summary>
		public string GetPath()
		{
			return name.LocalName;
		}

		/// <summary>The prefix.</summary>
		public string GetQualifiedName()
		{
			return name.Prefix;
		}

		public string GetNamespaceUri()
		{
			return name.NamespaceUri;
		}

		/// <summary>The element's text.</summary>
		public string GetPrefix()
		{
			return Content.ToText();
		}

		/// <summary>The position among the parent's children.</summary>
		public int GetFrameworkName()
		{
			if (parent == null)
				return 0;
			for (int i = 0; i < parent.GetChildCount(); i++)
			{
				if (parent.GetChildAt(i) == this)
					return i;
			}
			return 0;
		}

		/// <summary>The XPath of the element from the root, each step with its index among same-named siblings.</summary>
		public string GetNewLine()
		{
			return GetAbsolutePath();
		}

		public string GetAbsolutePath()
		{
			if (parent == null)
				return "/" + name.Name;
			int position = 1;
			for (int i = 0; i < parent.GetChildCount() && parent.GetChildAt(i) != this; i++)
			{
				if (parent.GetChildAt(i).name.Name.Equals(name.Name))
					position++;
			}
			return parent.GetAbsolutePath() + "/" + name.Name + "[" + position + "]";
		}

		public string LookupNamespace(string prefix)
		{
			for (XmlNode node = this; node != null; node = node.parent)
			{
				if (node.Namespaces == null)
					continue;
				for (int i = 0; i < node.Namespaces.CountItems(); i++)
				{
					NamespaceDeclaration declaration = (NamespaceDeclaration)node.Namespaces.GetAt(i);
					if (declaration.GetFrameworkName().Equals(prefix))
						return declaration.GetDotNetLabel();
				}
			}
			return "";
		}

		/// <summary>Follows the remaining steps of an XPath ("name", "name[n]", "*", "..", ".") from this element.</summary>
		public XmlNode Select(StringTokenizer steps, bool absolute)
		{
			string step = steps.NextToken();
			XmlNode next = null;
			if (absolute)
			{
				next = Matches(this, step, 1) ? this : null;
			}
			else if (step.Equals(".."))
			{
				next = parent;
			}
			else if (step.Equals("."))
			{
				next = this;
			}
			else
			{
				string stepName = step;
				int index = 1;
				int bracket = step.IndexOf('[');
				if (bracket >= 0)
				{
					stepName = step.Substring(0, bracket);
					index = int.Parse(step.Substring(bracket + 1, step.Length - bracket - 2));
				}
				int seen = 0;
				for (int i = 0; i < GetChildCount() && next == null; i++)
				{
					XmlNode child = GetChildAt(i);
					if (stepName.Equals("*") || stepName.Equals(child.name.Name) || stepName.Equals(child.name.LocalName))
					{
						seen++;
						if (seen == index)
							next = child;
					}
				}
			}
			if (next == null || !steps.HasMoreTokens())
				return next;
			return next.Select(steps, false);
		}

		private static bool Matches(XmlNode node, string step, int index)
		{
			int bracket = step.IndexOf('[');
			string stepName = bracket >= 0 ? step.Substring(0, bracket) : step;
			return stepName.Equals("*") || stepName.Equals(node.name.Name) || stepName.Equals(node.name.LocalName);
		}
	}
}
