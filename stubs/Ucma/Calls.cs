/*
 * Stand-in for the UCMA 5 SDK: conversations and calls. A call established to a URI that another
 * established endpoint of this process owns arrives there through its incoming call handler;
 * anything else goes to the stand-in's server part, which answers, declines or leaves it ringing.
 * The two legs of a call follow each other: an answer establishes both, a decline or a hang-up on
 * one ends the other.
 */
using System;
using System.Collections.Generic;
using System.Net.Mime;
using System.Threading.Tasks;
using Microsoft.Rtc.Internal;
using Microsoft.Rtc.Signaling;
using UcmaStandIn;

namespace Microsoft.Rtc.Collaboration
{
    public enum CallState
    {
        Idle,
        Incoming,
        Establishing,
        Established,
        Terminating,
        Terminated,
    }

    public enum MediaFlowState
    {
        Idle,
        Active,
        Terminated,
    }

    public enum MediaEncryption
    {
        Supported,
    }

    public class MediaFlowStateChangedEventArgs : EventArgs
    {
        public MediaFlowState PreviousState { get; }
        public MediaFlowState State { get; }

        internal MediaFlowStateChangedEventArgs(MediaFlowState previousState, MediaFlowState state)
        {
            PreviousState = previousState;
            State = state;
        }
    }

    public class CallStateChangedEventArgs : EventArgs
    {
        public CallState PreviousState { get; }
        public CallState State { get; }

        internal CallStateChangedEventArgs(CallState previousState, CallState state)
        {
            PreviousState = previousState;
            State = state;
        }
    }

    public class CallMessageData
    {
    }

    public class CallEstablishOptions
    {
        public List<SignalingHeader> Headers { get; } = new List<SignalingHeader>();
    }

    public class CallAcceptOptions
    {
    }

    public class CallTerminateOptions
    {
    }

    public class CallDeclineOptions
    {
        public int ResponseCode { get; set; } = 603;
        public string ResponseText { get; set; }

        public CallDeclineOptions()
        {
        }

        public CallDeclineOptions(int responseCode)
        {
            ResponseCode = responseCode;
        }
    }

    public class CallProvisionalResponseOptions
    {
        public string ResponseText { get; set; }
        public List<SignalingHeader> Headers { get; } = new List<SignalingHeader>();
    }

    public class CallProvisionalResponseReceivedEventArgs : EventArgs
    {
        public bool IsEarlyMedia { get; }
        public SipResponseData ResponseData { get; }

        internal CallProvisionalResponseReceivedEventArgs(bool isEarlyMedia, SipResponseData responseData)
        {
            IsEarlyMedia = isEarlyMedia;
            ResponseData = responseData;
        }
    }

    public class ConversationParticipant
    {
        public string Uri { get; }
        public string PhoneUri { get; }
        public string DisplayName { get; }

        internal ConversationParticipant(string uri, string phoneUri, string displayName)
        {
            Uri = uri;
            PhoneUri = phoneUri;
            DisplayName = displayName;
        }
    }

    public class CallReceivedEventArgs<TCall> : EventArgs where TCall : Call
    {
        public TCall Call { get; }
        public ConversationParticipant RemoteParticipant { get; }
        public SipRequestData RequestData { get; }
        public TCall CallToBeReplaced { get; }

        /// <summary>
        /// Unless set, the caller hears ringing once the handler returns.
        /// </summary>
        public bool RingBackDisabled { get; set; }

        internal CallReceivedEventArgs(TCall call, ConversationParticipant remoteParticipant, SipRequestData requestData, TCall callToBeReplaced)
        {
            Call = call;
            RemoteParticipant = remoteParticipant;
            RequestData = requestData;
            CallToBeReplaced = callToBeReplaced;
        }
    }

    public class BackToBackCallSettings
    {
        public Call Call { get; }
        public string DestinationUri { get; }
        public CallEstablishOptions CallEstablishOptions { get; set; }
        public CallAcceptOptions CallAcceptOptions { get; set; }

        public BackToBackCallSettings(Call call)
        {
            Call = call;
        }

        public BackToBackCallSettings(Call call, string destinationUri)
        {
            Call = call;
            DestinationUri = destinationUri;
        }
    }

    public class Conversation
    {
        public LocalEndpoint Endpoint { get; }
        internal ConversationParticipant LocalIdentity { get; private set; }

        public Conversation(LocalEndpoint endpoint)
        {
            Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            LocalIdentity = new ConversationParticipant(endpoint.OwnerUri, endpoint.OwnerPhoneUri, endpoint.OwnerDisplayName);
        }

        /// <summary>
        /// Calls of this conversation present this identity instead of the endpoint's.
        /// </summary>
        public void Impersonate(string uri, string phoneUri, string displayName)
        {
            LocalIdentity = new ConversationParticipant(uri, phoneUri, displayName);
        }

