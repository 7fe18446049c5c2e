namespace DalleMex.SharePoint.Publishing.Fsm
{
    /// <summary>
    /// States of HNFiniteStateMachine: entering makes it ready to read, importing reads.
    /// </summary>
    public enum HNEnumState
    {
        hnProcess1ReadyToIn,
        hnProcess1OnRead
    }
}
