/*
 * Stand-in for the UCMA 5 SDK: SUBSCRIBE dialogs that the server's part opens on an endpoint. The
 * answers, NOTIFY bodies and refreshes go to and come from the stand-in's server part.
 */
using System;
using System.Collections.Generic;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Rtc.Internal;
using Microsoft.Rtc.Signaling;
using UcmaStandIn;

namespace Microsoft.Rtc.Internal.Signaling
{
    /// <summary>
    /// Models an incoming SUBSCRIBE dialog whose state moves from Incoming to Established, or
    /// straight to Terminated for a polling request or a decline. Its accepts, declines and
    /// notifications are passed to the ServerSubscription held by the session. Once the state is
    /// Terminated, SetState ignores every later change.
    /// </summary>
    public enum ExtensionFeatureSupport
    {
        Disabled,
        Required,
    }

    public enum IncomingSubscriptionSessionState
    {
        Incoming,
        Established,
        Expired,
        Terminating,
        Terminated,
    }

    public class SubscriptionSessionAcceptOptions
    {
        internal string Body { get; private set; }

        public ExtensionFeatureSupport NotificationInSubscribeResponseSupport { get; set; }
        public List<SignalingHeader> Headers { get; } = new List<SignalingHeader>();

        /// <summary>
        /// The content type is ignored and the bytes are decoded as UTF-8, so a body that is not
        /// valid UTF-8 text does not survive unchanged.
        /// </summary>
        public void SetContent(ContentType contentType, byte[] body)
        {
            Body = Encoding.UTF8.GetString(body);
        }
    }

    public class SubscriptionSessionDeclineOptions
    {
        public string ResponseText { get; set; }
        public List<SignalingHeader> Headers { get; } = new List<SignalingHeader>();
    }

    public class SubscriptionNotificationOptions
    {
        internal string Body { get; private set; }

        public bool RemoveSubscriptionOnFailureDisabled { get; set; }

        public void SetContent(ContentType contentType, byte[] body)
        {
            Body = Encoding.UTF8.GetString(body);
        }
    }

    public class SubscriptionSessionTerminateOptions
    {
    }

    public class SubscriptionNotificationResponse
    {
    }

    public class SubscriptionSessionStateChangedEventArgs : EventArgs
    {
        public IncomingSubscriptionSessionState PreviousState { get; }
        public IncomingSubscriptionSessionState State { get; }

        internal SubscriptionSessionStateChangedEventArgs(IncomingSubscriptionSessionState previousState, IncomingSubscriptionSessionState state)
        {
            PreviousState = previousState;
            State = state;
        }
    }

    public class SubscriptionSessionReceivedEventArgs : EventArgs
    {
        public IncomingSubscriptionSession Session { get; }
        public SipRequestData RequestData { get; }
        public bool IsPollingRequest { get; }
        public int RequestedExpirationInterval { get; }

        internal SubscriptionSessionReceivedEventArgs(IncomingSubscriptionSession session, SipRequestData requestData, bool isPollingRequest, int requestedExpirationInterval)
        {
            Session = session;
            RequestData = requestData;
            IsPollingRequest = isPollingRequest;
            RequestedExpirationInterval = requestedExpirationInterval;
        }
    }

    /// <summary>
    /// A refreshing SUBSCRIBE within an established session.
    /// </summary>
    public class SubscriptionRefreshReceivedEventArgs : EventArgs
    {
        private readonly IncomingSubscriptionSession _session;

        internal SubscriptionRefreshReceivedEventArgs(IncomingSubscriptionSession session)
        {
            _session = session;
        }

        public IAsyncResult BeginAccept(SubscriptionSessionAcceptOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() => _session.Server.Answer(200, options?.Body, options?.Headers), userCallback, state);
        }

        public void EndAccept(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        /// <summary>
        /// Declining a refresh throws in this stub, while UCMA sends the failure response.
        /// </summary>
        public IAsyncResult BeginDecline(int responseCode, SubscriptionSessionDeclineOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDecline(IAsyncResult result) => throw new NotSupportedException();
    }

    public class IncomingSubscriptionSession
    {
        private readonly object _syncRoot = new object();
        private IncomingSubscriptionSessionState _state;

        internal ServerSubscription Server { get; }

        public IncomingSubscriptionSessionState State => _state;

        public event EventHandler<SubscriptionSessionStateChangedEventArgs> StateChanged;
        public event EventHandler<SubscriptionRefreshReceivedEventArgs> RefreshReceived;

        internal IncomingSubscriptionSession(ServerSubscription server)
        {
            Server = server;
        }

        internal void SetState(IncomingSubscriptionSessionState state)
        {
            IncomingSubscriptionSessionState previous;
            lock (_syncRoot)
            {
                previous = _state;
                if (previous == state || previous == IncomingSubscriptionSessionState.Terminated)
                    return;
                _state = state;
            }
            StateChanged?.Invoke(this, new SubscriptionSessionStateChangedEventArgs(previous, state));
        }

        internal void ReceiveRefresh()
        {
            RefreshReceived?.Invoke(this, new SubscriptionRefreshReceivedEventArgs(this));
        }

        public IAsyncResult BeginAccept(SubscriptionSessionAcceptOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() =>
            {
                if (_state != IncomingSubscriptionSessionState.Incoming)
                    throw new InvalidOperationException("Session is " + _state);
                // A polling SUBSCRIBE ends with its answer.
                SetState(Server.IsPolling ? IncomingSubscriptionSessionState.Terminated : IncomingSubscriptionSessionState.Established);
                Server.Answer(200, options?.Body, options?.Headers);
            }, userCallback, state);
        }

        public void EndAccept(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        public IAsyncResult BeginDecline(int responseCode, SubscriptionSessionDeclineOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() =>
            {
                if (_state != IncomingSubscriptionSessionState.Incoming)
                    throw new InvalidOperationException("Session is " + _state);
                Server.Answer(responseCode, null, options?.Headers);
                SetState(IncomingSubscriptionSessionState.Terminated);
            }, userCallback, state);
        }

        public void EndDecline(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        public IAsyncResult BeginSendNotification(SubscriptionNotificationOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(Task.Run(() =>
            {
                if (_state != IncomingSubscriptionSessionState.Established)
                    throw new InvalidOperationException("Session is " + _state);
                Server.Notify(options?.Body);
                return new SubscriptionNotificationResponse();
            }), userCallback, state);
        }

        public SubscriptionNotificationResponse EndSendNotification(IAsyncResult result)
        {
            return AsyncOperation.End<SubscriptionNotificationResponse>(result);
        }

        public IAsyncResult BeginTerminate(SubscriptionSessionTerminateOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() =>
            {
                SetState(IncomingSubscriptionSessionState.Terminating);
                SetState(IncomingSubscriptionSessionState.Terminated);
            }, userCallback, state);
        }

        public void EndTerminate(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }
    }
}
