/*
 * Value struct that bundles a node type, an id, a parameter, and subject and body text for one
 * error entry; the constructor fills every field.
 */
namespace HNConfiguration.Model
{
	/// <summary>
	/// 不正なエラーを保持するための構造体.
	/// </summary>
	public struct HNUnsafeError
	{
		public HNNodeTypes NodeType;
		public string Id;
		public string Parameter;
		public string Subject;
		public string Body;

		public HNUnsafeError(HNNodeTypes nodeType, string id,
			string parameter, string subject, string body)
		{
			this.NodeType = nodeType;
			this.Id = id;
			this.Parameter = parameter;
			this.Subject = subject;
			this.Body = body;
		}
	} /* HNUnsafeError */

} /* HNConfiguration.Model */
