namespace DalleMex.Transformation
{
	/// <summary>
	/// A bookmark of a hypertext topic: its name and the text it marks.
	/// </summary>
	public class HNBookmark
	{
		public string Name;
		public string Value;

		public HNBookmark(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}
}
