namespace DalleMex.Transformation
{
	/// <summary>
	/// Handler of the transformer's Query*/Post* events.
	/// </summary>
	public delegate void HNTransformationEventHandler(object sender, HNTransformationEventInfo e);
}
