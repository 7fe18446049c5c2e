/*
 * A plain Exception subclass, offering a parameterless constructor and one that takes a message.
 */
using System;

namespace ICSharpCode.SharpZipLib
{
  public class ZipException : Exception
  {
    public ZipException()
    {
    }

    public ZipException(string msg) : base(msg)
    {
    }
  }
}
