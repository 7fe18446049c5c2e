using System;

namespace DalleMex.SharePoint.Publishing.Fsm
{
    /// <summary>
    /// The error a handler of HNFiniteStateMachine recorded.
    /// </summary>
    public class HNFiniteStateMachineError
    {
        private readonly Exception exception;

        public Exception Exception
        {
            get { return exception; }
        }

        public HNFiniteStateMachineError(Exception exception)
        {
            this.exception = exception;
        }
    }
}
