using System;
using System.Text;

namespace DalleMex.Conversion.Hypertext.Parser
{
  ///-------------------------------------------------------------------------
  /// <summary>
  /// The <c>HnIndexElementCollection</c> class represents a collection of DalleMex index elements. 
  /// </summary>
  /// <remarks>
  /// The name of each element in the collection is used as a key into the
  /// collection and case insensitive.
  /// </remarks>
  ///-------------------------------------------------------------------------
  public class HnIndexElementCollection : HnBaseNamedElementCollection
  {
    ///-------------------------------------------------------------------------
    /// <value>
    /// Gets the element at the specified index (zero-based).
    /// </value>
    ///-------------------------------------------------------------------------
    public HnIndexElement this [int index]
    {
      get { return ((HnIndexElement) this.BaseGet(index)); }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Gets the element associated with the specified key. This is case insensitive.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnIndexElement this [string indexValue]
    {
      get { return ((HnIndexElement) this.BaseGet(indexValue)); }
      set { 
        // The key is taken from the element's attributes, not from the index string, so the stored
        // key can differ from indexValue.
        string key = value.Attributes.Value;
        // When the element's own key differs from the index used, the entry under the old key is
        // removed first, so the element is not left under two keys.
        if (indexValue != key) this.BaseRemove(indexValue); 
        // Stores the element under its own key, adding it if absent and replacing any element
        // already held under that key.
        this.BaseSet(key, value); 
      }
    }


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <c>HnIndexElementCollection</c> class.
    /// </summary>
    ///-------------------------------------------------------------------------
    public HnIndexElementCollection()
    {
    }


    ///-------------------------------------------------------------------------
    /// <value>
    /// A string array that contains all of the ids in the collection.
    /// </value>
    ///-------------------------------------------------------------------------
    public string[] AllIds 
    {
      // Returns the keys, which are the index values taken from each element's attributes.
      get { return (this.BaseGetAllKeys()); }
    }

    ///-------------------------------------------------------------------------
    /// <value>
    /// An <b>HnIndexElement</b> array that contains all of the elements in the collection.
    /// </value>
    ///-------------------------------------------------------------------------
    public HnIndexElement[] AllIndices 
    {
      // The typed array is produced by the base collection; its order follows the stored order.
      get { return ((HnIndexElement[])(this.BaseGetAllValues(typeof(HnIndexElement)))); }
    }


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Adds an element to the end of the collection.
    /// </summary>
    /// <param name="hnIndexElement">
    /// The <b>HnIndexElement</b> to add to the <b>HnIndexElementCollection</b>.
    /// </param>
    ///-------------------------------------------------------------------------
    public void Add(HnIndexElement hnIndexElement)
    {
      // The element is keyed by its attributes' Value, so two elements with the same value cannot
      // both be kept.
      string key = hnIndexElement.Attributes.Value;
      // A duplicate key is ignored without any error; the first element under that key stays in
      // place.
      if (this.BaseGet(key) == null)
      {
        this.BaseAdd(key, hnIndexElement);
      }
    }


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Removes the specified HnIndexElement from the collection.
    /// </summary>
    /// <param name="hnIndexElement">
    /// The HnIndexElement to remove from the HnIndexElementCollection.
    /// </param>
    ///-------------------------------------------------------------------------
    public void Remove(HnIndexElement hnIndexElement)
    {
      // Removal uses the element's current key; if that attribute value changed after adding, a
      // different entry or none is removed.
      this.BaseRemove(hnIndexElement.Attributes.Value);
    }


    ///-------------------------------------------------------------------------
    /// <summary>
    /// Converts the collection to a text (HN) formatted.
    /// </summary>
    /// <returns>
    /// The collection formatted in the text (HN) format.
    /// </returns>
    ///-------------------------------------------------------------------------
    public override string ToHnXml()
    {
      // An empty indent writes each element flush left.
      return (ToHnXml(""));
    }

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Converts the collection to a text (HN) formatted.
    /// </summary>
    /// <param name="indent">
    /// String to be prepended to each line.
    /// </param>
    /// <returns>
    /// The collection formatted in the text (HN) format.
    /// </returns>
    ///-------------------------------------------------------------------------
    public override string ToHnXml(string indent)
    {
      // Elements are written in stored order, each with the same indent; an empty collection
      // yields an empty string.
      StringBuilder xmlStringBuilder = new StringBuilder();
      for (int i = 0, j = this.Count; i < j; i++)
        xmlStringBuilder.Append(this[i].ToHnXml(indent));
      return (xmlStringBuilder.ToString());
    }
  } // HnIndexElementCollection
} // DalleMex.Conversion.Hypertext.Parser
