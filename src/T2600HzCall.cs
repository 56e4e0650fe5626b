/*
 * Models a call whose offered actions are narrowed and which gathers connection ids from its
 * updates. Update runs the base update first, then reads a StateObject from the update data if
 * there is one. It records a connection id under each new AOR and keeps the first such state as
 * CurrentState.
 */
using UC.Common.Device;
using System.Collections.Generic;
using UC.Common;
using UC.Common.Misc;
using UC.Common.Device.Features;
using UC.Common.Extensions;

namespace Device.T2600Hz
{
    public class T2600HzCall : Call
    {
        /// <summary>
        /// Pairs an AOR with a connection id, as read from the update data in Update.
        /// </summary>
        public class StateObject
        {
            private string _aor;
            private string _connectionId;

            public string Aor
            {
                get { return _aor; }
                set { _aor = value; }
            }

            public string ConnectionId
            {
                get { return _connectionId; }
                set { _connectionId = value; }
            }

        }

        protected internal T2600HzCall(ITelephonyFeature parent, CallUpdateInfo info)
            : base(parent, info)
        {

        }
        private StateObject _currentState = null;
        public StateObject CurrentState
        {
            get { return _currentState; }
            private set { _currentState = value; }
        }

        /// <summary>
        /// Maps AOR to connection id; the first id seen for an AOR is kept and later ones are
        /// ignored.
        /// </summary>
        private readonly Dictionary<string, string> _connectionIds = new Dictionary<string, string>();
        public Dictionary<string, string> ConnectionIds
        {
            get { return _connectionIds; }
        }

        public override CallAction Actions
        {
            get
            {
                // Clears the digit, DTMF, mute, ecosystem and transfer-and-hold flags from what
                // the base allows, so these are never offered here.
                return base.Actions
                    & ~CallAction.CallDigit
                    & ~CallAction.CallDigits
                    & ~CallAction.SendDtmf
                    & ~CallAction.ToggleMute
                    & ~CallAction.ToggleMuteAudioIn
                    & ~CallAction.JoinEcosystem
                    & ~CallAction.LeaveEcosystem
                    & ~CallAction.TransferAndHold;
            }
        }

        public override UpdateResult Update(CallUpdateInfo info)
        {
            var result = base.Update(info);

            var state = info.Data.Cast<StateObject>();
            // Without state data, the base result is returned and nothing is recorded.
            if (state == null) return result;

            // Checking first keeps Add from throwing on a repeated AOR.
            if (!ConnectionIds.ContainsKey(state.Aor))
                ConnectionIds.Add(state.Aor, state.ConnectionId);

            // Set only once, from the first update with state; later updates only add connection
            // ids.
            if (CurrentState == null)
            {
                CurrentState = state;
            }
            return result;
        }
    }
}
