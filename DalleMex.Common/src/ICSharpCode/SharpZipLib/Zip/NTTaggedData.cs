/*
 * Reads and writes the NTFS extra-data block (tag 10) of a zip entry, which holds three NTFS file
 * times. SetData skips a 4-byte reserved field and walks the sub-records that follow, each a tag
 * and a length. The first tag-1 record of at least 24 bytes supplies the modification, access and
 * creation times, in that order. GetData writes the same layout with one tag-1 record, so its
 * output can be read back by SetData. The property setters reject any DateTime that IsValidValue
 * cannot convert to a file time.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;

namespace ICSharpCode.SharpZipLib.Zip {
	// NTFS filetimes are 64 bit unsigned integers, stored in Intel
	// (least significant byte first) byte order. They determine the
	// number of 1.0E-07 seconds (1/10th microseconds!) past WinNT "epoch",
	// which is "01-Jan-1601 00:00:00 UTC". 28 May 60056 is the upper limit
	public class NTTaggedData : ITaggedData
	{
		/// <summary>
		/// Until SetData or a setter runs, all three times are file time 0, the 1601 epoch
		/// converted to local time.
		/// </summary>
		System.DateTime _lastAccessTime = System.DateTime.FromFileTime(0);
		System.DateTime _lastModificationTime = System.DateTime.FromFileTime(0);
		System.DateTime _createTime = System.DateTime.FromFileTime(0);

		/// <summary>
		/// This fixed tag value identifies the block this class handles.
		/// </summary>
		public short TagID { get { return 10; }	}

		public void SetData(byte[] data, int index, int count)
		{
			using ( MemoryStream ms = new MemoryStream(data, index, count, false) )
			using ( ZipHelperStream helperStream = new ZipHelperStream(ms) )
			{
				// Skips the 4-byte reserved field that comes before the first sub-record.
				helperStream.ReadLEInt();
				
				while ( helperStream.Position < helperStream.Length )
				{
					int ntfsTag = helperStream.ReadLEShort();
					int ntfsLength = helperStream.ReadLEShort();

					if ( ntfsTag == 1 )
					{
						// A tag-1 record shorter than 24 bytes cannot hold three 8-byte times, so
						// parsing stops and the fields keep their earlier values.
						if (ntfsLength < 24)
							break;

						long lastModificationTicks = helperStream.ReadLELong();
						_lastModificationTime = DateTime.FromFileTime(lastModificationTicks);

						long lastAccessTicks = helperStream.ReadLELong();
						_lastAccessTime = DateTime.FromFileTime(lastAccessTicks);

						long createTicks = helperStream.ReadLELong();
						_createTime = DateTime.FromFileTime(createTicks);

						// done
						break;
					}
					else
					{
						// Other sub-tags are skipped by their stated length; for example, tag 2
						// with length 8 moves the position 8 bytes ahead.
						helperStream.Seek(ntfsLength, SeekOrigin.Current);
					}
				}
			}
		}

		public byte[] GetData()
		{
			using ( MemoryStream ms = new MemoryStream() )
			using ( ZipHelperStream helperStream = new ZipHelperStream(ms) )
				{
					// Disposing helperStream leaves ms open; ms is disposed by its own using
					// block.
					helperStream.IsStreamOwner = false;
					helperStream.WriteLEInt(0); // Reserved
					helperStream.WriteLEShort(1); // Tag
					helperStream.WriteLEShort( (short)(3 * 8) ); // Length = 3 x 8.

					// These writes must keep the order SetData reads: modification, then access,
					// then creation.
					helperStream.WriteLELong(_lastModificationTime.ToFileTime());
					helperStream.WriteLELong(_lastAccessTime.ToFileTime());
					helperStream.WriteLELong(_createTime.ToFileTime());

					return ms.ToArray();
				}
		}

		/// <summary>
		/// ToFileTimeUtc throws for dates before 1601 UTC, so a value such as DateTime.MinValue
		/// gives false here.
		/// </summary>
		public static bool IsValidValue(System.DateTime value)
		{
			bool result = true;
			try
			{
				value.ToFileTimeUtc();
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public System.DateTime LastModificationTime
		{
			get { return _lastModificationTime; }
			set 
			{
				if ( !IsValidValue(value) )
				{
					throw new ArgumentOutOfRangeException("value");
				}
				_lastModificationTime = value; 
			}
		}

		public System.DateTime CreateTime
		{
			get { return _createTime; }
			set 
			{
				if ( !IsValidValue(value) )
				{
					throw new ArgumentOutOfRangeException("value");
				}
				_createTime = value; 
			}
		}

		public System.DateTime LastAccessTime
		{
			get { return _lastAccessTime; }
			set 
			{ 
				if ( !IsValidValue(value) )
				{
					throw new ArgumentOutOfRangeException("value");
				}
				_lastAccessTime = value; 
			}
		}


	}
}
