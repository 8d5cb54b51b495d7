/*
 * Stand-in for the UCMA 5 SDK: audio/video calls and their media. Each answered call (or call with
 * early media) gets one flow on each leg; tones sent on one flow are received by the tone controller
 * of the other, and audio bytes written on one flow are read from the other.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rtc.Internal;
using Microsoft.Rtc.Signaling;
using UcmaStandIn;

namespace Microsoft.Rtc.Collaboration.AudioVideo
{
    public enum AudioFormat
    {
        Pcm16KHz16BitMono,
    }

    public class AudioVideoFlowTemplate
    {
        public MediaEncryption EncryptionPolicy { get; set; }

        /// <summary>
        /// The flow argument is ignored in this stub, so the template carries none of the flow's
        /// settings; in UCMA a template made from a flow starts with that flow's settings.
        /// </summary>
        public AudioVideoFlowTemplate(AudioVideoFlow flow)
        {
        }
    }

    public class AudioVideoFlowConfigurationRequestedEventArgs : EventArgs
    {
        public AudioVideoFlow Flow { get; }

        internal AudioVideoFlowConfigurationRequestedEventArgs(AudioVideoFlow flow)
        {
            Flow = flow;
        }
    }

    public class AudioVideoCallTransferReceivedEventArgs : CallTransferReceivedEventArgs
    {
        private readonly AudioVideoCall _call;

        internal AudioVideoCallTransferReceivedEventArgs(AudioVideoCall call, string transferDestination, string transferredBy)
            : base(transferDestination, transferredBy)
        {
            _call = call;
        }

        /// <summary>
        /// The call to establish to the transfer destination, in a new conversation of the same endpoint.
        /// </summary>
        public AudioVideoCall Accept(CallAcceptOptions options)
        {
            var conversation = new Conversation(_call.Conversation.Endpoint);
            return new AudioVideoCall(conversation) { PresetDestination = TransferDestination };
        }
    }

    public class AudioVideoCall : Call
    {
        private static readonly object s_mediaLock = new object();

        public AudioVideoFlow Flow { get; private set; }

        public event EventHandler<AudioVideoFlowConfigurationRequestedEventArgs> AudioVideoFlowConfigurationRequested;
        public event EventHandler<AudioVideoCallTransferReceivedEventArgs> TransferReceived;

        public AudioVideoCall(Conversation conversation) : base(conversation)
        {
        }

        internal override Call CreateIncoming(Conversation conversation)
        {
            return new AudioVideoCall(conversation);
        }

        internal override void Deliver(SipRequestData requestData, ConversationParticipant caller)
        {
            var endpoint = Conversation.Endpoint;
            if (endpoint == ServerPart.Endpoint)
            {
                ServerPart.ReceiveCall(this, requestData);
                return;
            }

            var handler = endpoint.GetIncomingCallHandler<AudioVideoCall>();
            if (handler == null)
            {
                Reject(new SipResponseData(480, "Temporarily Unavailable"));
                return;
            }
            var e = new CallReceivedEventArgs<AudioVideoCall>(this, caller, requestData, (AudioVideoCall)CallToBeReplaced);
            handler(endpoint, e);
            if (!e.RingBackDisabled && State == CallState.Incoming)
                SendProvisionalResponse(180, new CallProvisionalResponseOptions { ResponseText = "Ringing" });
        }

        internal override void ConnectMedia()
        {
            var peer = (AudioVideoCall)Peer;
            lock (s_mediaLock)
            {
                if (Flow != null)
                    return;
                Flow = new AudioVideoFlow(this);
                peer.Flow = new AudioVideoFlow(peer);
                Flow.Peer = peer.Flow;
                peer.Flow.Peer = Flow;
            }
            AudioVideoFlowConfigurationRequested?.Invoke(this, new AudioVideoFlowConfigurationRequestedEventArgs(Flow));
            peer.AudioVideoFlowConfigurationRequested?.Invoke(peer, new AudioVideoFlowConfigurationRequestedEventArgs(peer.Flow));
            Flow.SetState(MediaFlowState.Active);
            peer.Flow.SetState(MediaFlowState.Active);
        }

        internal override void DisconnectMedia()
        {
            Flow?.SetState(MediaFlowState.Terminated);
        }

        /// <summary>
        /// A REFER from the other side.
        /// </summary>
        internal void ReceiveTransfer(string transferDestination, string transferredBy)
        {
            TransferReceived?.Invoke(this, new AudioVideoCallTransferReceivedEventArgs(this, transferDestination, transferredBy));
        }

        public IAsyncResult BeginEstablishEarlyMedia(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() =>
            {
                if (State != CallState.Incoming)
                    throw new InvalidOperationException("Call is " + State);
                Peer.RaiseProvisionalResponse(true, new SipResponseData(183, "Session Progress"));
                ConnectMedia();
            }, userCallback, state);
        }

        /// <summary>
        /// These early-media overloads throw NotSupportedException in this stub, whereas UCMA sends
        /// the provisional response they describe.
        /// </summary>
        public IAsyncResult BeginEstablishEarlyMedia(CallProvisionalResponseOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginEstablishEarlyMedia(int responseCode, CallProvisionalResponseOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();

        public void EndEstablishEarlyMedia(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        /// <summary>
        /// Asks the other side to call again replacing callToReplace; done when that call is answered.
        /// </summary>
        public IAsyncResult BeginTransfer(Call callToReplace, AsyncCallback userCallback, object state)
        {
            if (State != CallState.Established)
                throw new InvalidOperationException("Call is " + State);
            ServerPart.ReceiveTransfer(Peer, callToReplace);
            return AsyncOperation.Begin(callToReplace.Replaced.Task, userCallback, state);
        }

        /// <summary>
        /// Transfers to a URI, or with options, throw NotSupportedException in this stub, whereas
        /// UCMA carries them out.
        /// </summary>
        public IAsyncResult BeginTransfer(Call callToReplace, CallTransferOptions callTransferOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTransfer(string targetUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTransfer(string targetUri, CallTransferOptions callTransferOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();

        public CallMessageData EndTransfer(IAsyncResult result)
        {
            return AsyncOperation.End<CallMessageData>(result);
        }

        /// <summary>
        /// Establishing with options, parking and sending a message all throw NotSupportedException
        /// in this stub, whereas UCMA performs them.
        /// </summary>
        public IAsyncResult BeginEstablish(CallOrbit orbit, CallEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginEstablish(AudioVideoCallEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginPark(CallParkOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public CallParkResponseData EndPark(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendMessage(MessageType messageType, ContentDescription contentDescription, CallSendMessageRequestOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public CallMessageData EndSendMessage(IAsyncResult result) => throw new NotSupportedException();
    }

    public class AudioVideoFlow
    {
        private readonly object _syncRoot = new object();
        private MediaFlowState _state;

        internal AudioVideoFlow Peer { get; set; }
        internal ToneController ToneController { get; set; }

        /// <summary>
        /// Audio written on the peer flow, waiting to be read on this one.
        /// </summary>
        internal BlockingCollection<byte[]> Audio { get; } = new BlockingCollection<byte[]>();

        public AudioVideoCall Call { get; }
        public MediaFlowState State => _state;
        public SpeechRecognitionConnector SpeechRecognitionConnector { get; internal set; }
        public SpeechSynthesisConnector SpeechSynthesisConnector { get; internal set; }

        public event EventHandler<MediaFlowStateChangedEventArgs> StateChanged;

        internal AudioVideoFlow(AudioVideoCall call)
        {
            Call = call;
        }

        /// <summary>
        /// Initialize only checks the state in this stub and ignores the template, whereas UCMA
        /// applies the template's settings, such as its encryption policy, to the flow.
        /// </summary>
        public void Initialize(AudioVideoFlowTemplate template)
        {
            if (_state != MediaFlowState.Idle)
                throw new InvalidOperationException("Flow is " + _state);
        }

        internal void SetState(MediaFlowState state)
        {
            MediaFlowState previous;
            lock (_syncRoot)
            {
                previous = _state;
                if (previous == state || previous == MediaFlowState.Terminated)
                    return;
                _state = state;
                if (state == MediaFlowState.Terminated)
                    Audio.CompleteAdding();
            }
            StateChanged?.Invoke(this, new MediaFlowStateChangedEventArgs(previous, state));
        }

        internal void ReceiveAudio(byte[] bytes)
        {
            lock (_syncRoot)
            {
                if (!Audio.IsAddingCompleted)
                    Audio.Add(bytes);
            }
        }

        /// <summary>
        /// Applying changes, hold and retrieve all throw NotSupportedException in this stub,
        /// whereas UCMA renegotiates the flow's media for them.
        /// </summary>
        public IAsyncResult BeginApplyChanges(AudioVideoFlowTemplate template, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginApplyChanges(AudioVideoFlowTemplate template, System.Collections.Generic.IEnumerable<SignalingHeader> headers, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndApplyChanges(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginHold(HoldType holdType, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginHold(HoldType holdType, System.Collections.Generic.IEnumerable<SignalingHeader> headers, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndHold(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRetrieve(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRetrieve(System.Collections.Generic.IEnumerable<SignalingHeader> headers, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRetrieve(IAsyncResult result) => throw new NotSupportedException();
    }

    public class ToneControllerEventArgs : EventArgs
    {
        public int Tone { get; }
        public float Volume { get; }

        internal ToneControllerEventArgs(int tone, float volume)
        {
            Tone = tone;
            Volume = volume;
        }
    }

    public class ToneController
    {
        public AudioVideoFlow AudioVideoFlow { get; private set; }

        public event EventHandler<ToneControllerEventArgs> ToneReceived;

        private Task _sent = Task.CompletedTask;

        public void AttachFlow(AudioVideoFlow flow)
        {
            if (AudioVideoFlow != null)
                throw new InvalidOperationException("Already attached");
            flow.ToneController = this;
            AudioVideoFlow = flow;
        }

        public void DetachFlow()
        {
            if (AudioVideoFlow != null)
                AudioVideoFlow.ToneController = null;
            AudioVideoFlow = null;
        }

        /// <summary>
        /// Sends a DTMF tone to the tone controller of the peer flow.
        /// </summary>
        public void Send(int tone, float volume)
        {
            var flow = AudioVideoFlow ?? throw new InvalidOperationException("No flow attached");
            if (flow.State != MediaFlowState.Active)
                throw new InvalidOperationException("Flow is " + flow.State);
            var remote = flow.Peer?.ToneController;
            var handler = remote?.ToneReceived;
            if (handler != null)
            {
                // Each tone is raised on another thread once the one sent before it is delivered.
                var args = new ToneControllerEventArgs(tone, volume);
                lock (this)
                    _sent = _sent.ContinueWith(t => handler(remote, args));
            }
        }
    }

    public class SpeechRecognitionConnector : IDisposable
    {
        public AudioVideoFlow AudioVideoFlow { get; private set; }

        public void AttachFlow(AudioVideoFlow flow)
        {
            flow.SpeechRecognitionConnector = this;
            AudioVideoFlow = flow;
        }

        public void DetachFlow()
        {
            if (AudioVideoFlow != null)
                AudioVideoFlow.SpeechRecognitionConnector = null;
            AudioVideoFlow = null;
        }

        /// <summary>
        /// The audio that arrives on the attached flow.
        /// </summary>
        public SpeechRecognitionStream Start()
        {
            return new SpeechRecognitionStream(AudioVideoFlow ?? throw new InvalidOperationException("No flow attached"));
        }

        public void Dispose()
        {
            DetachFlow();
        }
    }

    public class SpeechRecognitionStream : Stream
    {
        private readonly AudioVideoFlow _flow;
        private byte[] _pending = new byte[0];
        private int _offset;

        public AudioFormat AudioFormat => AudioFormat.Pcm16KHz16BitMono;

        internal SpeechRecognitionStream(AudioVideoFlow flow)
        {
            _flow = flow;
        }

        /// <summary>
        /// Waits for audio; 0 once the flow has ended.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_offset == _pending.Length)
            {
                if (!_flow.Audio.TryTake(out _pending, Timeout.Infinite))
                {
                    _pending = new byte[0];
                    return 0;
                }
                _offset = 0;
            }
            int n = Math.Min(count, _pending.Length - _offset);
            Buffer.BlockCopy(_pending, _offset, buffer, offset, n);
            _offset += n;
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    public class SpeechSynthesisConnector : Stream
    {
        private bool _started;

        public AudioFormat AudioFormat { get; set; }
        public AudioVideoFlow AudioVideoFlow { get; private set; }

        public void AttachFlow(AudioVideoFlow flow)
        {
            flow.SpeechSynthesisConnector = this;
            AudioVideoFlow = flow;
        }

        public void DetachFlow()
        {
            if (AudioVideoFlow != null)
                AudioVideoFlow.SpeechSynthesisConnector = null;
            AudioVideoFlow = null;
            _started = false;
        }

        public void Start()
        {
            if (AudioVideoFlow == null)
                throw new InvalidOperationException("No flow attached");
            _started = true;
        }

        /// <summary>
        /// Sends the bytes to whoever reads the peer flow.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            var flow = AudioVideoFlow;
            if (!_started || flow == null)
                throw new InvalidOperationException("Not started");
            var bytes = new byte[count];
            Buffer.BlockCopy(buffer, offset, bytes, 0, count);
            flow.Peer?.ReceiveAudio(bytes);
        }

        protected override void Dispose(bool disposing)
        {
            DetachFlow();
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
