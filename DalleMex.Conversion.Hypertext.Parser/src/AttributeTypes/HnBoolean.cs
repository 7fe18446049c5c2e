/*
 * Holds a three-state flag read from the strings "1" and "0": true, false, or empty when the input
 * is anything else, null included. An empty flag reads as false and ToString returns null for it.
 */
namespace DalleMex.Conversion.Hypertext.Parser.AttributeTypes
{
	public class HnBoolean
	{
		public const string TrueString = "1";
		public const string FalseString = "0";

		public bool IsEmpty {get{return this.isEmpty;}}
	
		private bool boolValue = false;
		public bool Value
		{
			get
			{
				return boolValue;
			}
			// Assigning a value marks the flag as set, even when the value is false, so ToString
			// then returns "1" or "0".
			set
			{
				this.boolValue = value;
				this.isEmpty = false;
			}
		}
	
		protected bool isEmpty = true;
	
		public HnBoolean(string value)
		{
			switch (value)
			{
				case HnBoolean.TrueString:
					this.boolValue = true;
					this.isEmpty = false;
					break;
				case HnBoolean.FalseString:
					this.boolValue = false;
					this.isEmpty = false;
					break;
				default:
					this.Clear();
					break;
			} // end switch
		}

		public virtual void Clear()
		{
			this.boolValue = false;
			this.isEmpty = true;
		}
	
		public override string ToString()
		{
			if (this.isEmpty)
				return null;
			else
				return this.boolValue==true ? HnBoolean.TrueString : HnBoolean.FalseString;
		}
	}
}
