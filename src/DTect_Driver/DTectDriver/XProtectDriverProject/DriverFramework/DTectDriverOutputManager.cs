/*
 * Drives the gateway's two digital outputs. Activating or deactivating one sends the state through
 * the connection manager, stores it locally and raises the matching output event, and IsActivated
 * answers from that stored state. TriggerOutput activates an output and starts a one-shot timer
 * that deactivates it after the given time. Any other device id is rejected with an exception.
 */
using System;
using System.Threading;
using VideoOS.Platform.DriverFramework;
using VideoOS.Platform.DriverFramework.Definitions;
using VideoOS.Platform.DriverFramework.Exceptions;
using VideoOS.Platform.DriverFramework.Managers;
using System.Collections.Generic;

namespace DTectDriver
{
    public class DTectDriverOutputManager : OutputManager
    {
        private new DTectDriverContainer Container => base.Container as DTectDriverContainer;
        private readonly HashSet<TriggerTimerMap> _triggerTimers = new HashSet<TriggerTimerMap>();
        /// <summary>
        /// Index 0 is output 1 and index 1 is output 2. States start false and change only in
        /// ActivateOutput and DeactivateOutput.
        /// </summary>
        private bool[] _doStates = new bool[3];

        public DTectDriverOutputManager(DTectDriverContainer container) : base(container)
        {

        }

        public override bool? IsActivated(string deviceId)
        {
            if (new Guid(deviceId) == Constants.Output1Id)
            {
                return _doStates[0];
            }

            if (new Guid(deviceId) == Constants.Output2Id)
            {
                return _doStates[1];
            }

            throw new Exception("Is activated called for other device");
        }

        public override void TriggerOutput(string deviceId, int durationMs)
        {
            if (new Guid(deviceId) == Constants.Output1Id || new Guid(deviceId) == Constants.Output2Id)
            {
                ActivateOutput(deviceId);
                TriggerTimerMap map = new TriggerTimerMap();
                map.DeviceId = deviceId;
                // The timer is created disarmed and armed only after its map is in the set, so
                // even with durationMs 0 the callback cannot remove the map before it is added.
                map.TriggerTimer = new Timer(TimerCallback, map, Timeout.Infinite, Timeout.Infinite);
                lock (_triggerTimers) _triggerTimers.Add(map);
                // With durationMs 5000, TimerCallback runs once after five seconds, and a period
                // of Timeout.Infinite keeps it from repeating. Each trigger gets its own timer, so
                // two overlapping triggers each deactivate the output when their own time ends.
                map.TriggerTimer.Change(durationMs, Timeout.Infinite);
                return;
            }

            throw new MIPDriverException("Device does not support Output commands");
        }

        public override void ActivateOutput(string deviceId)
        {
            if (new Guid(deviceId) == Constants.Output1Id)
            {
                Container.ConnectionManager.SetOutputState("1", true);
                _doStates[0] = true;
                Container.EventManager.NewEvent(deviceId, EventId.OutputActivated);
                return;
            }

            if (new Guid(deviceId) == Constants.Output2Id)
            {
                Container.ConnectionManager.SetOutputState("2", true);
                _doStates[1] = true;
                Container.EventManager.NewEvent(deviceId, EventId.OutputActivated);
                return;
            }

            throw new MIPDriverException("Device does not support Output commands");
        }

        public override void DeactivateOutput(string deviceId)
        {
            if (new Guid(deviceId) == Constants.Output1Id)
            {
                Container.ConnectionManager.SetOutputState("1", false);
                _doStates[0] = false;
                Container.EventManager.NewEvent(deviceId, EventId.OutputDeactivated);
                return;
            }

            if (new Guid(deviceId) == Constants.Output2Id)
            {
                Container.ConnectionManager.SetOutputState("2", false);
                _doStates[1] = false;
                Container.EventManager.NewEvent(deviceId, EventId.OutputDeactivated);
                return;
            }

            throw new MIPDriverException("Device does not support Output commands");
        }

        private void TimerCallback(object state)
        {
            TriggerTimerMap map = state as TriggerTimerMap;
            if (map == null)
            {
                throw new Exception("Map state unknown");
            }

            // If DeactivateOutput throws, the map stays in the set and its timer is not disposed.
            DeactivateOutput(map.DeviceId);
            lock (_triggerTimers) _triggerTimers.Remove(map);
            map.TriggerTimer.Dispose();
        }
    }

    internal class TriggerTimerMap
    {
        internal Timer TriggerTimer;
        internal string DeviceId;
    }
}
