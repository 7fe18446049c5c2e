#region

using System;
using System.Collections.Specialized;
using System.Xml;

#endregion

namespace DalleMex.Common.Configuration.PublishingServer
{
  ///<summary>
  /// A set of Publishers.  PublishingSession's use these to look up their publisher's configuration, which contains
  /// the definition of the method to execute and the parameters to pass to that method
  ///</summary>
  public class HNPublisherCollection : NameObjectCollectionBase
  {
    ///<summary>
    /// Empty Constructor
    ///</summary>
    public HNPublisherCollection()
    {
    }

    ///<summary>
    /// Create this object from an XML node
    ///</summary>
    ///<param name="node">node containing XML</param>
    public HNPublisherCollection(XmlNode node)
    {
      // Only direct children named "Publisher" are loaded, in document order.
      XmlNodeList listItems = node.SelectNodes("Publisher");

      for (int i = 0; i < listItems.Count; i++)
      {
        HNPublisher item = new HNPublisher(listItems[i]);
        // BaseAdd does not reject a repeated name: it adds a second entry, and lookup by name
        // returns the first. Keys use the base class's default case-insensitive comparison.
        BaseAdd(item.Name, item);
      }
    }

    /// <summary>
    /// Returns an HNPublisher at the specified index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public HNPublisher this[int index]
    {
      get
      {
        // Indexes follow insertion order; an index out of range throws.
        return (HNPublisher) BaseGet(index);
      }
    }

    /// <summary>
    /// Returns an HNPublisher with the specified string 
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public HNPublisher this[String name]
    {
      get
      {
        // An unknown name returns null, not an exception.
        return (HNPublisher) BaseGet(name);
      }
      set
      {
        // Assigning under a different name first removes the entries stored under the old key.
        // BaseSet then overwrites the entry stored under value.Name, or adds one if none exists. A
        // null value throws.
        if (name != value.Name)
          BaseRemove(name);
        BaseSet(value.Name, value);
      }
    }

    ///<summary>
    /// Returns a string array of all publisher names.
    ///</summary>
    public String[] AllPublisherNames
    {
      get
      {
        return BaseGetAllKeys();
      }
    }
  }
}
