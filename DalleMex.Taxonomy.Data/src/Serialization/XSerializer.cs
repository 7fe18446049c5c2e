/*
 * Wraps XmlSerializer to read and write objects from files, streams, XML readers and in-memory XML
 * documents. Types whose direct base class is CollectionBase get a serializer whose root element
 * is named after the type and placed in a fixed namespace, and DeserializeCollectionBase reads
 * that same shape back. Each method that takes or opens a file, stream, writer or reader closes it
 * before returning, so callers cannot reuse it afterwards. Most failures come back as a plain
 * Exception built from the caught exception's message.
 */
namespace DalleMex.Taxonomy.Data.Serialization {
  using System;
  using System.Collections;
  using System.Data;
  using System.IO;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  public class XSerializer {
    public XSerializer() { }

    /// <summary>
    /// Only the runtime type of source is used. The instance is replaced by the deserialized
    /// object, so callers must use the return value. A null source throws before the file is
    /// opened.
    /// </summary>
    public static object Deserialize(string path, object source) {
      XmlSerializer serializer = new XmlSerializer(source.GetType());
      // Unknown elements raise this event rather than failing, and the handler below skips them.
      serializer.UnknownElement += new XmlElementEventHandler(ser_UnknownElement);
      StreamReader reader = new StreamReader(path);
      try {
        source = serializer.Deserialize(reader);
      } catch (Exception e) {
        reader.DiscardBufferedData();
        reader.Close();
        // Rethrows as a plain Exception with the caught message and inner exception, so callers
        // cannot see the caught exception's type.
        throw new Exception(e.Message, e.InnerException);
      } finally {
        reader.DiscardBufferedData();
        reader.Close();
      }
      return source;
    }
    /// <summary>
    /// Copies the reader's current element, including its own tag, into a memory buffer and
    /// deserializes from there. The reader is closed as a side effect, so the caller must position
    /// it on the wanted element and cannot read on afterwards.
    /// </summary>
    public static object Deserialize(XmlReader reader, object source) {
      XmlSerializer serializer = new XmlSerializer(source.GetType());
      System.IO.MemoryStream buf;
      System.IO.StreamWriter writer = null;
      try {
        reader.MoveToContent();
        string outerXml = reader.ReadOuterXml();
        reader.Close();
        buf = new System.IO.MemoryStream();
        writer = new System.IO.StreamWriter(buf);
        writer.Write(outerXml);
        writer.Flush();
        // Rewinds to the start. Without this the serializer would read from the end and find no
        // root element.
        buf.Position = 0;
        source = serializer.Deserialize(buf);
        buf.Close();
        writer.Close();
      } catch (InvalidOperationException e) {
        if (reader.ReadState != ReadState.Closed) {
          reader.Close();
        }
        if (writer != null) {
          writer.Close();
        }
        throw new Exception("error deserializing object from xml reader", e);
      } finally {
        if (reader.ReadState != ReadState.Closed) {
          reader.Close();
        }
        if (writer != null) {
          writer.Close();
        }
      }
      return source;
    }
    /// <summary>
    /// Flushes and closes the writer whether or not serialization succeeds. Any failure becomes a
    /// generic message with no inner exception.
    /// </summary>
    public static void Serialize(ref StreamWriter writer, object source, XmlSerializer ser) {
      try {
        ser.Serialize(writer, source);
      } catch {
        /// close the file
        writer.Flush();
        writer.Close();
        throw new Exception("could not serialize object");
      } finally {
        /// close the file
        writer.Flush();
        writer.Close();
      }
    }
    /// <summary>
    /// The stream is closed on return, but MemoryStream.ToArray still returns its bytes after
    /// closing.
    /// </summary>
    public static void Serialize(ref MemoryStream writer, object source, XmlSerializer ser) {
      try {
        ser.Serialize(writer, source);
      } catch {
        writer.Flush();
        writer.Close();
        throw new Exception("could not serialize object");
      } finally {
        writer.Flush();
        writer.Close();
      }
    }
    public static void Serialize(string path, object source) {
      Serialize(path, source, source.GetType());
    }
    /// <summary>
    /// Creates or overwrites the file at path. The overload above closes it.
    /// </summary>
    public static void Serialize(string path, object source, Type type) {
      XmlSerializer ser = new XmlSerializer(type);
      StreamWriter writer = new StreamWriter(path);
      Serialize(ref writer, source, ser);
    }
    /// <summary>
    /// BaseType is compared exactly, so only classes that derive directly from CollectionBase take
    /// the collection path. A class one level further down uses the default serializer.
    /// </summary>
    public static XmlDocument SerializeToXml(object source) {
      Type type = source.GetType();
      MemoryStream writer = null; XmlSerializer serializer = null;
      XmlDocument xmlDocument = new XmlDocument();
      try {
        writer = new MemoryStream();
        if (type.BaseType == typeof(CollectionBase)) {
          serializer = CreateXmlCollectionBaseSerializer(type);
        } else {
          serializer = new XmlSerializer(type, "http://www.vendor.example");
        }
        // With no byte-order mark, no marker character ends up at the front of the decoded string
        // that LoadXml parses.
        XmlTextWriter xmlWriter = new XmlTextWriter(writer, new System.Text.UTF8Encoding(false));
        serializer.Serialize(xmlWriter, source);
        writer = (MemoryStream)xmlWriter.BaseStream;
        string xml = System.Text.UTF8Encoding.UTF8.GetString(writer.ToArray());
        xmlDocument.LoadXml(xml.Trim());
      } catch (Exception e) {
        throw new Exception(e.Message, e.InnerException);
      } finally {
        if (writer != null) {
          writer.Flush();
          writer.Close();
        }
      }
      return xmlDocument;
    }
    /// <summary>
    /// Follows the same steps as SerializeToXml but loads the result into an XmlDataDocument.
    /// </summary>
    public static XmlDataDocument SerializeToXmlDataDocument(object source) {
      Type type = source.GetType();
      MemoryStream writer = null; XmlSerializer serializer = null;
      XmlDataDocument xmlDocument = new XmlDataDocument();
      try {
        writer = new MemoryStream();
        if (type.BaseType == typeof(CollectionBase)) {
          serializer = CreateXmlCollectionBaseSerializer(type);
        } else {
          serializer = new XmlSerializer(type, "http://www.vendor.example");
        }
        XmlTextWriter xmlWriter = new XmlTextWriter(writer, new System.Text.UTF8Encoding(false));
        serializer.Serialize(xmlWriter, source);
        writer = (MemoryStream)xmlWriter.BaseStream;
        string xml = System.Text.UTF8Encoding.UTF8.GetString(writer.ToArray());
        xmlDocument.LoadXml(xml.Trim());
      } catch (Exception e) {
        throw new Exception(e.Message, e.InnerException);
      } finally {
        if (writer != null) {
          writer.Flush();
          writer.Close();
        }
      }
      return xmlDocument;
    }
    public static XmlSerializer CreateXmlCollectionBaseSerializer(Type type, string root) {
      XmlRootAttribute xmlRootAttribute = new XmlRootAttribute();
      xmlRootAttribute.Namespace = "http://www.vendor.example";
      xmlRootAttribute.ElementName = root;
      return new XmlSerializer(type, xmlRootAttribute);
    }
    /// <summary>
    /// Uses the type's short name as the root, e.g. a class named TermCollection serializes as a
    /// TermCollection element.
    /// </summary>
    public static XmlSerializer CreateXmlCollectionBaseSerializer(Type type) {
      return CreateXmlCollectionBaseSerializer(type, type.Name);
    }
    /// <summary>
    /// Expects the shape written by the collection serializer. A file whose root differs in name or
    /// namespace fails and is rethrown as a plain Exception.
    /// </summary>
    public static object DeserializeCollectionBase(string path, Type type) {
      object source = null;
      XmlRootAttribute xmlRootAttribute = new XmlRootAttribute();
      xmlRootAttribute.Namespace = "http://www.vendor.example";
      xmlRootAttribute.ElementName = type.Name;
      XmlSerializer serializer = new XmlSerializer(type, xmlRootAttribute);
      StreamReader reader = new StreamReader(path);
      try {
        source = serializer.Deserialize(reader);
      } catch (Exception e) {
        reader.DiscardBufferedData();
        reader.Close();
        throw new Exception(e.Message, e.InnerException);
      } finally {
        reader.DiscardBufferedData();
        reader.Close();
      }
      return source;
    }
    /// <summary>
    /// Reads the unknown element's name into a local and returns. Nothing is thrown or recorded, so
    /// such elements are skipped.
    /// </summary>
    private static void ser_UnknownElement(object sender, XmlElementEventArgs e) {
      string message = e.Element.Name;
    }
  }
}