        /// <summary>
        /// Escalating throws NotSupportedException in this stub, unlike UCMA, which escalates the
        /// conversation to a conference. The invite, terminate and update-properties methods below
        /// also throw here, where UCMA invites participants, ends the conversation's calls and
        /// changes its properties.
        /// </summary>
        public IAsyncResult BeginEscalateToConference(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEscalateToConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginInviteRemoteParticipants(IEnumerable<string> destinationUris, ToastMessage toastMessage, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginInviteRemoteParticipants(IEnumerable<string> destinationUris, IEnumerable<string> mediaTypes, ToastMessage toastMessage, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndInviteRemoteParticipants(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(ConversationTerminateOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdateProperties(ConversationProperties conversationProperties, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdateProperties(IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// One leg of a call. Peer is the other leg, held by another endpoint of this process or by the
    /// server part.
    /// </summary>
    public abstract class Call
    {
        private readonly object _syncRoot = new object();
        private readonly TaskCompletionSource<CallMessageData> _established = new TaskCompletionSource<CallMessageData>();
        private CallState _state;

        internal Call Peer { get; private set; }
        internal string PresetDestination { get; set; }
        internal Call CallToBeReplaced { get; private set; }

        /// <summary>
        /// Completed when a call that replaces this one is answered.
        /// </summary>
        internal TaskCompletionSource<CallMessageData> Replaced { get; } = new TaskCompletionSource<CallMessageData>();

        public Conversation Conversation { get; }
        public CallState State => _state;
        public object ApplicationContext { get; set; }

        public event EventHandler<CallStateChangedEventArgs> StateChanged;
        public event EventHandler<CallProvisionalResponseReceivedEventArgs> ProvisionalResponseReceived;

        protected Call(Conversation conversation)
        {
            Conversation = conversation ?? throw new ArgumentNullException(nameof(conversation));
        }

        /// <summary>
        /// The leg that the other side of a new call holds.
        /// </summary>
        internal abstract Call CreateIncoming(Conversation conversation);

        /// <summary>
        /// Hands an incoming leg to the handler of its endpoint.
        /// </summary>
        internal abstract void Deliver(SipRequestData requestData, ConversationParticipant caller);

        /// <summary>
        /// Connects the media of both legs once the call is answered or early media starts.
        /// </summary>
        internal virtual void ConnectMedia()
        {
        }

        internal virtual void DisconnectMedia()
        {
        }

        private bool SetState(CallState state, params CallState[] from)
        {
            CallState previous;
            lock (_syncRoot)
            {
                previous = _state;
                if (Array.IndexOf(from, previous) < 0)
                    return false;
                _state = state;
            }
            StateChanged?.Invoke(this, new CallStateChangedEventArgs(previous, state));
            return true;
        }

        internal void RaiseProvisionalResponse(bool isEarlyMedia, SipResponseData responseData)
        {
            ProvisionalResponseReceived?.Invoke(this, new CallProvisionalResponseReceivedEventArgs(isEarlyMedia, responseData));
        }

        /// <summary>
        /// Places the call: to an endpoint of this process that owns the destination, else to the
        /// server part. It completes when the other side answers.
        /// </summary>
        internal Task<CallMessageData> Establish(string destinationUri, CallEstablishOptions options, string userAgent = null, Call callToReplace = null)
        {
            if (string.IsNullOrEmpty(destinationUri))
                throw new InvalidOperationException("No destination");
            if (!SetState(CallState.Establishing, CallState.Idle))
                throw new InvalidOperationException("Call is " + _state);

            // What the server part sends in goes to the default routing endpoint when no endpoint
            // owns the destination.
            bool fromServer = Conversation.Endpoint == ServerPart.Endpoint;
            var target = EndpointDirectory.Find(destinationUri, Conversation.Endpoint, fromServer) ?? (fromServer ? null : ServerPart.Endpoint);
            if (target == null)
            {
                _established.TrySetException(new FailureResponseException(new SipResponseData(404, "Not Found")));
                SetState(CallState.Terminated, CallState.Establishing);
                return _established.Task;
            }

            var caller = Conversation.LocalIdentity;
            var incoming = CreateIncoming(new Conversation(target));
            incoming._state = CallState.Incoming;
            incoming.Peer = this;
            incoming.CallToBeReplaced = callToReplace;
            Peer = incoming;

            var requestData = new SipRequestData(new FromToHeader(caller.Uri, caller.DisplayName), new FromToHeader(destinationUri, null),
                userAgent ?? Conversation.Endpoint.Platform.UserAgent, 1, options?.Headers);
            Task.Run(() => incoming.Deliver(requestData, caller));
            return _established.Task;
        }

        public IAsyncResult BeginEstablish(string destinationUri, CallEstablishOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(Establish(destinationUri, options), userCallback, state);
        }

        public IAsyncResult BeginEstablish(CallEstablishOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(Establish(PresetDestination, options), userCallback, state);
        }

        public IAsyncResult BeginEstablish(AsyncCallback userCallback, object state)
        {
            return BeginEstablish((CallEstablishOptions)null, userCallback, state);
        }

        public CallMessageData EndEstablish(IAsyncResult result)
        {
            return AsyncOperation.End<CallMessageData>(result);
        }

        /// <summary>
        /// Answers an incoming call. Answering a call that replaces another ends that one.
        /// </summary>
        internal void Accept()
        {
            if (_state != CallState.Incoming)
                throw new InvalidOperationException("Call is " + _state);
            ConnectMedia();
            SetState(CallState.Established, CallState.Incoming);
            Peer.SetState(CallState.Established, CallState.Establishing);
            Peer._established.TrySetResult(new CallMessageData());
            if (CallToBeReplaced != null)
            {
                CallToBeReplaced.Replaced.TrySetResult(new CallMessageData());
                CallToBeReplaced.Terminate();
            }
        }

        /// <summary>
        /// The options argument is ignored in this stub, and CallAcceptOptions carries no settings
        /// here.
        /// </summary>
        public IAsyncResult BeginAccept(CallAcceptOptions options, AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(Task.Run(() => { Accept(); return new CallMessageData(); }), userCallback, state);
        }

        public IAsyncResult BeginAccept(AsyncCallback userCallback, object state)
        {
            return BeginAccept(null, userCallback, state);
        }

        public CallMessageData EndAccept(IAsyncResult result)
        {
            return AsyncOperation.End<CallMessageData>(result);
        }

        /// <summary>
        /// Ends an incoming call with a final response; the caller's establish fails with it.
        /// </summary>
        internal void Reject(SipResponseData response)
        {
            if (!SetState(CallState.Terminated, CallState.Incoming))
                throw new InvalidOperationException("Call is " + _state);
            ServerPart.CallRejected(Peer, response);
            Peer._established.TrySetException(new FailureResponseException(response));
            Peer.SetState(CallState.Terminated, CallState.Establishing);
        }

        public void Decline(CallDeclineOptions options)
        {
            Reject(new SipResponseData(options.ResponseCode, options.ResponseText));
        }

        public void Forward(string destinationUri)
        {
            Reject(new SipResponseData(302, "Moved Temporarily", new[] { new SignalingHeader("Contact", "<" + destinationUri + ">") }));
        }

        public void SendProvisionalResponse(int responseCode, CallProvisionalResponseOptions options)
        {
            if (_state != CallState.Incoming)
                throw new InvalidOperationException("Call is " + _state);
            Peer.RaiseProvisionalResponse(false, new SipResponseData(responseCode, options?.ResponseText, options?.Headers));
        }

        /// <summary>
        /// Hangs up, or cancels a call not answered yet; the other leg ends too.
        /// </summary>
        internal void Terminate()
        {
            if (!SetState(CallState.Terminating, CallState.Idle, CallState.Incoming, CallState.Establishing, CallState.Established))
                return;
            DisconnectMedia();
            _established.TrySetException(new FailureResponseException(new SipResponseData(487, "Request Terminated")));
            Replaced.TrySetException(new InvalidOperationException("Call terminated"));
            SetState(CallState.Terminated, CallState.Terminating);
            Peer?.Terminate();
        }

        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(Terminate, userCallback, state);
        }

        /// <summary>
        /// These two overloads throw NotSupportedException in this stub, while UCMA ends the call
        /// using the given options or headers. Only the overload without options ends a call here.
        /// </summary>
        public IAsyncResult BeginTerminate(CallTerminateOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();

        public void EndTerminate(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        /// <summary>
        /// Throws NotSupportedException in this stub, unlike UCMA, which sends the content as an
        /// INFO request on the call's dialog and completes with the response.
        /// </summary>
        public IAsyncResult BeginSendInfo(ContentType contentType, byte[] contentBody, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndSendInfo(IAsyncResult result) => throw new NotSupportedException();
    }

    public class CallTransferReceivedEventArgs : EventArgs
    {
        public string TransferDestination { get; }
        public string TransferredBy { get; }

        internal CallTransferReceivedEventArgs(string transferDestination, string transferredBy)
        {
            TransferDestination = transferDestination;
            TransferredBy = transferredBy;
        }

        /// <summary>
        /// Throws NotSupportedException in this stub, while UCMA sends the transferor a
        /// notification of the transfer's progress with the given response code.
        /// </summary>
        public IAsyncResult BeginSendTransferNotification(int responseCode, CallTransferNotificationOptions notificationOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSendTransferNotification(IAsyncResult result) => throw new NotSupportedException();
    }
}
