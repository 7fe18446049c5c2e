/*
 * Defines the handler signature and the argument object given to HNFiniteStateMachine commands,
 * which carries the target machine, a requested action and a free-form state value.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

using DalleMex.Common.Logger;

namespace DalleMex.SharePoint.Publishing.Fsm
{
    public delegate void HNFiniteStateMachineEventHandler(object sender, HNFiniteStateMachineEventInfo info);

    public class HNFiniteStateMachineEventInfo
    {
        private object state;
        private readonly HNFiniteStateMachine _hnifsm;
        private readonly HNEnumInvokeAction _enumInvokeAction;

        public HNFiniteStateMachine Receiver
        {
            get { return this._hnifsm; }
        }
        public HNEnumInvokeAction Invoke
        {
            get { return this._enumInvokeAction; }
        }
        public object State
        {
            set { this.state = value; }
            get { return this.state; }
        }
        /// <summary>
        /// Receiver and Invoke are set only here and never change, while State starts as null and
        /// can be set at any time.
        /// </summary>
        public HNFiniteStateMachineEventInfo(HNFiniteStateMachine _HNifsm, HNEnumInvokeAction _enumInvokeAction)
        {
            this._hnifsm = _HNifsm;
            this._enumInvokeAction = _enumInvokeAction;
        }
    }
}
