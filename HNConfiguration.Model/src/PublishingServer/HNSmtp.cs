/*
 * Configuration element for mail settings, with a required Server attribute and four kinds of
 * child elements: Approval, Production, BrokenLink and PublicationError. Each kind is parsed from
 * either its plain or its Disabled_ tag. For each kind the class lists all such children, finds
 * the first enabled one and offers typed insert, add and remove wrappers that go through the
 * HNElement path test. It performs no checks of its own.
 */
using System.Collections;
using System.Xml;

namespace HNConfiguration.Model.PublishingServer
{
	/// <summary>
	/// HNSmtp definition.
	/// </summary>
	public class HNSmtp : HNElement
	{
		public const  string ElementName = "Smtp";
		public const  string ElementPath = "/DallemexConfiguration/PublishingServer/Smtp";

		public override string TagName
		{
			get{ return ElementName; }
		}

		public override string XPath
		{
			get{ return ElementPath; }
		}

       public string Server
        {
            get { return this.attributes["Server"].Value; }
            set { this.attributes["Server"].Value = value; }
        }

		public HNSmtp() : base()
		{
            // Server is not nullable, so it is written even when its value is empty.
            this.attributes.Add(new HNAttribute("Server", false, ".*", ""));
		}

		public HNSmtp(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;
			// The enabled flag and the attributes are read before the children, so a disabled Smtp
			// node still keeps its children.
			this.isEnabled = !cfgNode.LocalName.StartsWith(DisabledPrefix);
			LoadAttributes(cfgNode);
			XmlNodeList children = cfgNode.ChildNodes;
			for(int x = 0, cntX = children.Count; x < cntX; x++)
			{
				string nodeName = children[x].LocalName;
				switch(nodeName)
				{
					case "#comment":
						this.AddChild(new HNComment(children[x]));
						break;
					// Both spellings of each tag go to the same class together with the raw node.
					case "Approval":
					case "Disabled_Approval":
						this.AddChild(new Smtp.HNApproval(children[x]));
						break;
					case "Production":
					case "Disabled_Production":
						this.AddChild(new Smtp.HNProduction(children[x]));
						break;
					case "BrokenLink":
					case "Disabled_BrokenLink":
						this.AddChild(new Smtp.HNBrokenLink(children[x]));
						break;
					case "PublicationError":
					case "Disabled_PublicationError":
						this.AddChild(new Smtp.HNPublicationError(children[x]));
						break;
					// Any other element or text node is kept as an unknown node.
					default:
						this.AddChild(new HNUnknownNode(children[x]));
						break;
				}
			}
		}

		public HNSmtp Clone()
		{
			return (HNSmtp)Clone(true);
		}
		public override HNNode Clone(bool deep)
		{
			// The copy's default Server attribute is cleared so that the cloned attributes take
			// its place; the copy gets a new Id.
			HNSmtp copy = new HNSmtp();

			copy.isEnabled = this.isEnabled;

			copy.attributes.Clear();

			for(int a = 0, cntA = this.attributes.Count; a < cntA; a++)
				copy.attributes.Add(this.attributes[a].Clone());

			// A shallow copy has no Approval, Production, BrokenLink or PublicationError children.
			if(deep)
			{
				for(int e = 0, cntE = this.children.Count; e < cntE; e++)
					copy.AddChild(this.children[e].Clone(deep));
			}

			return copy;
		}

		/// <summary>
		/// Lists every Approval child in child order, enabled or not.
		/// </summary>
		public Smtp.HNApproval[] AllApprovalElements
		{
			get
			{
				ArrayList list = new ArrayList();
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is Smtp.HNApproval)
						list.Add(this.children[i]);
				return (Smtp.HNApproval[])list.ToArray(typeof(Smtp.HNApproval));
			}
		}

		/// <summary>
		/// Returns the first enabled Approval in child order, so when several are enabled the
		/// earlier one wins and moving children changes which one is active. Returns null when
		/// there is none or all are disabled.
		/// </summary>
		public Smtp.HNApproval GetActiveApprovalElement()
		{
			for(int i = 0, cnt = this.children.Count; i < cnt; i++)
			{
				if(this.children[i] is Smtp.HNApproval && this.children[i].IsEnabled)
					return (Smtp.HNApproval)this.children[i];
			}

			return null;
		}

