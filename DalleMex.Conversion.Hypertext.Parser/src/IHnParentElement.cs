/*
 * Lets code read, replace and remove an element's child nodes.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{	
	public interface IHnParentElement
	{
		HnNode[] Children {get; set;}
	    void RemoveChild(HnNode childNode);
	}
}
