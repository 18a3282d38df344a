/*
 * Runs a background thread that reads input messages from the device through the connection
 * manager and turns them into activated or deactivated events for the four inputs defined in
 * Constants. Start builds and launches the thread. Stop sets a shared flag that both loops check,
 * so the thread ends once the current message call returns. If creating a pullpoint fails, the
 * failure is logged and retried after three seconds. If reading a message fails, the pullpoint is
 * dropped and a new one is created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using VideoOS.Platform.DriverFramework.Definitions;
using VideoOS.Platform.DriverFramework.Managers;
using VideoOS.Platform.DriverFramework.Utilities;

namespace DTectDriver
{
    public class InputPoller
    {
        private IEventManager _eventManager;
        private readonly IDictionary<string, Action<string>> _eventHandlers = new Dictionary<string, Action<string>>();
        private readonly DTectDriverConnectionManager _connectionManager;

        private bool _shuttingDown;
        /// <summary>
        /// Wrapped in Lazy so the thread is only built when Start reads Value; each Start call
        /// assigns a new Lazy and so starts a new thread.
        /// </summary>
        private Lazy<Thread> _listenerThread;

        public InputPoller(IEventManager eventManager, DTectDriverConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
            _eventManager = eventManager;
        }

        public void Start()
        {
            Toolbox.Log.Trace("Input poller starting");
            _listenerThread = new Lazy<Thread>(() => new Thread(CommunicationThreadMainLoop)
            {
                Name = "D-Tect driver listener thread for input events"
            });
            _listenerThread.Value.Start();
        }

        public void Stop()
        {
            Toolbox.Log.Trace("Input poller stopping");
            // Only sets the flag and does not join or interrupt the thread, so the thread ends
            // after the GetMessage call in progress returns and a loop condition is checked.
            _shuttingDown = true;
        }

        private void CommunicationThreadMainLoop()
        {
            while (!_shuttingDown)
            {
                try
                {
                    // A new pullpoint is created on each pass of the outer loop; if this throws,
                    // the outer catch logs the error and waits before the next attempt.
                    var pullpointReference = _connectionManager.CreatePullpoint();
                    while (!_shuttingDown)
                    {
                        try                        
                        {
                            // A message carries an "input" key naming the source and a "state"
                            // key. A null message or an input value other than the four handled is
                            // skipped, and the loop asks again.
                            var message = _connectionManager.GetMessage(pullpointReference);
                            if(message != null && (string)message["input"] == "tamp")
                            {
                                // Only state 1 counts as activated. For example, input "tamp" with
                                // state 1 raises InputActivated for TamperInput, while state 0 or
                                // 2 raises InputDeactivated. A state that is not a boxed int makes
                                // the cast throw.
                                var state = ((int)message["state"] == 1) ? EventId.InputActivated : EventId.InputDeactivated;
                                _eventManager.NewEvent(Constants.TamperInput.ToString(), state);
                            }
                            else if (message != null && (string)message["input"] == "temp")
                            {
                                var state = ((int)message["state"] == 1) ? EventId.InputActivated : EventId.InputDeactivated;
                                _eventManager.NewEvent(Constants.TemperatureInput.ToString(), state);
                            }
                            else if (message != null && (string)message["input"] == "pir")
                            {
                                var state = ((int)message["state"] == 1) ? EventId.InputActivated : EventId.InputDeactivated;
                                _eventManager.NewEvent(Constants.PirId.ToString(), state);
                            }
                            else if (message != null && (string)message["input"] == "lld")
                            {
                                var state = ((int)message["state"] == 1) ? EventId.InputActivated : EventId.InputDeactivated;
                                _eventManager.NewEvent(Constants.LowLightId.ToString(), state);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while reading or casting leaves the inner loop without
                            // logging, so the outer loop creates a fresh pullpoint at once.
                            break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Toolbox.Log.LogError("Input poller", exception.StackTrace);
                    // The three-second pause stops a connection that keeps failing from being
                    // retried in a tight loop.
                    Thread.Sleep(3000);
                }
            }
        }

        private void ProcessEvents(string[] events)
        {
            foreach (var receivedMessage in events)
            {
                var action = GetAction(receivedMessage);
                action?.Invoke(receivedMessage);
            }
        }

        private Action<string> GetAction(string receivedEvent)
        {
            Action<string> action;
            if (_eventHandlers.TryGetValue(receivedEvent, out action))
            {
                return action;
            }
            return null;
        }


    }
}
