using System;
using System.Text;
using System.Collections;

namespace DalleMex.Conversion.Hypertext.Parser
{
	public abstract class HnBaseNodeCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Gets HnNode at the specified index within this collection.
		/// </summary>
		/// <value></value>
		public HnNode this[int index]
		{
			get
			{
				return (HnNode)InnerList[index];
			}
		}

		/// <summary>
		/// Create new HnNode collection object.
		/// </summary>
		public HnBaseNodeCollection()
		{}

		/// <summary>
		/// Gets all the nodes contained in this collection.
		/// </summary>
		/// <value>All nodes.</value>
		public HnNode[] AllNodes
		{
			get
			{
				// A new array each call; changing it does not change the collection.
				return (HnNode[])InnerList.ToArray(typeof(HnNode));
			}
		}

		/// <summary>
		/// Adds the specified HnNode to the end of the collection.
		/// </summary>
		/// <param name="hnNode">The hn node.</param>
		/// <returns></returns>
		public int Add(HnNode hnNode)
		{
			return List.Add(hnNode);
		}

		/// <summary>
		/// Adds the specified HnNodes to the end of the collection.
		/// </summary>
		/// <param name="hnNodes">The hn nodes.</param>
		public void AddRange(HnNode[] hnNodes)
		{
			for (int i = 0, ii = hnNodes.Length; i < ii; i++)
				List.Add(hnNodes[i]);
		}

		/// <summary>
		/// Removes a specified HnNode from the collection.
		/// </summary>
		/// <param name="hnNode">The hn node.</param>
		public void Remove(HnNode hnNode)
		{
			List.Remove(hnNode);
		}

		/// <summary>
		/// Return XML representation of this object.
		/// </summary>
		/// <returns></returns>
		public virtual string ToHnXml()
		{
			StringBuilder xml = new StringBuilder();
			
			for (int i = 0, ii = this.Count; i < ii; i++)
				xml.Append(this[i].ToHnXml());

			return xml.ToString();
		}

		/// <summary>
		/// Return XML representation of this object.
		/// </summary>
		/// <param name="indent">A string used to indent this element (use the empty string to suppress indent).</param>
		/// <returns></returns>
		public virtual string ToHnXml(string indent)
		{
			StringBuilder xml = new StringBuilder();

			for (int i = 0, ii = this.Count; i < ii; i++)
				xml.Append(this[i].ToHnXml(indent));
			
			return xml.ToString();
		}
	}

	/// <summary>
	/// Represents a collection of HnNode objects.
	/// </summary>
	public class HnInlineContents : HnBaseNodeCollection
	{
		/// <summary>
		/// Concatenation of the children's inner text, in collection order, with no separators
		/// added.
		/// </summary>
		internal String InnerText
		{
			get
			{
				StringBuilder innerText = new StringBuilder();
				for (int i = 0, ii = this.Count; i < ii; i++)
				{
					innerText.Append(this[i].InnerText);
				}
				return innerText.ToString();
			}
		}

		/// <summary>
		/// Create new HnNode collection object.
		/// </summary>
		public HnInlineContents() : base()
		{}
		
		/// <summary>
		/// Appends rather than replaces; callers clear the target first when a full copy is wanted.
		/// </summary>
		public void CopyTo(HnInlineContents hnInlineContents)
		{
			for (int i = 0, ii = this.Count; i < ii; i++)
			{
				hnInlineContents.List.Add(this.List[i]);
			}
		}
			  
		/// <summary>
		/// Gets last node.
		/// </summary>
		/// <returns></returns>
		public HnNode GetLastNode()
		{
			// Throws when the collection is empty.
			return (HnNode)InnerList[Count - 1];
		}

		/// <summary>
		/// Typed overloads restrict what can be added to inline contents; the base Add still
		/// accepts any HnNode.
		/// </summary>
		public int Add(HnCharacterElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnTextNode hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnSymbolElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnImageElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnBookmarkElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnCommentElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnFootnoteElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnLinkElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnVmlElement hnNode)
		{
			return List.Add(hnNode);
		}
		public int Add(HnInnerContentElement hnNode)
		{
			return List.Add(hnNode);
		}
	}

	/// <summary>
	/// Vml element contents is the innerText for the Hn element, and must be separated.
	/// </summary>
	public class HnVmlElementContents : HnInlineContents
	{
		public HnVmlElementContents() : base()
		{}

		/// <summary>
		/// Vml contents may also hold paragraphs, which plain inline contents do not offer an
		/// overload for.
		/// </summary>
		public int Add(HnParagraphElement hnNode)
		{
			return List.Add(hnNode);
		}
	}
}
