// Stand-in for the host's connection hierarchy: Node, ConnGroupNode, ConnHostNode (Quest.Toad.Grouping)
// and ConnHierarchy (Quest.Toad.ConnectionManager.ConnectionHierarchy), kept in the ToadStudio
// connections file layout that the module's file import reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Grouping;

namespace Quest.Toad.Grouping
{
	public abstract class Node
	{
		public abstract string Name { get; }
		public virtual bool IsGroup { get { return false; } }
		public virtual ConnectMediator ConnectOptions { get { return null; } }
	}

	public class ConnHostNode : Node
	{
		private readonly ConnectMediator mediator;

		public ConnHostNode(ConnectMediator mediator)
		{
			this.mediator = mediator;
		}

		public override string Name { get { return mediator.Name; } }
		public override ConnectMediator ConnectOptions { get { return mediator; } }
	}

	public class ConnGroupNode : Node, IEnumerable<Node>
	{
		private readonly List<Node> children = new List<Node>();
		private readonly string name;

		public ConnGroupNode(string name, string description)
		{
			this.name = name;
			Description = description;
		}

		public override string Name { get { return name; } }
		public override bool IsGroup { get { return true; } }
		public string Description { get; private set; }
		/// <summary>Set on a provider's root group: the mediator type of its connections.</summary>
		public Type MediatorType { get; internal set; }
		public int ChildCount { get { return children.Count; } }

		public void Add(Node node)
		{
			children.Add(node);
		}

		public ConnGroupNode AddGroup(string name, string description)
		{
			ConnGroupNode group = new ConnGroupNode(name, description);
			Add(group);
			return group;
		}

		/// <summary>The connection nodes of this group and its subgroups.</summary>
		public IEnumerable<ConnHostNode> Connections
		{
			get { return children.SelectMany(n => n.IsGroup ? ((ConnGroupNode)n).Connections : new[] { (ConnHostNode)n }); }
		}

		public IEnumerator<Node> GetEnumerator()
		{
			return children.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

namespace Quest.Toad.ConnectionManager.ConnectionHierarchy
{
	/// <summary>One root group per registered provider; enumerates the root groups.</summary>
	public class ConnHierarchy : IEnumerable<ConnGroupNode>
	{
		private readonly List<ConnGroupNode> roots = new List<ConnGroupNode>();

		/// <summary>Raised by SignalAdded so the Shell can redraw.</summary>
		public event Action<Node> NodeAdded;

		internal void AddRootGroup(Provider provider)
		{
			roots.Add(new ConnGroupNode(provider.DisplayName, string.Empty) { MediatorType = provider.ConnectMediatorType });
		}

		public ConnGroupNode FindGroup(Type mediatorType)
		{
			return roots.Find(g => g.MediatorType == mediatorType);
		}

		/// <summary>The connection node equal to the mediator (IsEqual) in its provider's group; subgroups when recursive.</summary>
		public Node Find(ConnectMediator mediator, bool recursive)
		{
			ConnGroupNode group = FindGroup(mediator.GetType());
			if (group == null)
				return null;
			IEnumerable<ConnHostNode> nodes = recursive ? group.Connections : group.OfType<ConnHostNode>();
			return nodes.FirstOrDefault(n => n.ConnectOptions.IsEqual(mediator));
		}

		public void SignalAdded(Node node)
		{
			Action<Node> handler = NodeAdded;
			if (handler != null)
				handler(node);
		}

		/// <summary>Reads ToadStudio/ConnectionHierarchy/DbPlatform[@name]/Connections|Groups into the root groups of the same name.</summary>
		public void Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			foreach (XmlElement platform in doc.SelectNodes("/ToadStudio/ConnectionHierarchy/DbPlatform"))
			{
				ConnGroupNode root = roots.Find(g => g.Name == platform.GetAttribute("name"));
				if (root != null)
					LoadGroup(root, platform);
			}
		}

		private static void LoadGroup(ConnGroupNode group, XmlElement element)
		{
			foreach (XmlElement connection in element.SelectNodes("Connections/Connection"))
				group.Add(new ConnHostNode(ConnectMediator.CreateInstance(connection.OuterXml)));
			foreach (XmlElement sub in element.SelectNodes("Groups/Group"))
				LoadGroup(group.AddGroup(sub.GetAttribute("name"), sub.GetAttribute("description")), sub);
		}

		public void Save(string path)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement hierarchy = (XmlElement)doc.AppendChild(doc.CreateElement("ToadStudio")).AppendChild(doc.CreateElement("ConnectionHierarchy"));
			foreach (ConnGroupNode root in roots)
			{
				XmlElement platform = (XmlElement)hierarchy.AppendChild(doc.CreateElement("DbPlatform"));
				platform.SetAttribute("name", root.Name);
				SaveGroup(root, platform);
			}
			doc.Save(path);
		}

		private static void SaveGroup(ConnGroupNode group, XmlElement element)
		{
			XmlDocument doc = element.OwnerDocument;
			XmlElement connections = (XmlElement)element.AppendChild(doc.CreateElement("Connections"));
			XmlElement groups = (XmlElement)element.AppendChild(doc.CreateElement("Groups"));
			foreach (Node node in group)
			{
				if (!node.IsGroup)
				{
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(node.ConnectOptions.Xml);
					connections.AppendChild(doc.ImportNode(xml.DocumentElement, true));
					continue;
				}
				XmlElement sub = (XmlElement)groups.AppendChild(doc.CreateElement("Group"));
				sub.SetAttribute("name", node.Name);
				sub.SetAttribute("description", ((ConnGroupNode)node).Description ?? string.Empty);
				SaveGroup((ConnGroupNode)node, sub);
			}
		}

		public IEnumerator<ConnGroupNode> GetEnumerator()
		{
			return roots.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
