using System;
using System.Collections;
using System.Xml;

using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer.Databases;

namespace HNConfiguration.Model.PublishingServer
{
	/// <summary>
	/// 設定ノードの基本クラス.
	/// </summary>
	public class HNDatabases : HNElement
	{
		public const string ElementName = "Databases";
		/// <summary>
		/// Other classes in the model compare child XPath strings against this value, so it must
		/// match those literals.
		/// </summary>
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Databases";

		public override string TagName
		{
			get
			{
				return ElementName;
			}
		}

		public override string XPath
		{
			get
			{
				return ElementPath;
			}
		}

		//==========================================================
		// constructor
		//==========================================================
		/// <summary>
		/// コンストラクター.
		/// </summary>
		public HNDatabases() : base()
		{
		}

		/// <summary>
		/// XMLノードから.
		/// </summary>
		/// <param name="cfgNode"></param>
		public HNDatabases(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;

			// Enabled/Disabled
			this.isEnabled = !(cfgNode.LocalName.StartsWith(DisabledPrefix));

			// other nodes
			XmlNodeList nodes = cfgNode.ChildNodes;
			// Children are kept in document order, with comments and unknown nodes mixed in among
			// the Database entries.
			foreach(XmlNode node in nodes)
			{
				switch(node.LocalName)
				{
					case "#comment":
						this.AddChild(new HNComment(node));
						break;
					case "Database":
					// The prefix on the tag sets only isEnabled, and both forms load as the same
					// type.
					case "Disabled_Database":
						this.AddChild(new HNDatabase(node));
						break;
					default:
						this.AddChild(new HNUnknownNode(node));
						break;
				}
			}
		}

		//==========================================================
		// public methods
		//==========================================================

		/// <summary>
		/// CloneNode(true) と等価．
		/// </summary>
		/// <returns>複製されたノード．または null．</returns>
		public HNDatabases Clone()
		{
			// This Clone is deep, so it copies every Database child along with its subtree.
			return (HNDatabases)this.Clone(true);
		}

		/// <summary>
		/// 複製.
		/// deep: To include the subtree of the current node,
		/// including any text and comment nodes;
		/// false to clone only the node itself and its attributes.
		/// </summary>
		/// <returns>複製されたノード．または null．</returns>
		public override HNNode Clone(bool deep)
		{
			HNDatabases copy = new HNDatabases();
			
			// isEnabled
			copy.isEnabled = this.isEnabled;

			// this attributes
			copy.attributes.Clear();
			for(int i = 0, count = this.attributes.Count; i < count; i++)
			{
				copy.attributes.Add(this.attributes[i].Clone());
			}

			// deep copy
			if(deep)
			{
				// Each child is cloned and not shared, so edits to the copy leave the source tree
				// unchanged.
				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					copy.AddChild(this.children[i].Clone(deep));
				}
			}

			return copy;
		}

		//==========================================================
		//==========================================================

		/// <summary>
		/// HNDatabase 要素の配列．
		/// </summary>
		public HNDatabase[] AllDatabaseElements
		{
			get
			{
				// The result is filtered by type, so an index in this array is not a child index
				// and should not be passed to Insert.
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNDatabase)
						list.Add(this.children[i]);
				}

				return (HNDatabase[])list.ToArray(typeof(HNDatabase));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNDatabase hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNDatabase hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNDatabase hnElement)
		{
			this.RemoveChild(hnElement);
		}

		//==========================================================
		// overrides
		//==========================================================

		protected override void check()
		{
		}
	} /* HNDatabases */

} /* HNConfiguration.Model.PublishingServer */
