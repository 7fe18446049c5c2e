/*
 * Status strings for queue entries; pending, inprogress, completed and failed match the literals
 * HNQueueInfo writes to item status attributes.
 */
namespace DalleMex.Common.Transformation
{
  public class HNQueueInfoStatus
  {
    public const string Pending    = "pending";
    public const string InProgress = "inprogress";
    public const string Completed  = "completed";
    public const string Failed     = "failed";
    public const string Retry      = "retry";
    public const string Skipped    = "skipped";
    public const string Unselected = "unselected";
    public const string Unsupported = "unsupported";
  }
}
