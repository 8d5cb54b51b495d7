/*
 * Bridges an incoming audio/video call to a new outgoing call and copies audio between the two
 * legs. The constructor checks that the incoming leg is still Incoming and the outgoing leg Idle,
 * links both calls to this object, and hooks their events. EstablishAsync dials the outgoing leg
 * and then answers the incoming one. When a media flow on either leg turns Active, a dedicated
 * thread reads its audio through a speech recognition connector and writes it into the peer leg's
 * flow through a speech synthesis connector. Provisional responses are forwarded to the peer,
 * transfers on the Lync-side leg are accepted with a self-transfer of the peer, and each leg's
 * handlers are removed once that leg is terminating.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;

namespace TorroVo.MediaRelay
{
    internal class MediaRelayCall
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly BackToBackCallSettings _inCallSettings;
        private readonly BackToBackCallSettings _outCallSettings;

        /// <summary>
        /// Selects the leg that gets the transfer handler: the incoming call for LyncToProxy, the
        /// outgoing call for ProxyToLync.
        /// </summary>
        private readonly MediaRelayCallDirection _callDirection;
        private readonly AudioVideoCall _inCall;
        private readonly AudioVideoCall _outCall;
        private readonly DtmfRelay _dtmfRelay;

        /// <summary>
        /// Holds the call returned by accepting a transfer, so the self-transfer callback can
        /// terminate it if relocating the peer fails.
        /// </summary>
        private AudioVideoCall _callToEstablish;
        /// <summary>
        /// Counts media flows that reached Active; it is only incremented, through Interlocked, so
        /// concurrent handlers each get a distinct count.
        /// </summary>
        private int _numActiveFlows;

        public BackToBackCallSettings InCallSettings { get { return _inCallSettings; } }
        public BackToBackCallSettings OutCallSettings { get { return _outCallSettings; } }
        public MediaRelayCallDirection CallDirection { get { return _callDirection; } }
        public AudioVideoCall CallToEstablish { get { return _callToEstablish; } }

        public MediaRelayCall(
            BackToBackCallSettings inCallSettings,
            BackToBackCallSettings outCallSettings,
            MediaRelayCallDirection callDirection)
        {
            _inCallSettings = inCallSettings ?? throw new ArgumentNullException(nameof(inCallSettings));
            _outCallSettings = outCallSettings ?? throw new ArgumentNullException(nameof(outCallSettings));
            _callDirection = callDirection;

            // The state checks run before the casts below, so a call that is not an AudioVideoCall
            // is still rejected for a wrong state first.
            if (inCallSettings.Call.State != CallState.Incoming)
            {
                throw new ArgumentException("inCall must be in Incoming state");
            }
            if (outCallSettings.Call.State != CallState.Idle)
            {
                throw new ArgumentException("outCall must be in Idle state");
            }

            _inCall = (inCallSettings.Call as AudioVideoCall) ?? throw new ArgumentException("inCall");
            _outCall = (outCallSettings.Call as AudioVideoCall) ?? throw new ArgumentException("outCall");
            // Both legs point back to this relay; CallStateChanged clears the link again when a
            // leg ends.
            _inCall.ApplicationContext = this;
            _outCall.ApplicationContext = this;

            new CallPairTerminator(_inCall, _outCall);

            _dtmfRelay = new DtmfRelay(_inCall, _outCall);

            // Both legs get the same handlers, so every handler uses the sender and GetPeerCall to
            // find the opposite leg.
            RegisterEvents(_inCall, true);
            RegisterEvents(_outCall, true);
        }

        /// <summary>
        /// Maps a leg to the opposite leg by reference identity; any call that is neither leg of
        /// this pair throws ArgumentException.
        /// </summary>
        private AudioVideoCall GetPeerCall(AudioVideoCall call)
        {
            if (ReferenceEquals(call, _inCall))
            {
                return _outCall;
            }
            if (ReferenceEquals(call, _outCall))
            {
                return _inCall;
            }
            throw new ArgumentException("No peer call for this call");
        }

        /// <summary>
        /// The outgoing leg is established first and the incoming leg is accepted only after that
        /// succeeds; if EstablishAsync throws, the incoming call is never accepted here.
        /// </summary>
        public async Task EstablishAsync()
        {
            var destination = _outCallSettings.DestinationUri;
            // A null or empty DestinationUri falls back to the destination already configured on
            // the outgoing call.
            if (!string.IsNullOrEmpty(destination))
            {
                log.Info("MediaRelayCall trying to establish call to '" + destination + "'");
                await _outCall.EstablishAsync(destination, _outCallSettings.CallEstablishOptions);
            }
            else
            {
                log.Info("MediaRelayCall trying to establish call with preset destination");
                await _outCall.EstablishAsync(_outCallSettings.CallEstablishOptions);
            }
            log.Info("MediaRelayCall establish success to. Starting accept");
            await _inCall.AcceptAsync(_inCallSettings.CallAcceptOptions);
            log.Info("MediaRelayCall accept success!!");
        }

        /// <summary>
        /// Adds or removes the same set of handlers so that a later call with on set to false
        /// undoes exactly what the constructor subscribed.
        /// </summary>
        private void RegisterEvents(AudioVideoCall call, bool on)
        {
            if (on)
            {
                call.StateChanged += CallStateChanged;
                call.AudioVideoFlowConfigurationRequested += AudioVideoFlowConfigurationRequested;
                call.ProvisionalResponseReceived += ProvisionalResponseReceived;

                if (((_callDirection == MediaRelayCallDirection.LyncToProxy) && (call == _inCall)) ||
                    ((_callDirection == MediaRelayCallDirection.ProxyToLync) && (call == _outCall)))
                {
                    call.TransferReceived += LyncCallTransferReceived;
                }
            }
            else
            {
                call.StateChanged -= CallStateChanged;
                call.AudioVideoFlowConfigurationRequested -= AudioVideoFlowConfigurationRequested;
                call.ProvisionalResponseReceived -= ProvisionalResponseReceived;

                if (((_callDirection == MediaRelayCallDirection.LyncToProxy) && (call == _inCall)) ||
                    ((_callDirection == MediaRelayCallDirection.ProxyToLync) && (call == _outCall)))
                {
                    call.TransferReceived -= LyncCallTransferReceived;
                }
            }
        }

        /// <summary>
        /// Every flow created on either leg is watched, so relaying starts whenever its media turns
        /// Active.
        /// </summary>
        private void AudioVideoFlowConfigurationRequested(object sender, AudioVideoFlowConfigurationRequestedEventArgs e)
        {
            e.Flow.StateChanged += FlowStateChanged;
        }

        private void FlowStateChanged(object sender, MediaFlowStateChangedEventArgs e)
        {
            var flow = (AudioVideoFlow)sender;

            if (e.State == MediaFlowState.Active)
            {
                // Because the counter never goes down, at most two relay threads start for the
                // pair, one per direction; a third Active event gets a count of 3 and is ignored.
                if (Interlocked.Increment(ref _numActiveFlows) <= 2)
                {
                    var otherCall = GetPeerCall(flow.Call);
                    // A separate thread is used because MediaRelayThread blocks on Read until the
                    // stream ends.
                    var thread = new Thread(delegate() { MediaRelayThread(flow, otherCall); }) { Priority = ThreadPriority.AboveNormal };
                    thread.Start();
                }
            }
            else if (e.State == MediaFlowState.Terminated)
            {
                // A terminated flow is unhooked and both connector kinds are detached from it,
                // which releases connectors a relay thread may have attached.
                flow.StateChanged -= FlowStateChanged;
                flow.SpeechRecognitionConnector?.DetachFlow();
                flow.SpeechSynthesisConnector?.DetachFlow();
            }
        }

        /// <summary>
        /// Bytes requested per Read call; Read may return fewer.
        /// </summary>
        public const int BufferSize = 160;

        /// <summary>
        /// Pumps audio from one leg's flow into the other's until Read returns zero or the stream
        /// ends, and logs the read, write and discard counters on every exit path.
        /// </summary>
        private void MediaRelayThread(AudioVideoFlow activeFlow, AudioVideoCall otherCall)
        {
            long inBytesTotal = 0;
            long outBytesTotal = 0;
            long discardedBytesTotal = 0;
            long readCount = 0;
            long writeCount = 0;
            long discardCount = 0;
            bool otherCallFlowActive = false;

            try
            {
                using (var srConnector = new SpeechRecognitionConnector())
                {
                    srConnector.AttachFlow(activeFlow);
                    using (var srStream = srConnector.Start())
                    {
                        using (var ssConnector = new SpeechSynthesisConnector())
                        {
                            // The output format is copied from the input stream so the bytes can
                            // be written on without conversion.
                            ssConnector.AudioFormat = srStream.AudioFormat;

                            var buffer = new byte[BufferSize];
                            while (true)
                            {
                                var bytesRead = srStream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0)
                                {
                                    log.Warn("MediaRelay read zero bytes");
                                    break;
                                }

                                // inBytesTotal is still zero only before the first chunk is
                                // counted, so early media on the peer is tried at most once per
                                // thread; if the peer is not Incoming at that moment, it is never
                                // tried again.
                                if (inBytesTotal == 0 && otherCall.State == CallState.Incoming)
                                {
                                    try
                                    {
                                        log.Info("MediaRelay starting early media on incoming call leg after real early media data was received on outgoing call leg");
                                        // Early media is started asynchronously and its failures
                                        // are only logged, so relaying continues either way.
                                        otherCall.BeginEstablishEarlyMedia((ar) =>
                                            {
                                                try
                                                {
                                                    otherCall.EndEstablishEarlyMedia(ar);
                                                    log.Info("MediaRelay early media established successfully");
                                                }
                                                catch (Exception ex)
                                                {
                                                    log.Warn(ex, "MediaRelay otherCall.EndEstablishEarlyMedia error");
                                                }
                                            },
                                            null);
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Warn(ex, "MediaRelay otherCall.BeginEstablishEarlyMedia error");
                                    }
                                }
                                inBytesTotal += bytesRead;
                                ++readCount;

                                // Polled on every chunk until the peer's flow is Active; the
                                // connector is attached and started only once.
                                if (!otherCallFlowActive && otherCall.Flow?.State == MediaFlowState.Active)
                                {
                                    ssConnector.AttachFlow(otherCall.Flow);
                                    ssConnector.Start();
                                    otherCallFlowActive = true;
                                }

                                if (otherCallFlowActive)
                                {
                                    ssConnector.Write(buffer, 0, bytesRead);
                                    outBytesTotal += bytesRead;
                                    ++writeCount;
                                }
                                else
                                {
                                    // Audio read before the peer flow is Active is dropped, but
                                    // counted, so the final log shows how much was lost.
                                    discardedBytesTotal += bytesRead;
                                    ++discardCount;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.IO.EndOfStreamException)
            {
                log.Info("MediaRelayThread completed normally");
            }
            catch (Exception ex)
            {
                log.Warn(ex, "MediaRelayThread error");
            }
            finally
            {
                // For example, 50 reads of which 10 came before the peer flow was Active log as
                // 50/40/10 cycles and, with full 160-byte reads, 8000/6400/1600 bytes.
                log.Info($"MediaRelayThread Completed: {readCount}/{writeCount}/{discardCount} Read/Write/Discard cycles, {inBytesTotal}/{outBytesTotal}/{discardedBytesTotal} bytes");
            }
        }

        /// <summary>
        /// Forwards a provisional response from one leg to the other with the same code and text,
        /// skipping early-media responses and 100 responses; any failure is logged and swallowed.
        /// </summary>
        private void ProvisionalResponseReceived(object sender, CallProvisionalResponseReceivedEventArgs e)
        {
            try
            {
                if (!e.IsEarlyMedia && e.ResponseData.ResponseCode != 100)
                {
                    var call = (AudioVideoCall)sender;
                    var otherCall = GetPeerCall(call);
                    var options = new CallProvisionalResponseOptions() { ResponseText = e.ResponseData.ResponseText };
                    otherCall.SendProvisionalResponse(e.ResponseData.ResponseCode, options);
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to relay provisional response");
            }
        }

        /// <summary>
        /// Accepts a transfer received on the Lync-side leg and then asks the peer leg to transfer
        /// to itself; if either step fails, the call returned by the accept is terminated.
        /// </summary>
        private void LyncCallTransferReceived(object sender, AudioVideoCallTransferReceivedEventArgs e)
        {
            var acceptedCall = (AudioVideoCall)sender;

            log.Info($"User '{acceptedCall.Conversation.Endpoint.OwnerUri}' received transfer to '{e.TransferDestination}' by '{e.TransferredBy}'");

            try
            {
                // Stored in the field before the transfer starts, so both the callback below and
                // the catch block can see it.
                _callToEstablish = e.Accept(null);
                var peerCall = GetPeerCall(acceptedCall);

                log.Info("Starting self transfer on peer call");
                peerCall.BeginTransfer(peerCall, ar =>
                    {
                        try
                        {
                            peerCall.EndTransfer(ar);
                            log.Info("Self transfer succeeded");
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex, "Self transfer failed");
                            if (_callToEstablish != null)
                            {
                                // did not manage to relocate the user agent, in that case, terminate this call
                                TerminateCall(_callToEstablish);
                            }
                        }
                    },
                null);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "LyncCallTransferReceived error");
                if (_callToEstablish != null)
                {
                    // did not manage to relocate the user agent, in that case, terminate this call
                    TerminateCall(_callToEstablish);
                }
            }
        }

        /// <summary>
        /// Ends the call asynchronously without waiting; the caller continues at once.
        /// </summary>
        private static void TerminateCall(AudioVideoCall call)
        {
            call.BeginTerminate(delegate(IAsyncResult ar)
                {
                    call.EndTerminate(ar);
                },
                null);
        }

        /// <summary>
        /// Runs for both Terminating and Terminated, so the handlers come off as soon as a leg
        /// starts ending and the leg's link to this relay is cleared.
        /// </summary>
        private void CallStateChanged(object sender, CallStateChangedEventArgs e)
        {
            if (e.State == CallState.Terminated || e.State == CallState.Terminating)
            {
                var call = (AudioVideoCall)sender;
                RegisterEvents(call, false);
                call.ApplicationContext = null;
            }
        }
    }
}
