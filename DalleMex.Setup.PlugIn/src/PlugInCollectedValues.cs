/*
 * Hashtable whose Add overwrites a key's stored non-null value instead of throwing on a duplicate
 * key.
 */
using System.Collections;

namespace DalleMex.Setup.PlugIn
{
	public class PlugInCollectedValues : Hashtable
	{
		#region Methods


		public override void Add(object key,object value)
		{
			// Hashtable's indexer returns null for a missing key, so new keys go through the base
			// Add.
			if (this[key] == null) 
			{
				base.Add (key, value);
			}
			else
			{
				this[key] = value;
			}
		}
		#endregion Methods

	}
}
