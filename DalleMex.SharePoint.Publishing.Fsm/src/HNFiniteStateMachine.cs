/*
 * Runs a small finite state machine driven by string keys. Each public command passes a fixed key
 * to _DoCommand, which finds the key in two matching dictionaries, sets the current state to the
 * mapped value and then calls the mapped handler. Handlers store any caught exception in one
 * shared field, which Exception and GetExceptionInfo read after the command returns.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;


namespace DalleMex.SharePoint.Publishing.Fsm
{
    public class HNFiniteStateMachine
    {
        private delegate void _DelegateExecute(object _oEventInfo);
        /// <summary>
        /// Both dictionaries must hold the same keys, so the constructor adds each key to both in
        /// pairs.
        /// </summary>
        private Dictionary<string, int> _dcState = new Dictionary<string, int>();
        private Dictionary<string, _DelegateExecute> _dcDelegate = new Dictionary<string, _DelegateExecute>();
        private int _iCurrentState = 0;
        private Exception m_Exception = null;

        public int CurrentState
        {
            get { return _iCurrentState; }
        }
        public bool Exception
        {
            get { return m_Exception == null ? false : true; }
        }
        /// <summary>
        /// The caller picks the starting state, but the key table is the same for every instance,
        /// so OnEnter always moves to hnProcess1ReadyToIn and Import to hnProcess1OnRead.
        /// </summary>
        public HNFiniteStateMachine(int _iState)
        {
            _iCurrentState = _iState;
            _dcState.Add("OnEnter/Event", (int)(HNEnumState.hnProcess1ReadyToIn));
            _dcDelegate.Add("OnEnter/Event", new _DelegateExecute(Execute_OnEnter_Event));
            _dcState.Add("Ready/Import", (int)(HNEnumState.hnProcess1OnRead));
            _dcDelegate.Add("Ready/Import", new _DelegateExecute(Execute_Ready_Import));
        }
        private void _DoCommand(string _sKey, HNFiniteStateMachineEventInfo _oEventInfo)
        {
            // TryGetValue writes straight into _iCurrentState, so the state changes before the
            // handler runs, and a key missing from _dcState would reset it to 0.
            if (_dcState.TryGetValue(_sKey, out _iCurrentState))
            {
                _DelegateExecute _del;
                if (_dcDelegate.TryGetValue(_sKey, out _del))
                {
                    _del(_oEventInfo);
                }
            }
        }
        public HNFiniteStateMachineError GetExceptionInfo()
        {
            return m_Exception != null ? new HNFiniteStateMachineError(m_Exception) : null;
        }
        private void Execute_OnEnter_Event(object _oEventInfo)
        {
            try
            {
                m_Exception = null;
            }
            catch(Exception ex)
            {
                m_Exception = ex;
            }
        }

        private void Execute_Ready_Import(object _oEventInfo)
        {
            try
            {
                m_Exception = null;
            }
            catch(Exception ex)
            {
                m_Exception = ex;
            }
        }
        public void OnEnter(HNFiniteStateMachineEventInfo _oEventInfo)
        {
            string _sKey = "OnEnter/Event";
            _DoCommand(_sKey, _oEventInfo);
        }
        public void Import(HNFiniteStateMachineEventInfo _oEventInfo)
        {
            string _sKey = "Ready/Import";
            _DoCommand(_sKey, _oEventInfo);
        }
  }
}
