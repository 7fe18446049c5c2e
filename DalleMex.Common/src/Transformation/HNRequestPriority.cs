namespace DalleMex.Common.Transformation
{
  /// <summary>
  /// Request prority class.  In DalleMex this class is implemented to return 0 - 3, in addition to a "Multi" setting.  
  /// </summary>
  public class HNRequestPriority
  {
    private int priority;

    ///<summary>
    ///Constructor
    ///</summary>
    ///<param name="priority"></param>
    private HNRequestPriority(int priority)
    {
      this.priority = priority;
    }

    ///<summary>
    ///Multi   
    ///</summary>
    public static readonly HNRequestPriority Multi = new HNRequestPriority(0);
    ///<summary>
    ///Low
    ///</summary>
    public static readonly HNRequestPriority Low = new HNRequestPriority(1);
    ///<summary>
    ///Medium
    ///</summary>
    public static readonly HNRequestPriority Medium = new HNRequestPriority(2);
    ///<summary>
    ///High
    ///</summary>
    public static readonly HNRequestPriority High = new HNRequestPriority(3);

    ///<summary>
    ///Override toString
    ///</summary>
    ///<returns></returns>
    public override string ToString()
    {
      switch (priority)
      {
        case 3: return "High";
        case 2: return "Medium";
        case 1: return "Low";
        case 0: return "Multi";
        default: return null;
      }
    }

    /// <summary>
    /// Int value of this priorty.  May be mapped to a list.
    /// </summary>
    /// <returns>int representation of the priority.</returns>
    public int ToInt()
    {
      return priority;
    }

    ///<summary>
    ///Cast operator to an int
    ///</summary>
    ///<param name="operant"></param>
    ///<returns></returns>
    public static implicit operator int(HNRequestPriority operant)
    {
      return operant.priority;
    }
  }
}