		/// <summary>
		/// InsertChild throws for an index outside 0 to Count-1 or for a duplicate; a path mismatch
		/// returns false, which is discarded here.
		/// </summary>
		public void Insert(int index, Smtp.HNApproval hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// An Approval that is already a child moves to the end of the child list.
		/// </summary>
		public void Add(Smtp.HNApproval hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Nothing is reported when the node is not a child or the path test fails.
		/// </summary>
		public void Remove(Smtp.HNApproval hnElement)
		{
			RemoveChild(hnElement);
		}

		/// <summary>
		/// Lists every Production child in child order, enabled or not.
		/// </summary>
		public Smtp.HNProduction[] AllProductionElements
		{
			get
			{
				ArrayList list = new ArrayList();
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is Smtp.HNProduction)
						list.Add(this.children[i]);
				return (Smtp.HNProduction[])list.ToArray(typeof(Smtp.HNProduction));
			}
		}

		/// <summary>
		/// Returns the first enabled Production in child order, or null when there is none.
		/// </summary>
		public Smtp.HNProduction GetActiveProductionElement()
		{
			for(int i = 0, cnt = this.children.Count; i < cnt; i++)
			{
				if(this.children[i] is Smtp.HNProduction && this.children[i].IsEnabled)
					return (Smtp.HNProduction)this.children[i];
			}

			return null;
		}

		/// <summary>
		/// Subject to the same InsertChild index and duplicate rules as the Approval overload.
		/// </summary>
		public void Insert(int index, Smtp.HNProduction hnElement)
		{
			InsertChild(index, hnElement);
		}

		public void Add(Smtp.HNProduction hnElement)
		{
			AddChild(hnElement);
		}

		public void Remove(Smtp.HNProduction hnElement)
		{
			RemoveChild(hnElement);
		}

		/// <summary>
		/// Lists every BrokenLink child in child order, enabled or not.
		/// </summary>
		public Smtp.HNBrokenLink[] AllBrokenLinkElements
		{
			get
			{
				ArrayList list = new ArrayList();
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is Smtp.HNBrokenLink)
						list.Add(this.children[i]);
				return (Smtp.HNBrokenLink[])list.ToArray(typeof(Smtp.HNBrokenLink));
			}
		}

		/// <summary>
		/// Returns the first enabled BrokenLink in child order, or null when there is none.
		/// </summary>
		public Smtp.HNBrokenLink GetActiveBrokenLinkElement()
		{
			for(int i = 0, cnt = this.children.Count; i < cnt; i++)
			{
				if(this.children[i] is Smtp.HNBrokenLink && this.children[i].IsEnabled)
					return (Smtp.HNBrokenLink)this.children[i];
			}

			return null;
		}

		/// <summary>
		/// Subject to the same InsertChild index and duplicate rules as the other overloads.
		/// </summary>
		public void Insert(int index, Smtp.HNBrokenLink hnElement)
		{
			InsertChild(index, hnElement);
		}

		public void Add(Smtp.HNBrokenLink hnElement)
		{
			AddChild(hnElement);
		}

		public void Remove(Smtp.HNBrokenLink hnElement)
		{
			RemoveChild(hnElement);
		}

		/// <summary>
		/// Lists every PublicationError child in child order, enabled or not.
		/// </summary>
		public Smtp.HNPublicationError[] AllHNPublicationErrorElements
		{
			get
			{
				ArrayList list = new ArrayList();
				for(int i = 0, cnt = this.children.Count; i < cnt;i++)
					if(this.children[i] is Smtp.HNPublicationError)
						list.Add(this.children[i]);
				return (Smtp.HNPublicationError[])list.ToArray(typeof(Smtp.HNPublicationError));
			}
		}

		/// <summary>
		/// Returns the first enabled PublicationError in child order, or null when there is none.
		/// </summary>
		public Smtp.HNPublicationError GetActiveHNPublicationErrorElement()
		{
			for(int i = 0, cnt = this.children.Count; i < cnt; i++)
			{
				if(this.children[i] is Smtp.HNPublicationError && this.children[i].IsEnabled)
					return (Smtp.HNPublicationError)this.children[i];
			}

			return null;
		}

		/// <summary>
		/// Subject to the same InsertChild index and duplicate rules as the other overloads.
		/// </summary>
		public void Insert(int index, Smtp.HNPublicationError hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// A PublicationError that is already a child moves to the end.
		/// </summary>
		public void Add(Smtp.HNPublicationError hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// The result of RemoveChild is discarded.
		/// </summary>
		public void Remove(Smtp.HNPublicationError hnElement)
		{
			RemoveChild(hnElement);
		}

		/// <summary>
		/// This method is used to check the logical correctness of this element.
		/// </summary>
		protected override void check()
		{
		}
	}
}
