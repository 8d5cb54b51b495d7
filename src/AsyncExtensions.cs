/*
 * Turns the Begin/End asynchronous method pairs of the Microsoft.Rtc collaboration, signaling and
 * media types into Task-returning extension methods, so callers can await call, endpoint,
 * conference, session, presence and media operations. Every method follows the same path: it
 * rejects a null receiver at once, then hands the matching Begin and End methods and the caller's
 * arguments to TaskFactory.FromAsync. FromAsync starts the operation and completes the returned
 * task when End returns, or faults it when End throws. Where Begin needs more than three arguments
 * besides the callback and state, the method calls Begin itself and passes the resulting
 * IAsyncResult to FromAsync, because the delegate-based FromAsync overloads accept at most three.
 * The class holds no state and its methods never call one another, so nothing here imposes an
 * order of calls.
 */
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Collaboration.ConferenceManagement;
using Microsoft.Rtc.Collaboration.ContactsGroups;
using Microsoft.Rtc.Collaboration.Presence;
using Microsoft.Rtc.Collaboration.PinManagement;
using Microsoft.Rtc.Internal.Collaboration;
using Microsoft.Rtc.Internal.Collaboration.ApplicationSharing;
using Microsoft.Rtc.Internal.Collaboration.ApplicationSharing.Media;
using Microsoft.Rtc.Internal.Collaboration.ComponentModel;
using Microsoft.Rtc.Internal.Collaboration.Conferencing;
using Microsoft.Rtc.Internal.Collaboration.Conferencing.Commands;
using Microsoft.Rtc.Internal.Collaboration.DataCollaboration;
using Microsoft.Rtc.Internal.Collaboration.Media;
using Microsoft.Rtc.Internal.Signaling;
using Microsoft.Rtc.Signaling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace TorroVo
{
    /// <summary>
    /// The class is static and stateless, and each member forwards to one Begin/End pair on its
    /// receiver. Because the class is internal, the extensions are visible only inside this
    /// assembly. DebuggerStepThrough makes the debugger step over these wrappers rather than into
    /// them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static class AsyncExtensions
    {
        /// <summary>
        /// Wraps the endpoint's BeginDrain/EndDrain pair. The Task carries no result. It completes
        /// when EndDrain returns and faults with whatever EndDrain throws.
        /// </summary>
        public static Task DrainAsync(this ApplicationEndpoint source)
        {
            // ReferenceEquals is used instead of == so that an overloaded equality operator on the
            // receiver type cannot change the test. The method is not async, so the
            // ArgumentNullException leaves the call at once instead of being stored in a returned
            // task. The same check opens every method below.
            if (ReferenceEquals(source, null))
            {
                // The string matches the extension parameter's name, so the exception's ParamName
                // identifies the receiver and not some other argument.
                throw new ArgumentNullException("source");
            }
            // FromAsync calls BeginDrain immediately, passing its own callback and a null state,
            // so the task's AsyncState is null. That callback calls EndDrain and moves the task to
            // RanToCompletion or Faulted. No cancellation token is taken, so the task ends only
            // when the operation itself ends.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginDrain), new Action<IAsyncResult>(source.EndDrain), null);
        }

        /// <summary>
        /// This is a result-bearing variant. Task&lt;PinVerificationResult&gt;.Factory is used so
        /// that the value EndVerifyPin returns becomes the task's Result, and an exception from
        /// EndVerifyPin faults the task instead of producing a result.
        /// </summary>
        public static Task<PinVerificationResult> VerifyPinAsync(this ApplicationPinServices source, string uriToVerify, string pin, VerifyPinOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The explicit Func with three leading type arguments selects the BeginVerifyPin
            // overload that takes (string, string, VerifyPinOptions). uriToVerify, pin and options
            // are forwarded in that order without checks, so any null handling belongs to
            // BeginVerifyPin.
            return Task<PinVerificationResult>.Factory.FromAsync<string, string, VerifyPinOptions>(new Func<string, string, VerifyPinOptions, AsyncCallback, object, IAsyncResult>(source.BeginVerifyPin), new Func<IAsyncResult, PinVerificationResult>(source.EndVerifyPin), uriToVerify, pin, options, null);
        }

        /// <summary>
        /// The task's Result is the CallMessageData returned by EndEstablish. options goes to
        /// BeginEstablish unchanged.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this ApplicationSharingCall source, AppSharingCallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Naming the delegate type lets the compiler bind one BeginEstablish overload. Generic
            // type inference cannot infer TArg1 from a bare method group, and this type has
            // several Begin overloads.
            return Task<CallMessageData>.Factory.FromAsync<AppSharingCallEstablishOptions>(new Func<AppSharingCallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), options, null);
        }

        /// <summary>
        /// This is the argument-free form, FromAsync(begin, end, state). BeginActivate receives
        /// only the factory's callback and a null state.
        /// </summary>
        public static Task ActivateAsync(this ApplicationSharingHost source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // If BeginActivate completes synchronously, the factory still calls EndActivate
            // through the callback, so the task ends in the same states either way.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginActivate), new Action<IAsyncResult>(source.EndActivate), null);
        }

        /// <summary>
        /// Wraps BeginReleaseControl/EndReleaseControl with no extra arguments. Nothing here
        /// enforces an order between this method and RequestControlAsync.
        /// </summary>
        public static Task ReleaseControlAsync(this ApplicationSharingViewer source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // A failure reported by EndReleaseControl faults the task, so callers that await it
            // see the original exception rethrown.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginReleaseControl), new Action<IAsyncResult>(source.EndReleaseControl), null);
        }

        /// <summary>
        /// Wraps the viewer's BeginRequestControl/EndRequestControl pair. The task completes
        /// without a value once EndRequestControl returns.
        /// </summary>
        public static Task RequestControlAsync(this ApplicationSharingViewer source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Calling .Wait() or .Result on this task instead of awaiting it wraps an End failure
            // in an AggregateException. This is standard Task behaviour and applies to every
            // method here.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRequestControl), new Action<IAsyncResult>(source.EndRequestControl), null);
        }

        /// <summary>
        /// In this two-argument form, orbit and options become BeginEstablish's first two
        /// parameters and the Result is EndEstablish's CallMessageData.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this AudioVideoCall source, CallOrbit orbit, CallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<CallMessageData>.Factory.FromAsync<CallOrbit, CallEstablishOptions> fixes both
            // argument types, so the call binds the orbit overload and not the single-options
            // overload that follows.
            return Task<CallMessageData>.Factory.FromAsync<CallOrbit, CallEstablishOptions>(new Func<CallOrbit, CallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), orbit, options, null);
        }

        /// <summary>
        /// This overload has the same receiver and Result type as the orbit overload. The
        /// delegate's AudioVideoCallEstablishOptions parameter is what makes the compiler bind the
        /// single-options BeginEstablish.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this AudioVideoCall source, AudioVideoCallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            return Task<CallMessageData>.Factory.FromAsync<AudioVideoCallEstablishOptions>(new Func<AudioVideoCallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), options, null);
        }

        /// <summary>
        /// This is the argument-free early-media overload. It returns a plain Task because
        /// EndEstablishEarlyMedia is bound as an Action and produces no value.
        /// </summary>
        public static Task EstablishEarlyMediaAsync(this AudioVideoCall source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Both delegates name methods on the same receiver, so the IAsyncResult that
            // BeginEstablishEarlyMedia returns goes back to that receiver's
            // EndEstablishEarlyMedia.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEstablishEarlyMedia), new Action<IAsyncResult>(source.EndEstablishEarlyMedia), null);
        }

        /// <summary>
        /// Passes one CallProvisionalResponseOptions argument. Null is not filtered here and
        /// reaches BeginEstablishEarlyMedia as null.
        /// </summary>
        public static Task EstablishEarlyMediaAsync(this AudioVideoCall source, CallProvisionalResponseOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            return Task.Factory.FromAsync<CallProvisionalResponseOptions>(new Func<CallProvisionalResponseOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablishEarlyMedia), new Action<IAsyncResult>(source.EndEstablishEarlyMedia), options, null);
        }

        /// <summary>
        /// responseCode is forwarded as a plain int with no range check. For example,
        /// EstablishEarlyMediaAsync(183, opts) calls BeginEstablishEarlyMedia(183, opts, callback,
        /// null), and any rejection of the value surfaces from Begin or End.
        /// </summary>
        public static Task EstablishEarlyMediaAsync(this AudioVideoCall source, int responseCode, CallProvisionalResponseOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<int, CallProvisionalResponseOptions> matches the two-argument
            // BeginEstablishEarlyMedia overload. Its Action end delegate makes this a result-less
            // Task.
            return Task.Factory.FromAsync<int, CallProvisionalResponseOptions>(new Func<int, CallProvisionalResponseOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablishEarlyMedia), new Action<IAsyncResult>(source.EndEstablishEarlyMedia), responseCode, options, null);
        }

        /// <summary>
        /// The task's Result is the CallParkResponseData returned by EndPark. options reaches
        /// BeginPark unchanged.
        /// </summary>
        public static Task<CallParkResponseData> ParkAsync(this AudioVideoCall source, CallParkOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The single TArg1 overload of Task<T>.Factory.FromAsync is used, with
            // BeginPark(options, callback, state) as its begin delegate.
            return Task<CallParkResponseData>.Factory.FromAsync<CallParkOptions>(new Func<CallParkOptions, AsyncCallback, object, IAsyncResult>(source.BeginPark), new Func<IAsyncResult, CallParkResponseData>(source.EndPark), options, null);
        }

        /// <summary>
        /// Three arguments is the most that the delegate-based FromAsync overloads accept. This is
        /// therefore the widest call in the file that still passes Begin as a delegate; calls that
        /// need more use the IAsyncResult form further down.
        /// </summary>
        public static Task<CallMessageData> SendMessageAsync(this AudioVideoCall source, MessageType messageType, ContentDescription contentDescription, CallSendMessageRequestOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // messageType, contentDescription and options are forwarded positionally. Swapping two
            // arguments of the same type would still compile, so their order must match
            // BeginSendMessage's signature.
            return Task<CallMessageData>.Factory.FromAsync<MessageType, ContentDescription, CallSendMessageRequestOptions>(new Func<MessageType, ContentDescription, CallSendMessageRequestOptions, AsyncCallback, object, IAsyncResult>(source.BeginSendMessage), new Func<IAsyncResult, CallMessageData>(source.EndSendMessage), messageType, contentDescription, options, null);
        }

        /// <summary>
        /// This transfer overload takes only a target string. The Result is EndTransfer's
        /// CallMessageData.
        /// </summary>
        public static Task<CallMessageData> TransferAsync(this AudioVideoCall source, string targetUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The string type argument selects the BeginTransfer overload that takes a target URI
            // rather than a Call to replace.
            return Task<CallMessageData>.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginTransfer), new Func<IAsyncResult, CallMessageData>(source.EndTransfer), targetUri, null);
        }

        /// <summary>
        /// Adds CallTransferOptions after the target string. The Result type matches the other
        /// three transfer overloads.
        /// </summary>
        public static Task<CallMessageData> TransferAsync(this AudioVideoCall source, string targetUri, CallTransferOptions callTransferOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, CallTransferOptions> binds the two-argument string overload of
            // BeginTransfer.
            return Task<CallMessageData>.Factory.FromAsync<string, CallTransferOptions>(new Func<string, CallTransferOptions, AsyncCallback, object, IAsyncResult>(source.BeginTransfer), new Func<IAsyncResult, CallMessageData>(source.EndTransfer), targetUri, callTransferOptions, null);
        }

        /// <summary>
        /// Microsoft.Rtc.Collaboration.Call is written out in full. The delegate's parameter type
        /// separates this BeginTransfer overload from the string-target one.
        /// </summary>
        public static Task<CallMessageData> TransferAsync(this AudioVideoCall source, Microsoft.Rtc.Collaboration.Call callToReplace)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // callToReplace is passed by reference unchanged. The wrapper does not check it
            // against the receiver, so whatever relation the two calls need is left to
            // BeginTransfer.
            return Task<CallMessageData>.Factory.FromAsync<Microsoft.Rtc.Collaboration.Call>(new Func<Microsoft.Rtc.Collaboration.Call, AsyncCallback, object, IAsyncResult>(source.BeginTransfer), new Func<IAsyncResult, CallMessageData>(source.EndTransfer), callToReplace, null);
        }

        /// <summary>
        /// This overload combines a Call to replace with transfer options, and completes with
        /// EndTransfer's CallMessageData.
        /// </summary>
        public static Task<CallMessageData> TransferAsync(this AudioVideoCall source, Microsoft.Rtc.Collaboration.Call callToReplace, CallTransferOptions callTransferOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The two type arguments fix both parameters, so a null callToReplace still binds this
            // overload rather than the string one.
            return Task<CallMessageData>.Factory.FromAsync<Microsoft.Rtc.Collaboration.Call, CallTransferOptions>(new Func<Microsoft.Rtc.Collaboration.Call, CallTransferOptions, AsyncCallback, object, IAsyncResult>(source.BeginTransfer), new Func<IAsyncResult, CallMessageData>(source.EndTransfer), callToReplace, callTransferOptions, null);
        }

        /// <summary>
        /// Wraps the flow's BeginApplyChanges/EndApplyChanges pair with a template argument and
        /// produces no result.
        /// </summary>
        public static Task ApplyChangesAsync(this AudioVideoFlow source, AudioVideoFlowTemplate template)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // template is forwarded as the single TArg1 argument. The task completes once
            // EndApplyChanges returns.
            return Task.Factory.FromAsync<AudioVideoFlowTemplate>(new Func<AudioVideoFlowTemplate, AsyncCallback, object, IAsyncResult>(source.BeginApplyChanges), new Action<IAsyncResult>(source.EndApplyChanges), template, null);
        }

        /// <summary>
        /// This variant adds signaling headers. The sequence is passed on as is and never
        /// enumerated here, so a lazily built sequence runs only when the library enumerates it.
        /// </summary>
        public static Task ApplyChangesAsync(this AudioVideoFlow source, AudioVideoFlowTemplate template, IEnumerable<SignalingHeader> headers)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments select the BeginApplyChanges overload that takes
            // (AudioVideoFlowTemplate, IEnumerable<SignalingHeader>).
            return Task.Factory.FromAsync<AudioVideoFlowTemplate, IEnumerable<SignalingHeader>>(new Func<AudioVideoFlowTemplate, IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginApplyChanges), new Action<IAsyncResult>(source.EndApplyChanges), template, headers, null);
        }

        /// <summary>
        /// Passes a HoldType value to BeginHold. The enum value is not validated here.
        /// </summary>
        public static Task HoldAsync(this AudioVideoFlow source, HoldType holdType)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task carries no value. EndHold either returns, which completes the task, or
            // throws, which faults it.
            return Task.Factory.FromAsync<HoldType>(new Func<HoldType, AsyncCallback, object, IAsyncResult>(source.BeginHold), new Action<IAsyncResult>(source.EndHold), holdType, null);
        }

        /// <summary>
        /// This hold overload adds headers. Both arguments go through FromAsync's two-argument
        /// form.
        /// </summary>
        public static Task HoldAsync(this AudioVideoFlow source, HoldType holdType, IEnumerable<SignalingHeader> headers)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The delegate type lists HoldType first, matching BeginHold's parameter order, then
            // headers, callback and state.
            return Task.Factory.FromAsync<HoldType, IEnumerable<SignalingHeader>>(new Func<HoldType, IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginHold), new Action<IAsyncResult>(source.EndHold), holdType, headers, null);
        }

        /// <summary>
        /// Argument-free wrapper for BeginRetrieve/EndRetrieve on the flow.
        /// </summary>
        public static Task RetrieveAsync(this AudioVideoFlow source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync receives only the delegates and a null state, so BeginRetrieve is called
            // with the factory's callback alone.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRetrieve), new Action<IAsyncResult>(source.EndRetrieve), null);
        }

        /// <summary>
        /// Retrieve with headers. Here the generic argument of FromAsync is inferred from the
        /// explicit delegate instead of being written out.
        /// </summary>
        public static Task RetrieveAsync(this AudioVideoFlow source, IEnumerable<SignalingHeader> headers)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Inference works here because the delegate is already typed as
            // Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>, which fixes
            // TArg1.
            return Task.Factory.FromAsync(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginRetrieve), new Action<IAsyncResult>(source.EndRetrieve), headers, null);
        }

        /// <summary>
        /// Passes two route sequences to the MCU routing object. Neither is enumerated or checked
        /// here, and the task completes without a value.
        /// </summary>
        public static Task UpdateAudioRoutesAsync(this AudioVideoMcuRouting source, IEnumerable<OutgoingAudioRoute> outgoingRoutes, IEnumerable<IncomingAudioRoute> incomingRoutes)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The generic arguments are inferred from the delegate. outgoingRoutes is always
            // passed first and incomingRoutes second.
            return Task.Factory.FromAsync(new Func<IEnumerable<OutgoingAudioRoute>, IEnumerable<IncomingAudioRoute>, AsyncCallback, object, IAsyncResult>(source.BeginUpdateAudioRoutes), new Action<IAsyncResult>(source.EndUpdateAudioRoutes), outgoingRoutes, incomingRoutes, null);
        }

        /// <summary>
        /// Wraps BeginAddToDefaultRouting for a single participant endpoint. The result is a plain
        /// Task.
        /// </summary>
        public static Task AddToDefaultRoutingAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // endpoint is the only TArg1. A null endpoint is passed through to
            // BeginAddToDefaultRouting unchanged.
            return Task.Factory.FromAsync<ParticipantEndpoint>(new Func<ParticipantEndpoint, AsyncCallback, object, IAsyncResult>(source.BeginAddToDefaultRouting), new Action<IAsyncResult>(source.EndAddToDefaultRouting), endpoint, null);
        }

        /// <summary>
        /// Adds AddToDefaultRoutingOptions. Apart from that, it behaves the same as the
        /// one-argument overload.
        /// </summary>
        public static Task AddToDefaultRoutingAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint, AddToDefaultRoutingOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ParticipantEndpoint, AddToDefaultRoutingOptions> binds the two-argument
            // Begin overload.
            return Task.Factory.FromAsync<ParticipantEndpoint, AddToDefaultRoutingOptions>(new Func<ParticipantEndpoint, AddToDefaultRoutingOptions, AsyncCallback, object, IAsyncResult>(source.BeginAddToDefaultRouting), new Action<IAsyncResult>(source.EndAddToDefaultRouting), endpoint, options, null);
        }

        /// <summary>
        /// Dials out by destination string only. The string is not parsed or validated here.
        /// </summary>
        public static Task DialOutAsync(this AudioVideoMcuSession source, string destinationUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginDialOut(destinationUri, callback, null) starts the operation, and EndDialOut's
            // completion ends the task.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginDialOut), new Action<IAsyncResult>(source.EndDialOut), destinationUri, null);
        }

        /// <summary>
        /// Dial-out with AudioVideoMcuDialOutOptions. The options type alone separates it from the
        /// next overload, whose second parameter is McuDialOutOptions.
        /// </summary>
        public static Task DialOutAsync(this AudioVideoMcuSession source, string destinationUri, AudioVideoMcuDialOutOptions audioVideoMcuDialOutOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Because AudioVideoMcuDialOutOptions is named as TArg2, passing a value of that type
            // binds this Begin overload.
            return Task.Factory.FromAsync<string, AudioVideoMcuDialOutOptions>(new Func<string, AudioVideoMcuDialOutOptions, AsyncCallback, object, IAsyncResult>(source.BeginDialOut), new Action<IAsyncResult>(source.EndDialOut), destinationUri, audioVideoMcuDialOutOptions, null);
        }

        /// <summary>
        /// Dial-out with the more general McuDialOutOptions parameter type.
        /// </summary>
        public static Task DialOutAsync(this AudioVideoMcuSession source, string destinationUri, McuDialOutOptions mcuDialOutOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Both type arguments are explicit, so the compiler binds the McuDialOutOptions
            // overload of BeginDialOut.
            return Task.Factory.FromAsync<string, McuDialOutOptions>(new Func<string, McuDialOutOptions, AsyncCallback, object, IAsyncResult>(source.BeginDialOut), new Action<IAsyncResult>(source.EndDialOut), destinationUri, mcuDialOutOptions, null);
        }

        /// <summary>
        /// Argument-free wrapper around BeginDisableMuteAllMode/EndDisableMuteAllMode.
        /// </summary>
        public static Task DisableMuteAllModeAsync(this AudioVideoMcuSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes once EndDisableMuteAllMode returns. Repeated calls each start an
            // independent operation, because nothing is cached here.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginDisableMuteAllMode), new Action<IAsyncResult>(source.EndDisableMuteAllMode), null);
        }

        /// <summary>
        /// Adds DisableMuteAllModeOptions, which is forwarded without inspection.
        /// </summary>
        public static Task DisableMuteAllModeAsync(this AudioVideoMcuSession source, DisableMuteAllModeOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The options value is the single TArg1 for FromAsync.
            return Task.Factory.FromAsync<DisableMuteAllModeOptions>(new Func<DisableMuteAllModeOptions, AsyncCallback, object, IAsyncResult>(source.BeginDisableMuteAllMode), new Action<IAsyncResult>(source.EndDisableMuteAllMode), options, null);
        }

        /// <summary>
        /// Argument-free wrapper for enabling mute-all mode. It is structured the same way as the
        /// disable wrapper.
        /// </summary>
        public static Task EnableMuteAllModeAsync(this AudioVideoMcuSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The Begin and End delegates come from the same session instance, so the IAsyncResult
            // always returns to its own session.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEnableMuteAllMode), new Action<IAsyncResult>(source.EndEnableMuteAllMode), null);
        }

        /// <summary>
        /// The options overload for enabling mute-all mode.
        /// </summary>
        public static Task EnableMuteAllModeAsync(this AudioVideoMcuSession source, EnableMuteAllModeOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginEnableMuteAllMode(options, callback, null) starts the operation, and the Action
            // end delegate gives a result-less Task.
            return Task.Factory.FromAsync<EnableMuteAllModeOptions>(new Func<EnableMuteAllModeOptions, AsyncCallback, object, IAsyncResult>(source.BeginEnableMuteAllMode), new Action<IAsyncResult>(source.EndEnableMuteAllMode), options, null);
        }

        /// <summary>
        /// Forwards an AttendanceAnnouncementsStatus value. The value is not validated here.
        /// </summary>
        public static Task ModifyAttendanceAnnouncementsAsync(this AudioVideoMcuSession source, AttendanceAnnouncementsStatus status)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The status argument travels as TArg1 and appears unchanged in the Begin call.
            return Task.Factory.FromAsync<AttendanceAnnouncementsStatus>(new Func<AttendanceAnnouncementsStatus, AsyncCallback, object, IAsyncResult>(source.BeginModifyAttendanceAnnouncements), new Action<IAsyncResult>(source.EndModifyAttendanceAnnouncements), status, null);
        }

        /// <summary>
        /// The same operation with ModifyAttendanceAnnouncementOptions appended after the status.
        /// </summary>
        public static Task ModifyAttendanceAnnouncementsAsync(this AudioVideoMcuSession source, AttendanceAnnouncementsStatus status, ModifyAttendanceAnnouncementOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments bind the (status, options) overload of
            // BeginModifyAttendanceAnnouncements.
            return Task.Factory.FromAsync<AttendanceAnnouncementsStatus, ModifyAttendanceAnnouncementOptions>(new Func<AttendanceAnnouncementsStatus, ModifyAttendanceAnnouncementOptions, AsyncCallback, object, IAsyncResult>(source.BeginModifyAttendanceAnnouncements), new Action<IAsyncResult>(source.EndModifyAttendanceAnnouncements), status, options, null);
        }

        /// <summary>
        /// Wraps BeginMute for a participant endpoint. The task carries no result.
        /// </summary>
        public static Task MuteAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The endpoint goes through FromAsync's one-argument form. A failure appears only as a
            // faulted task or as an exception thrown from Begin.
            return Task.Factory.FromAsync<ParticipantEndpoint>(new Func<ParticipantEndpoint, AsyncCallback, object, IAsyncResult>(source.BeginMute), new Action<IAsyncResult>(source.EndMute), endpoint, null);
        }

        /// <summary>
        /// Mute with MuteOptions as the second argument.
        /// </summary>
        public static Task MuteAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint, MuteOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ParticipantEndpoint, MuteOptions> matches BeginMute's two-argument
            // overload.
            return Task.Factory.FromAsync<ParticipantEndpoint, MuteOptions>(new Func<ParticipantEndpoint, MuteOptions, AsyncCallback, object, IAsyncResult>(source.BeginMute), new Action<IAsyncResult>(source.EndMute), endpoint, options, null);
        }

        /// <summary>
        /// Wraps BeginRemoveFromDefaultRouting for one endpoint. It mirrors
        /// AddToDefaultRoutingAsync, but nothing ties the two calls together.
        /// </summary>
        public static Task RemoveFromDefaultRoutingAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // endpoint is forwarded unchanged, and EndRemoveFromDefaultRouting decides whether the
            // task completes or faults.
            return Task.Factory.FromAsync<ParticipantEndpoint>(new Func<ParticipantEndpoint, AsyncCallback, object, IAsyncResult>(source.BeginRemoveFromDefaultRouting), new Action<IAsyncResult>(source.EndRemoveFromDefaultRouting), endpoint, null);
        }

        /// <summary>
        /// The options overload for removal from default routing.
        /// </summary>
        public static Task RemoveFromDefaultRoutingAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint, RemoveFromDefaultRoutingOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The explicit delegate selects the (ParticipantEndpoint,
            // RemoveFromDefaultRoutingOptions) overload.
            return Task.Factory.FromAsync<ParticipantEndpoint, RemoveFromDefaultRoutingOptions>(new Func<ParticipantEndpoint, RemoveFromDefaultRoutingOptions, AsyncCallback, object, IAsyncResult>(source.BeginRemoveFromDefaultRouting), new Action<IAsyncResult>(source.EndRemoveFromDefaultRouting), endpoint, options, null);
        }

        /// <summary>
        /// Unlike the call-level TransferAsync methods, this MCU-session transfer returns a plain
        /// Task, because EndTransfer is bound here as an Action.
        /// </summary>
        public static Task TransferAsync(this AudioVideoMcuSession source, AudioVideoCall call, McuTransferOptions mcuTransferOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // call and mcuTransferOptions are forwarded in that order. The AudioVideoCall argument
            // is not checked against the session.
            return Task.Factory.FromAsync<AudioVideoCall, McuTransferOptions>(new Func<AudioVideoCall, McuTransferOptions, AsyncCallback, object, IAsyncResult>(source.BeginTransfer), new Action<IAsyncResult>(source.EndTransfer), call, mcuTransferOptions, null);
        }

        /// <summary>
        /// Wraps BeginUnmute for one endpoint with no result.
        /// </summary>
        public static Task UnmuteAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This is the one-argument FromAsync form, and its state is always null.
            return Task.Factory.FromAsync<ParticipantEndpoint>(new Func<ParticipantEndpoint, AsyncCallback, object, IAsyncResult>(source.BeginUnmute), new Action<IAsyncResult>(source.EndUnmute), endpoint, null);
        }

        /// <summary>
        /// Unmute with UnmuteOptions.
        /// </summary>
        public static Task UnmuteAsync(this AudioVideoMcuSession source, ParticipantEndpoint endpoint, UnmuteOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments fix the BeginUnmute overload that takes options.
            return Task.Factory.FromAsync<ParticipantEndpoint, UnmuteOptions>(new Func<ParticipantEndpoint, UnmuteOptions, AsyncCallback, object, IAsyncResult>(source.BeginUnmute), new Action<IAsyncResult>(source.EndUnmute), endpoint, options, null);
        }

        /// <summary>
        /// Argument-free establish for a back-to-back call. EndEstablish is bound as an Action
        /// here, so unlike the other call types no message data is returned.
        /// </summary>
        public static Task EstablishAsync(this BackToBackCall source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Because the end delegate is an Action<IAsyncResult>, any value EndEstablish might
            // produce is not surfaced through this task.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Action<IAsyncResult>(source.EndEstablish), null);
        }

        /// <summary>
        /// Terminates a back-to-back call with options. The options are forwarded without checks.
        /// </summary>
        public static Task TerminateAsync(this BackToBackCall source, BackToBackCallTerminateOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<BackToBackCallTerminateOptions> binds the options overload of
            // BeginTerminate.
            return Task.Factory.FromAsync<BackToBackCallTerminateOptions>(new Func<BackToBackCallTerminateOptions, AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), options, null);
        }

        /// <summary>
        /// The argument-free terminate overload for a back-to-back call.
        /// </summary>
        public static Task TerminateAsync(this BackToBackCall source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes once EndTerminate returns. A second call starts a fresh Begin/End
            // pair; nothing here guards against repeating it.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Argument-free initialization of a cached media relay token.
        /// </summary>
        public static Task InitializeAsync(this CachedMediaRelayToken source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginInitialize receives only the callback and a null state. The task produces no
            // value.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginInitialize), new Action<IAsyncResult>(source.EndInitialize), null);
        }

        /// <summary>
        /// Initialization with a request collection and a route. The collection is passed by
        /// reference and never copied or read here.
        /// </summary>
        public static Task InitializeAsync(this CachedMediaRelayToken source, ICollection<MediaRelayTokenRequestData> requestList, MediaRelayTokenRequestRoute route)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments select the (ICollection<MediaRelayTokenRequestData>,
            // MediaRelayTokenRequestRoute) overload.
            return Task.Factory.FromAsync<ICollection<MediaRelayTokenRequestData>, MediaRelayTokenRequestRoute>(new Func<ICollection<MediaRelayTokenRequestData>, MediaRelayTokenRequestRoute, AsyncCallback, object, IAsyncResult>(source.BeginInitialize), new Action<IAsyncResult>(source.EndInitialize), requestList, route, null);
        }

        /// <summary>
        /// Accepts an incoming call. The Result is the CallMessageData returned by EndAccept.
        /// </summary>
        public static Task<CallMessageData> AcceptAsync(this Microsoft.Rtc.Collaboration.Call source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<CallMessageData>.Factory's argument-free FromAsync is used, so BeginAccept gets
            // only the callback and state.
            return Task<CallMessageData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Func<IAsyncResult, CallMessageData>(source.EndAccept), null);
        }

        /// <summary>
        /// Accept with CallAcceptOptions. It has the same Result type as the argument-free
        /// overload.
        /// </summary>
        public static Task<CallMessageData> AcceptAsync(this Microsoft.Rtc.Collaboration.Call source, CallAcceptOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1, forwarded unchanged to BeginAccept.
            return Task<CallMessageData>.Factory.FromAsync<CallAcceptOptions>(new Func<CallAcceptOptions, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Func<IAsyncResult, CallMessageData>(source.EndAccept), options, null);
        }

        /// <summary>
        /// Establishes a call using the base Call type. The Result is EndEstablish's
        /// CallMessageData.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this Microsoft.Rtc.Collaboration.Call source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This extension targets Microsoft.Rtc.Collaboration.Call, so it applies to any
            // derived call type that has no more specific overload in this class.
            return Task<CallMessageData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), null);
        }

        /// <summary>
        /// Establish with CallEstablishOptions on the base Call type.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this Microsoft.Rtc.Collaboration.Call source, CallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The delegate's parameter type binds the options-only BeginEstablish on Call.
            return Task<CallMessageData>.Factory.FromAsync<CallEstablishOptions>(new Func<CallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), options, null);
        }

        /// <summary>
        /// Establish with an explicit destination string and options. Both are forwarded
        /// positionally.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this Microsoft.Rtc.Collaboration.Call source, string destinationUri, CallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, CallEstablishOptions> selects the destination overload of
            // BeginEstablish.
            return Task<CallMessageData>.Factory.FromAsync<string, CallEstablishOptions>(new Func<string, CallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), destinationUri, options, null);
        }

        /// <summary>
        /// The wrapper carries the same Obsolete attribute as the member it calls. Callers
        /// therefore still get the warning, and the call inside, being made from an obsolete
        /// member, raises none. The Result is EndSendInfo's SipResponseData.
        /// </summary>
        [Obsolete("This method will be removed from future versions. AudioVideoCall users can refer to AudioVideoCall.BeginSendMessage(). Derived class implementation can refer to protected method BeginSendMessage().")]
        public static Task<SipResponseData> SendInfoAsync(this Microsoft.Rtc.Collaboration.Call source, ContentType contentType, byte[] contentBody, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // contentType, contentBody and signalingHeaders make exactly three arguments, the most
            // the delegate-based FromAsync accepts. The byte array is passed by reference, so
            // changing it before the operation finishes may affect what is sent.
            return Task<SipResponseData>.Factory.FromAsync<ContentType, byte[], IEnumerable<SignalingHeader>>(new Func<ContentType, byte[], IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginSendInfo), new Func<IAsyncResult, SipResponseData>(source.EndSendInfo), contentType, contentBody, signalingHeaders, null);
        }

        /// <summary>
        /// Argument-free terminate on the base Call type. The task carries no value.
        /// </summary>
        public static Task TerminateAsync(this Microsoft.Rtc.Collaboration.Call source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The Action end delegate means only completion or failure is reported.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Terminate with CallTerminateOptions.
        /// </summary>
        public static Task TerminateAsync(this Microsoft.Rtc.Collaboration.Call source, CallTerminateOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options reaches BeginTerminate as its first argument, followed by the callback and a
            // null state.
            return Task.Factory.FromAsync<CallTerminateOptions>(new Func<CallTerminateOptions, AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), options, null);
        }

        /// <summary>
        /// Terminate with a header sequence. The sequence is not enumerated here.
        /// </summary>
        public static Task TerminateAsync(this Microsoft.Rtc.Collaboration.Call source, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<IEnumerable<SignalingHeader>> separates this overload from the options one
            // by parameter type.
            return Task.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), signalingHeaders, null);
        }

        /// <summary>
        /// Sends a transfer notification from event arguments. The event-args object is the
        /// receiver, so the operation runs against that specific received transfer.
        /// </summary>
        public static Task SendTransferNotificationAsync(this CallTransferReceivedEventArgs source, int responseCode, CallTransferNotificationOptions notificationOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // responseCode and notificationOptions are forwarded in order without any range check
            // on the integer.
            return Task.Factory.FromAsync<int, CallTransferNotificationOptions>(new Func<int, CallTransferNotificationOptions, AsyncCallback, object, IAsyncResult>(source.BeginSendTransferNotification), new Action<IAsyncResult>(source.EndSendTransferNotification), responseCode, notificationOptions, null);
        }

        /// <summary>
        /// Changes the platform certificate using an X509Certificate instance.
        /// </summary>
        public static Task ChangeCertificateAsync(this CollaborationPlatform source, X509Certificate certificate)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The certificate object is handed over by reference. Whether it is kept or disposed
            // is up to the platform.
            return Task.Factory.FromAsync<X509Certificate>(new Func<X509Certificate, AsyncCallback, object, IAsyncResult>(source.BeginChangeCertificate), new Action<IAsyncResult>(source.EndChangeCertificate), certificate, null);
        }

        /// <summary>
        /// Identifies the certificate by issuer name and serial-number bytes instead of by an
        /// object.
        /// </summary>
        public static Task ChangeCertificateAsync(this CollaborationPlatform source, string certificateIssuerName, byte[] certificateSerialNumber)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, byte[]> selects this BeginChangeCertificate overload. The byte
            // array reaches Begin unchanged.
            return Task.Factory.FromAsync<string, byte[]>(new Func<string, byte[], AsyncCallback, object, IAsyncResult>(source.BeginChangeCertificate), new Action<IAsyncResult>(source.EndChangeCertificate), certificateIssuerName, certificateSerialNumber, null);
        }

        /// <summary>
        /// Argument-free wrapper for the platform's BeginShutdown/EndShutdown pair.
        /// </summary>
        public static Task ShutdownAsync(this CollaborationPlatform source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes when EndShutdown returns. Nothing here ties it to StartupAsync,
            // so pairing startup and shutdown is the caller's responsibility.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginShutdown), new Action<IAsyncResult>(source.EndShutdown), null);
        }

        /// <summary>
        /// Argument-free wrapper for BeginStartup/EndStartup.
        /// </summary>
        public static Task StartupAsync(this CollaborationPlatform source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // A startup failure reported by EndStartup faults the task rather than being thrown
            // from this method.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginStartup), new Action<IAsyncResult>(source.EndStartup), null);
        }

        /// <summary>
        /// Accepts a conference invitation. Here EndAccept is bound as an Action, so no value is
        /// returned.
        /// </summary>
        public static Task AcceptAsync(this ConferenceInvitation source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This is the argument-free form, so BeginAccept receives only the factory callback
            // and a null state.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Action<IAsyncResult>(source.EndAccept), null);
        }

        /// <summary>
        /// Accept with ConferenceInvitationAcceptOptions.
        /// </summary>
        public static Task AcceptAsync(this ConferenceInvitation source, ConferenceInvitationAcceptOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1, forwarded to BeginAccept unchanged.
            return Task.Factory.FromAsync<ConferenceInvitationAcceptOptions>(new Func<ConferenceInvitationAcceptOptions, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Action<IAsyncResult>(source.EndAccept), options, null);
        }

        /// <summary>
        /// Delivers the invitation to one destination. The Result is the
        /// ConferenceInvitationResponse returned by EndDeliver.
        /// </summary>
        public static Task<ConferenceInvitationResponse> DeliverAsync(this ConferenceInvitation source, string destinationUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<ConferenceInvitationResponse>.Factory carries EndDeliver's return value into
            // the task's Result.
            return Task<ConferenceInvitationResponse>.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginDeliver), new Func<IAsyncResult, ConferenceInvitationResponse>(source.EndDeliver), destinationUri, null);
        }

        /// <summary>
        /// Delivery with ConferenceInvitationDeliverOptions after the destination.
        /// </summary>
        public static Task<ConferenceInvitationResponse> DeliverAsync(this ConferenceInvitation source, string destinationUri, ConferenceInvitationDeliverOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Both type arguments are explicit, so the (string, options) overload of BeginDeliver
            // is bound.
            return Task<ConferenceInvitationResponse>.Factory.FromAsync<string, ConferenceInvitationDeliverOptions>(new Func<string, ConferenceInvitationDeliverOptions, AsyncCallback, object, IAsyncResult>(source.BeginDeliver), new Func<IAsyncResult, ConferenceInvitationResponse>(source.EndDeliver), destinationUri, options, null);
        }

        /// <summary>
        /// Cancels a conference by id string. The id is not checked for being empty.
        /// </summary>
        public static Task CancelConferenceAsync(this ConferenceServices source, string conferenceId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginCancelConference(conferenceId, callback, null) starts the operation, and the
            // Task has no result.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginCancelConference), new Action<IAsyncResult>(source.EndCancelConference), conferenceId, null);
        }

        /// <summary>
        /// Cancel with a SchedulingTemplate as well as the id.
        /// </summary>
        public static Task CancelConferenceAsync(this ConferenceServices source, string conferenceId, SchedulingTemplate schedulingTemplate)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, SchedulingTemplate> binds the two-argument BeginCancelConference.
            return Task.Factory.FromAsync<string, SchedulingTemplate>(new Func<string, SchedulingTemplate, AsyncCallback, object, IAsyncResult>(source.BeginCancelConference), new Action<IAsyncResult>(source.EndCancelConference), conferenceId, schedulingTemplate, null);
        }

        /// <summary>
        /// The Result is the bool from EndCheckPasscodeIsOptional. A failure faults the task
        /// instead of producing false, so a faulted task must not be read as "passcode required".
        /// </summary>
        public static Task<bool> CheckPasscodeIsOptionalAsync(this ConferenceServices source, RealTimeAddress conferenceAddress)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // conferenceAddress is the only TArg1, and Task<bool>.Factory turns End's bool into
            // the Result.
            return Task<bool>.Factory.FromAsync<RealTimeAddress>(new Func<RealTimeAddress, AsyncCallback, object, IAsyncResult>(source.BeginCheckPasscodeIsOptional), new Func<IAsyncResult, bool>(source.EndCheckPasscodeIsOptional), conferenceAddress, null);
        }

        /// <summary>
        /// The Result is the Conference object returned by EndGetConference for the given id.
        /// </summary>
        public static Task<Microsoft.Rtc.Collaboration.Conference> GetConferenceAsync(this ConferenceServices source, string conferenceId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The full name Microsoft.Rtc.Collaboration.Conference is used both for the task type
            // and for the End delegate's return type.
            return Task<Microsoft.Rtc.Collaboration.Conference>.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginGetConference), new Func<IAsyncResult, Microsoft.Rtc.Collaboration.Conference>(source.EndGetConference), conferenceId, null);
        }

        /// <summary>
        /// Argument-free query. The Result is the Collection&lt;ConferenceSummary&gt; that
        /// EndGetConferenceSummaries returns, which may be empty.
        /// </summary>
        public static Task<Collection<ConferenceSummary>> GetConferenceSummariesAsync(this ConferenceServices source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The factory's argument-free FromAsync overload is used, with a null state.
            return Task<Collection<ConferenceSummary>>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginGetConferenceSummaries), new Func<IAsyncResult, Collection<ConferenceSummary>>(source.EndGetConferenceSummaries), null);
        }

        /// <summary>
        /// The same query filtered by a SchedulingTemplate argument.
        /// </summary>
        public static Task<Collection<ConferenceSummary>> GetConferenceSummariesAsync(this ConferenceServices source, SchedulingTemplate schedulingTemplate)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // schedulingTemplate is the TArg1 that selects the templated
            // BeginGetConferenceSummaries overload.
            return Task<Collection<ConferenceSummary>>.Factory.FromAsync<SchedulingTemplate>(new Func<SchedulingTemplate, AsyncCallback, object, IAsyncResult>(source.BeginGetConferenceSummaries), new Func<IAsyncResult, Collection<ConferenceSummary>>(source.EndGetConferenceSummaries), schedulingTemplate, null);
        }

        /// <summary>
        /// The Result is the string that EndGetConferenceUriByPhoneConferenceId returns for the
        /// phone conference id passed in.
        /// </summary>
        public static Task<string> GetConferenceUriByPhoneConferenceIdAsync(this ConferenceServices source, string phoneConferenceId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<string>.Factory with a string TArg1: the input and output are both strings, but
            // they are separate values.
            return Task<string>.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginGetConferenceUriByPhoneConferenceId), new Func<IAsyncResult, string>(source.EndGetConferenceUriByPhoneConferenceId), phoneConferenceId, null);
        }

        /// <summary>
        /// The Result is the ConferencingCapabilities object from End. No arguments are sent.
        /// </summary>
        public static Task<ConferencingCapabilities> GetConferencingCapabilitiesAsync(this ConferenceServices source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Argument-free result form, with BeginGetConferencingCapabilities(callback, null).
            return Task<ConferencingCapabilities>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginGetConferencingCapabilities), new Func<IAsyncResult, ConferencingCapabilities>(source.EndGetConferencingCapabilities), null);
        }

        /// <summary>
        /// The Result is the Conference that EndScheduleConference returns for the supplied
        /// schedule information.
        /// </summary>
        public static Task<Microsoft.Rtc.Collaboration.Conference> ScheduleConferenceAsync(this ConferenceServices source, ConferenceScheduleInformation information)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The information object is forwarded as TArg1 and not copied or validated here.
            return Task<Microsoft.Rtc.Collaboration.Conference>.Factory.FromAsync<ConferenceScheduleInformation>(new Func<ConferenceScheduleInformation, AsyncCallback, object, IAsyncResult>(source.BeginScheduleConference), new Func<IAsyncResult, Microsoft.Rtc.Collaboration.Conference>(source.EndScheduleConference), information, null);
        }

        /// <summary>
        /// Takes the same ConferenceScheduleInformation type as scheduling. The Result is the
        /// Conference returned by EndUpdateConference.
        /// </summary>
        public static Task<Microsoft.Rtc.Collaboration.Conference> UpdateConferenceAsync(this ConferenceServices source, ConferenceScheduleInformation information)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This is identical in shape to ScheduleConferenceAsync. Only the Begin/End pair
            // differs, so mixing up the two wrappers would still compile.
            return Task<Microsoft.Rtc.Collaboration.Conference>.Factory.FromAsync<ConferenceScheduleInformation>(new Func<ConferenceScheduleInformation, AsyncCallback, object, IAsyncResult>(source.BeginUpdateConference), new Func<IAsyncResult, Microsoft.Rtc.Collaboration.Conference>(source.EndUpdateConference), information, null);
        }

        /// <summary>
        /// The Result is the bool that EndVerifyPasscode returns. An End exception faults the task
        /// rather than yielding false.
        /// </summary>
        public static Task<bool> VerifyPasscodeAsync(this ConferenceServices source, RealTimeAddress conferenceAddress, string passcode)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // conferenceAddress comes first and passcode second, matching BeginVerifyPasscode's
            // (RealTimeAddress, string) parameters.
            return Task<bool>.Factory.FromAsync<RealTimeAddress, string>(new Func<RealTimeAddress, string, AsyncCallback, object, IAsyncResult>(source.BeginVerifyPasscode), new Func<IAsyncResult, bool>(source.EndVerifyPasscode), conferenceAddress, passcode, null);
        }

        /// <summary>
        /// Ejects a participant through the conference session. The task carries no value.
        /// </summary>
        public static Task EjectAsync(this ConferenceSession source, ConversationParticipant participant)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // participant is forwarded as TArg1, and EndEject's outcome alone determines the task
            // state.
            return Task.Factory.FromAsync<ConversationParticipant>(new Func<ConversationParticipant, AsyncCallback, object, IAsyncResult>(source.BeginEject), new Action<IAsyncResult>(source.EndEject), participant, null);
        }

        /// <summary>
        /// Eject with EjectOptions on the conference session.
        /// </summary>
        public static Task EjectAsync(this ConferenceSession source, ConversationParticipant participant, EjectOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments select the (ConversationParticipant, EjectOptions) overload of
            // BeginEject.
            return Task.Factory.FromAsync<ConversationParticipant, EjectOptions>(new Func<ConversationParticipant, EjectOptions, AsyncCallback, object, IAsyncResult>(source.BeginEject), new Action<IAsyncResult>(source.EndEject), participant, options, null);
        }

        /// <summary>
        /// The Result is the ConferenceSessionExtendedProperties object returned by
        /// EndGetExtendedProperties.
        /// </summary>
        public static Task<ConferenceSessionExtendedProperties> GetExtendedPropertiesAsync(this ConferenceSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<T> form, with BeginGetExtendedProperties(callback, null).
            return Task<ConferenceSessionExtendedProperties>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginGetExtendedProperties), new Func<IAsyncResult, ConferenceSessionExtendedProperties>(source.EndGetExtendedProperties), null);
        }

        /// <summary>
        /// This obsolete join overload takes no arguments. The attribute passes the member's
        /// deprecation on to callers and keeps the inner call free of warnings.
        /// </summary>
        [Obsolete("This method will be removed from future versions. Use BeginJoin(ConferenceJoinOptions options,AsyncCallback userCallback, object state) or BeginJoin(string conferenceUri,ConferenceJoinOptions options,AsyncCallback userCallback, object state)")]
        public static Task JoinAsync(this ConferenceSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginJoin with no leading arguments is selected by the Func<AsyncCallback, object,
            // IAsyncResult> delegate type.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginJoin), new Action<IAsyncResult>(source.EndJoin), null);
        }

        /// <summary>
        /// Obsolete join that takes ConferenceJoinInformation. It is marked Obsolete for the same
        /// reason as the argument-free overload.
        /// </summary>
        [Obsolete("This method will be removed from future versions. Use BeginJoin(ConferenceJoinOptions options,AsyncCallback userCallback, object state) or BeginJoin(string conferenceUri,ConferenceJoinOptions options,AsyncCallback userCallback, object state)")]
        public static Task JoinAsync(this ConferenceSession source, ConferenceJoinInformation information)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // information is the only TArg1, and the call binds the BeginJoin overload that takes
            // ConferenceJoinInformation.
            return Task.Factory.FromAsync<ConferenceJoinInformation>(new Func<ConferenceJoinInformation, AsyncCallback, object, IAsyncResult>(source.BeginJoin), new Action<IAsyncResult>(source.EndJoin), information, null);
        }

        /// <summary>
        /// Joins with ConferenceJoinOptions. The task completes once EndJoin returns.
        /// </summary>
        public static Task JoinAsync(this ConferenceSession source, ConferenceJoinOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ConferenceJoinOptions> separates this overload from the MeetNowOptions one
            // by its argument type.
            return Task.Factory.FromAsync<ConferenceJoinOptions>(new Func<ConferenceJoinOptions, AsyncCallback, object, IAsyncResult>(source.BeginJoin), new Action<IAsyncResult>(source.EndJoin), options, null);
        }

        /// <summary>
        /// Joins using MeetNowOptions. The parameter type alone selects this BeginJoin overload.
        /// </summary>
        public static Task JoinAsync(this ConferenceSession source, MeetNowOptions meetNowOptions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // meetNowOptions is forwarded unchanged, and EndJoin reports completion or failure.
            return Task.Factory.FromAsync<MeetNowOptions>(new Func<MeetNowOptions, AsyncCallback, object, IAsyncResult>(source.BeginJoin), new Action<IAsyncResult>(source.EndJoin), meetNowOptions, null);
        }

        /// <summary>
        /// Joins a conference identified by a URI string, with options.
        /// </summary>
        public static Task JoinAsync(this ConferenceSession source, string conferenceUri, ConferenceJoinOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, ConferenceJoinOptions> binds the (string, options) BeginJoin.
            return Task.Factory.FromAsync<string, ConferenceJoinOptions>(new Func<string, ConferenceJoinOptions, AsyncCallback, object, IAsyncResult>(source.BeginJoin), new Action<IAsyncResult>(source.EndJoin), conferenceUri, options, null);
        }

        /// <summary>
        /// Argument-free lock of the conference. The task carries no value.
        /// </summary>
        public static Task LockConferenceAsync(this ConferenceSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginLockConference(callback, null) is started immediately when this method is
            // called.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginLockConference), new Action<IAsyncResult>(source.EndLockConference), null);
        }

        /// <summary>
        /// Lock with LockConferenceOptions.
        /// </summary>
        public static Task LockConferenceAsync(this ConferenceSession source, LockConferenceOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1 for BeginLockConference.
            return Task.Factory.FromAsync<LockConferenceOptions>(new Func<LockConferenceOptions, AsyncCallback, object, IAsyncResult>(source.BeginLockConference), new Action<IAsyncResult>(source.EndLockConference), options, null);
        }

        /// <summary>
        /// Three enum-like settings are forwarded in the order accessLevel, lobbyBypass,
        /// automaticLeaderAssignment. That is the maximum of three that the delegate form supports.
        /// </summary>
        public static Task ModifyConferenceConfigurationAsync(this ConferenceSession source, ConferenceAccessLevel accessLevel, LobbyBypass lobbyBypass, AutomaticLeaderAssignment automaticLeaderAssignment)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Each of the three type arguments is written out, so the Begin overload is fixed by
            // parameter types and not by position alone.
            return Task.Factory.FromAsync<ConferenceAccessLevel, LobbyBypass, AutomaticLeaderAssignment>(new Func<ConferenceAccessLevel, LobbyBypass, AutomaticLeaderAssignment, AsyncCallback, object, IAsyncResult>(source.BeginModifyConferenceConfiguration), new Action<IAsyncResult>(source.EndModifyConferenceConfiguration), accessLevel, lobbyBypass, automaticLeaderAssignment, null);
        }

        /// <summary>
        /// This overload needs four arguments, one more than the delegate-based FromAsync accepts.
        /// It therefore calls BeginModifyConferenceConfiguration directly and gives FromAsync the
        /// resulting IAsyncResult.
        /// </summary>
        public static Task ModifyConferenceConfigurationAsync(this ConferenceSession source, ConferenceAccessLevel accessLevel, LobbyBypass lobbyBypass, AutomaticLeaderAssignment automaticLeaderAssignment, ModifyConferenceConfigurationOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Begin runs before FromAsync, with a null callback and a null state, so any exception
            // it throws leaves this method before a Task exists. FromAsync(IAsyncResult, end) then
            // waits for that IAsyncResult to complete and calls EndModifyConferenceConfiguration.
            return Task.Factory.FromAsync(source.BeginModifyConferenceConfiguration(accessLevel, lobbyBypass, automaticLeaderAssignment, options, null, null), new Action<IAsyncResult>(source.EndModifyConferenceConfiguration));
        }

        /// <summary>
        /// Changes a participant's role. participant and role are forwarded positionally.
        /// </summary>
        public static Task ModifyRoleAsync(this ConferenceSession source, ConversationParticipant participant, ConferencingRole role)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments bind the (ConversationParticipant, ConferencingRole) overload of
            // BeginModifyRole.
            return Task.Factory.FromAsync<ConversationParticipant, ConferencingRole>(new Func<ConversationParticipant, ConferencingRole, AsyncCallback, object, IAsyncResult>(source.BeginModifyRole), new Action<IAsyncResult>(source.EndModifyRole), participant, role, null);
        }

        /// <summary>
        /// Role change with ModifyRoleOptions, making three arguments, which still fits the
        /// delegate form.
        /// </summary>
        public static Task ModifyRoleAsync(this ConferenceSession source, ConversationParticipant participant, ConferencingRole role, ModifyRoleOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync with three type arguments selects the BeginModifyRole overload that takes
            // options.
            return Task.Factory.FromAsync<ConversationParticipant, ConferencingRole, ModifyRoleOptions>(new Func<ConversationParticipant, ConferencingRole, ModifyRoleOptions, AsyncCallback, object, IAsyncResult>(source.BeginModifyRole), new Action<IAsyncResult>(source.EndModifyRole), participant, role, options, null);
        }

        /// <summary>
        /// Argument-free terminate of the conference, as opposed to leaving it. The task carries no
        /// value.
        /// </summary>
        public static Task TerminateConferenceAsync(this ConferenceSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginTerminateConference(callback, null) starts the operation, and
            // EndTerminateConference completes it.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminateConference), new Action<IAsyncResult>(source.EndTerminateConference), null);
        }

        /// <summary>
        /// Unlock with UnlockConferenceOptions. This overload is declared before the argument-free
        /// one, which has no effect on how overloads bind.
        /// </summary>
        public static Task UnlockConferenceAsync(this ConferenceSession source, UnlockConferenceOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the only TArg1 for BeginUnlockConference.
            return Task.Factory.FromAsync<UnlockConferenceOptions>(new Func<UnlockConferenceOptions, AsyncCallback, object, IAsyncResult>(source.BeginUnlockConference), new Action<IAsyncResult>(source.EndUnlockConference), options, null);
        }

        /// <summary>
        /// The argument-free unlock overload.
        /// </summary>
        public static Task UnlockConferenceAsync(this ConferenceSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free FromAsync form, with a null state, like LockConferenceAsync.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginUnlockConference), new Action<IAsyncResult>(source.EndUnlockConference), null);
        }

        /// <summary>
        /// Adds a contact by URI string. The task carries no result.
        /// </summary>
        public static Task AddContactAsync(this ContactGroupServices source, string contactUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // contactUri reaches BeginAddContact unchanged and is not checked for null or format.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginAddContact), new Action<IAsyncResult>(source.EndAddContact), contactUri, null);
        }

        /// <summary>
        /// Adds a contact with ContactAddOptions.
        /// </summary>
        public static Task AddContactAsync(this ContactGroupServices source, string contactUri, ContactAddOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, ContactAddOptions> binds the two-argument BeginAddContact.
            return Task.Factory.FromAsync<string, ContactAddOptions>(new Func<string, ContactAddOptions, AsyncCallback, object, IAsyncResult>(source.BeginAddContact), new Action<IAsyncResult>(source.EndAddContact), contactUri, options, null);
        }

        /// <summary>
        /// This obsolete six-argument overload exceeds the delegate form's three-argument limit.
        /// Begin is therefore called directly. The Obsolete attribute passes the warning on to
        /// callers.
        /// </summary>
        [Obsolete("This method will be removed from future Versions. Please use BeginAddContact(contactUri, options, userCallback, state) instead.")]
        public static Task AddContactAsync(this ContactGroupServices source, string contactUri, string contactName, bool isSubscribed, string contactData, string contactExtension, int[] groupIds)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginAddContact receives all six values in order, plus a null callback and null
            // state. Any exception from Begin is thrown here, and EndAddContact later decides
            // whether the task completes or faults.
            return Task.Factory.FromAsync(source.BeginAddContact(contactUri, contactName, isSubscribed, contactData, contactExtension, groupIds, null, null), new Action<IAsyncResult>(source.EndAddContact));
        }

        /// <summary>
        /// Adds a group with a name string and a data string, both forwarded unchanged.
        /// </summary>
        public static Task AddGroupAsync(this ContactGroupServices source, string groupName, string groupData)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, string> takes groupName first and groupData second. Swapping them
            // would still compile.
            return Task.Factory.FromAsync<string, string>(new Func<string, string, AsyncCallback, object, IAsyncResult>(source.BeginAddGroup), new Action<IAsyncResult>(source.EndAddGroup), groupName, groupData, null);
        }

        /// <summary>
        /// Deletes a contact by URI. The task carries no value.
        /// </summary>
        public static Task DeleteContactAsync(this ContactGroupServices source, string contactUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // contactUri is passed as the one TArg1 for BeginDeleteContact.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginDeleteContact), new Action<IAsyncResult>(source.EndDeleteContact), contactUri, null);
        }

        /// <summary>
        /// Deletes a group by integer id. For example, DeleteGroupAsync(7) calls
        /// BeginDeleteGroup(7, callback, null). The id is not range-checked.
        /// </summary>
        public static Task DeleteGroupAsync(this ContactGroupServices source, int groupId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The int is passed by value. The task completes when EndDeleteGroup returns.
            return Task.Factory.FromAsync<int>(new Func<int, AsyncCallback, object, IAsyncResult>(source.BeginDeleteGroup), new Action<IAsyncResult>(source.EndDeleteGroup), groupId, null);
        }

        /// <summary>
        /// The Result is the Contact that EndGetCachedContact returns for the URI.
        /// </summary>
        public static Task<Contact> GetCachedContactAsync(this ContactGroupServices source, string contactUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<Contact>.Factory carries End's return value, which can be null if End returns
            // null, into Result.
            return Task<Contact>.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginGetCachedContact), new Func<IAsyncResult, Contact>(source.EndGetCachedContact), contactUri, null);
        }

        /// <summary>
        /// The Result is the Group returned by EndGetCachedGroup for the integer id.
        /// </summary>
        public static Task<Group> GetCachedGroupAsync(this ContactGroupServices source, int groupId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This mirrors the contact lookup, but the key is an int group id rather than a
            // string.
            return Task<Group>.Factory.FromAsync<int>(new Func<int, AsyncCallback, object, IAsyncResult>(source.BeginGetCachedGroup), new Func<IAsyncResult, Group>(source.EndGetCachedGroup), groupId, null);
        }

        /// <summary>
        /// Argument-free refresh of the contact and group services.
        /// </summary>
        public static Task RefreshAsync(this ContactGroupServices source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task has no result. Fresh data must be read separately after it completes.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRefresh), new Action<IAsyncResult>(source.EndRefresh), null);
        }

        /// <summary>
        /// Sends an updated Contact object. The object is handed over by reference.
        /// </summary>
        public static Task UpdateContactAsync(this ContactGroupServices source, Contact contact)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // contact is the single TArg1 for BeginUpdateContact.
            return Task.Factory.FromAsync<Contact>(new Func<Contact, AsyncCallback, object, IAsyncResult>(source.BeginUpdateContact), new Action<IAsyncResult>(source.EndUpdateContact), contact, null);
        }

        /// <summary>
        /// Sends an updated Group object, with the same structure as UpdateContactAsync.
        /// </summary>
        public static Task UpdateGroupAsync(this ContactGroupServices source, Group group)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // group is forwarded unchanged, and EndUpdateGroup determines the task state.
            return Task.Factory.FromAsync<Group>(new Func<Group, AsyncCallback, object, IAsyncResult>(source.BeginUpdateGroup), new Action<IAsyncResult>(source.EndUpdateGroup), group, null);
        }

        /// <summary>
        /// Argument-free escalation of a conversation. The task carries no value.
        /// </summary>
        public static Task EscalateToConferenceAsync(this Microsoft.Rtc.Collaboration.Conversation source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginEscalateToConference(callback, null) starts immediately, and
            // EndEscalateToConference completes the task.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEscalateToConference), new Action<IAsyncResult>(source.EndEscalateToConference), null);
        }

        /// <summary>
        /// Obsolete invite with destination URIs and a toast message. The attribute passes the
        /// deprecation on to callers.
        /// </summary>
        [Obsolete("This method will be removed from future versions. See ConferenceInvitation.BeginDeliver for more information")]
        public static Task InviteRemoteParticipantsAsync(this Microsoft.Rtc.Collaboration.Conversation source, IEnumerable<string> destinationUris, ToastMessage toastMessage)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The destination sequence is passed as is and not enumerated here. toastMessage
            // follows as the second argument.
            return Task.Factory.FromAsync<IEnumerable<string>, ToastMessage>(new Func<IEnumerable<string>, ToastMessage, AsyncCallback, object, IAsyncResult>(source.BeginInviteRemoteParticipants), new Action<IAsyncResult>(source.EndInviteRemoteParticipants), destinationUris, toastMessage, null);
        }

        /// <summary>
        /// Obsolete invite that also lists media types. With exactly three arguments, it still fits
        /// the delegate form.
        /// </summary>
        [Obsolete("This method will be removed from future versions. See ConferenceInvitation.BeginDeliver for more information")]
        public static Task InviteRemoteParticipantsAsync(this Microsoft.Rtc.Collaboration.Conversation source, IEnumerable<string> destinationUris, IEnumerable<string> mediaTypes, ToastMessage toastMessage)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // destinationUris and mediaTypes share the type IEnumerable<string>, so their order is
            // kept only by position. Swapping them would compile.
            return Task.Factory.FromAsync<IEnumerable<string>, IEnumerable<string>, ToastMessage>(new Func<IEnumerable<string>, IEnumerable<string>, ToastMessage, AsyncCallback, object, IAsyncResult>(source.BeginInviteRemoteParticipants), new Action<IAsyncResult>(source.EndInviteRemoteParticipants), destinationUris, mediaTypes, toastMessage, null);
        }

        /// <summary>
        /// Argument-free terminate of the conversation.
        /// </summary>
        public static Task TerminateAsync(this Microsoft.Rtc.Collaboration.Conversation source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes once EndTerminate returns on the conversation.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Terminate with ConversationTerminateOptions.
        /// </summary>
        public static Task TerminateAsync(this Microsoft.Rtc.Collaboration.Conversation source, ConversationTerminateOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1, and the Action end delegate gives a Task with no value.
            return Task.Factory.FromAsync<ConversationTerminateOptions>(new Func<ConversationTerminateOptions, AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), options, null);
        }

        /// <summary>
        /// Updates conversation properties with a ConversationProperties object.
        /// </summary>
        public static Task UpdatePropertiesAsync(this Microsoft.Rtc.Collaboration.Conversation source, ConversationProperties conversationProperties)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // conversationProperties is forwarded by reference to BeginUpdateProperties.
            return Task.Factory.FromAsync<ConversationProperties>(new Func<ConversationProperties, AsyncCallback, object, IAsyncResult>(source.BeginUpdateProperties), new Action<IAsyncResult>(source.EndUpdateProperties), conversationProperties, null);
        }

        /// <summary>
        /// Establishes a context channel for an application Guid with options. Guid.Empty is not
        /// rejected here.
        /// </summary>
        public static Task EstablishAsync(this ConversationContextChannel source, Guid applicationId, ConversationContextChannelEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<Guid, ConversationContextChannelEstablishOptions> passes applicationId
            // first and options second.
            return Task.Factory.FromAsync<Guid, ConversationContextChannelEstablishOptions>(new Func<Guid, ConversationContextChannelEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Action<IAsyncResult>(source.EndEstablish), applicationId, options, null);
        }

        /// <summary>
        /// Sends a content type and a byte body over the context channel. The task carries no
        /// result.
        /// </summary>
        public static Task SendDataAsync(this ConversationContextChannel source, ContentType contentType, byte[] contentBody)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The byte array is passed by reference and not copied, so changing it before
            // completion may change what is sent.
            return Task.Factory.FromAsync<ContentType, byte[]>(new Func<ContentType, byte[], AsyncCallback, object, IAsyncResult>(source.BeginSendData), new Action<IAsyncResult>(source.EndSendData), contentType, contentBody, null);
        }

        /// <summary>
        /// Argument-free terminate of the context channel.
        /// </summary>
        public static Task TerminateAsync(this ConversationContextChannel source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This is the argument-free FromAsync form. BeginTerminate gets the callback and a
            // null state.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Sets media permissions from a sequence that is passed through without being enumerated
        /// here.
        /// </summary>
        public static Task SetMediaPermissionsAsync(this DataCollaborationMcuSession source, IEnumerable<MediaPermission> mediaPermissions)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // mediaPermissions is the single TArg1 for BeginSetMediaPermissions.
            return Task.Factory.FromAsync<IEnumerable<MediaPermission>>(new Func<IEnumerable<MediaPermission>, AsyncCallback, object, IAsyncResult>(source.BeginSetMediaPermissions), new Action<IAsyncResult>(source.EndSetMediaPermissions), mediaPermissions, null);
        }

        /// <summary>
        /// This extends the IMediaEndpoint interface, so it applies to any implementation. It wraps
        /// BeginConnectivityChecks/EndConnectivityChecks.
        /// </summary>
        public static Task ConnectivityChecksAsync(this IMediaEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Because the receiver is an interface, the delegates bind to the implementation's
            // Begin and End methods at run time.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginConnectivityChecks), new Action<IAsyncResult>(source.EndConnectivityChecks), null);
        }

        /// <summary>
        /// The Result is the MediaTransportInfo returned by EndGetLocalMediaTransportInfo.
        /// </summary>
        public static Task<MediaTransportInfo> GetLocalMediaTransportInfoAsync(this IMediaEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This is the argument-free Task<T> form. The info object comes only from End.
            return Task<MediaTransportInfo>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginGetLocalMediaTransportInfo), new Func<IAsyncResult, MediaTransportInfo>(source.EndGetLocalMediaTransportInfo), null);
        }

        /// <summary>
        /// The Result is the MediaCryptoKeySet from EndGetMediaCryptoKeySet. The wrapper does not
        /// inspect or copy it.
        /// </summary>
        public static Task<MediaCryptoKeySet> GetMediaCryptoKeySetAsync(this IMediaEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<MediaCryptoKeySet>.Factory puts End's return value into Result unchanged.
            return Task<MediaCryptoKeySet>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginGetMediaCryptoKeySet), new Func<IAsyncResult, MediaCryptoKeySet>(source.EndGetMediaCryptoKeySet), null);
        }

        /// <summary>
        /// Passes a relay-token collection and a controlling flag to BeginInitialization.
        /// </summary>
        public static Task InitializationAsync(this IMediaEndpoint source, ICollection<MediaRelayToken> tokens, bool controlling)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ICollection<MediaRelayToken>, bool> forwards tokens first and controlling
            // second, in BeginInitialization's order.
            return Task.Factory.FromAsync<ICollection<MediaRelayToken>, bool>(new Func<ICollection<MediaRelayToken>, bool, AsyncCallback, object, IAsyncResult>(source.BeginInitialization), new Action<IAsyncResult>(source.EndInitialization), tokens, controlling, null);
        }

        /// <summary>
        /// Hands the remote side's MediaTransportInfo to the endpoint. The task carries no value.
        /// </summary>
        public static Task SetRemoteMediaTransportInfoAsync(this IMediaEndpoint source, MediaTransportInfo remoteMediaTransportInfo)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // remoteMediaTransportInfo is the single TArg1 and is not checked here.
            return Task.Factory.FromAsync<MediaTransportInfo>(new Func<MediaTransportInfo, AsyncCallback, object, IAsyncResult>(source.BeginSetRemoteMediaTransportInfo), new Action<IAsyncResult>(source.EndSetRemoteMediaTransportInfo), remoteMediaTransportInfo, null);
        }

        /// <summary>
        /// Passes a local and a remote SdpSrtpCryptoKey. Both have the same type, so only their
        /// position distinguishes them.
        /// </summary>
        public static Task SetSrtpCryptoKeysAsync(this IMediaEndpoint source, SdpSrtpCryptoKey localKey, SdpSrtpCryptoKey remoteKey)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // localKey is always passed first and remoteKey second. Swapping the arguments would
            // compile and silently reverse the keys.
            return Task.Factory.FromAsync<SdpSrtpCryptoKey, SdpSrtpCryptoKey>(new Func<SdpSrtpCryptoKey, SdpSrtpCryptoKey, AsyncCallback, object, IAsyncResult>(source.BeginSetSrtpCryptoKeys), new Action<IAsyncResult>(source.EndSetSrtpCryptoKeys), localKey, remoteKey, null);
        }

        /// <summary>
        /// Argument-free terminate on an IMediaEndpoint implementation.
        /// </summary>
        public static Task TerminateAsync(this IMediaEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // EndTerminate is resolved through the interface, like the other IMediaEndpoint
            // wrappers.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Accepts a park session with orbit number, dialog string and headers, which is exactly
        /// three arguments for the delegate form.
        /// </summary>
        public static Task AcceptAsync(this IncomingCallParkSession source, string orbitNumber, string parkedCallDialog, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // orbitNumber and parkedCallDialog are both strings, so only their position keeps them
            // apart in BeginAccept.
            return Task.Factory.FromAsync<string, string, IEnumerable<SignalingHeader>>(new Func<string, string, IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Action<IAsyncResult>(source.EndAccept), orbitNumber, parkedCallDialog, signalingHeaders, null);
        }

        /// <summary>
        /// Takes five arguments, too many for the delegate form, so BeginSendParkNotification is
        /// called directly. The Result is EndSendParkNotification's SipResponseData.
        /// </summary>
        public static Task<SipResponseData> SendParkNotificationAsync(this IncomingCallParkSession source, string version, string requestId, CallParkNotificationReason notificationReason, string notificationTarget, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Begin runs synchronously here with a null callback and state, so a Begin exception
            // escapes before any Task exists. FromAsync then waits on the returned IAsyncResult
            // and calls End.
            return Task<SipResponseData>.Factory.FromAsync(source.BeginSendParkNotification(version, requestId, notificationReason, notificationTarget, signalingHeaders, null, null), new Func<IAsyncResult, SipResponseData>(source.EndSendParkNotification));
        }

        /// <summary>
        /// Accepts an incoming subscription with SubscriptionSessionAcceptOptions.
        /// </summary>
        public static Task AcceptAsync(this IncomingSubscriptionSession source, SubscriptionSessionAcceptOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1 for BeginAccept, and the Task carries no value.
            return Task.Factory.FromAsync<SubscriptionSessionAcceptOptions>(new Func<SubscriptionSessionAcceptOptions, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Action<IAsyncResult>(source.EndAccept), options, null);
        }

        /// <summary>
        /// Declines an incoming subscription with a response code and options.
        /// </summary>
        public static Task DeclineAsync(this IncomingSubscriptionSession source, int responseCode, SubscriptionSessionDeclineOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // responseCode is passed as an int without range checking, and options follows it.
            return Task.Factory.FromAsync<int, SubscriptionSessionDeclineOptions>(new Func<int, SubscriptionSessionDeclineOptions, AsyncCallback, object, IAsyncResult>(source.BeginDecline), new Action<IAsyncResult>(source.EndDecline), responseCode, options, null);
        }

        /// <summary>
        /// The Result is the SubscriptionNotificationResponse returned by EndSendNotification.
        /// </summary>
        public static Task<SubscriptionNotificationResponse> SendNotificationAsync(this IncomingSubscriptionSession source, SubscriptionNotificationOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Task<SubscriptionNotificationResponse>.Factory turns End's return value into Result.
            return Task<SubscriptionNotificationResponse>.Factory.FromAsync<SubscriptionNotificationOptions>(new Func<SubscriptionNotificationOptions, AsyncCallback, object, IAsyncResult>(source.BeginSendNotification), new Func<IAsyncResult, SubscriptionNotificationResponse>(source.EndSendNotification), options, null);
        }

        /// <summary>
        /// Terminates the subscription session with options. This type has no argument-free
        /// overload here.
        /// </summary>
        public static Task TerminateAsync(this IncomingSubscriptionSession source, SubscriptionSessionTerminateOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options reaches BeginTerminate unchanged.
            return Task.Factory.FromAsync<SubscriptionSessionTerminateOptions>(new Func<SubscriptionSessionTerminateOptions, AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), options, null);
        }

        /// <summary>
        /// Establishes an instant-messaging call to a destination with a toast message and options.
        /// The Result is EndEstablish's CallMessageData.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this InstantMessagingCall source, string destinationUri, ToastMessage toastMessage, CallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Three type arguments fix the (string, ToastMessage, CallEstablishOptions) overload
            // of BeginEstablish.
            return Task<CallMessageData>.Factory.FromAsync<string, ToastMessage, CallEstablishOptions>(new Func<string, ToastMessage, CallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), destinationUri, toastMessage, options, null);
        }

        /// <summary>
        /// The same establish without a destination string, so the call uses whatever target
        /// BeginEstablish's two-argument overload uses.
        /// </summary>
        public static Task<CallMessageData> EstablishAsync(this InstantMessagingCall source, ToastMessage toastMessage, CallEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ToastMessage, CallEstablishOptions> binds the two-argument overload.
            return Task<CallMessageData>.Factory.FromAsync<ToastMessage, CallEstablishOptions>(new Func<ToastMessage, CallEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, CallMessageData>(source.EndEstablish), toastMessage, options, null);
        }

        /// <summary>
        /// Sends a failure delivery notification for a message id with a response code.
        /// </summary>
        public static Task SendFailureDeliveryNotificationAsync(this InstantMessagingFlow source, InstantMessageId messageId, int responseCode)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // messageId comes first and responseCode second. The int is not range-checked.
            return Task.Factory.FromAsync<InstantMessageId, int>(new Func<InstantMessageId, int, AsyncCallback, object, IAsyncResult>(source.BeginSendFailureDeliveryNotification), new Action<IAsyncResult>(source.EndSendFailureDeliveryNotification), messageId, responseCode, null);
        }

        /// <summary>
        /// Sends a body with an explicit content type. The Result is the SendInstantMessageResult
        /// returned by EndSendInstantMessage.
        /// </summary>
        public static Task<SendInstantMessageResult> SendInstantMessageAsync(this InstantMessagingFlow source, ContentType contentType, byte[] body)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // contentType and body are forwarded in order. The byte array is not copied.
            return Task<SendInstantMessageResult>.Factory.FromAsync<ContentType, byte[]>(new Func<ContentType, byte[], AsyncCallback, object, IAsyncResult>(source.BeginSendInstantMessage), new Func<IAsyncResult, SendInstantMessageResult>(source.EndSendInstantMessage), contentType, body, null);
        }

        /// <summary>
        /// Sends a plain text body. The parameter type alone separates this from the byte-array
        /// overload.
        /// </summary>
        public static Task<SendInstantMessageResult> SendInstantMessageAsync(this InstantMessagingFlow source, string textBody)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string> binds the single-string BeginSendInstantMessage.
            return Task<SendInstantMessageResult>.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginSendInstantMessage), new Func<IAsyncResult, SendInstantMessageResult>(source.EndSendInstantMessage), textBody, null);
        }

        /// <summary>
        /// Sends a success delivery notification for one message id. The task carries no result.
        /// </summary>
        public static Task SendSuccessDeliveryNotificationAsync(this InstantMessagingFlow source, InstantMessageId messageId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // messageId is the single TArg1 for BeginSendSuccessDeliveryNotification.
            return Task.Factory.FromAsync<InstantMessageId>(new Func<InstantMessageId, AsyncCallback, object, IAsyncResult>(source.BeginSendSuccessDeliveryNotification), new Action<IAsyncResult>(source.EndSendSuccessDeliveryNotification), messageId, null);
        }

        /// <summary>
        /// Dials out from an instant-messaging MCU session by destination string. This type has
        /// only this one overload.
        /// </summary>
        public static Task DialOutAsync(this InstantMessagingMcuSession source, string destinationUri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginDialOut(destinationUri, callback, null) starts the operation, and EndDialOut
            // completes it.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginDialOut), new Action<IAsyncResult>(source.EndDialOut), destinationUri, null);
        }

        /// <summary>
        /// Sends a ConferenceCommand with options. The Result is the ConferenceCommandResponse
        /// returned by EndSendCommand.
        /// </summary>
        public static Task<ConferenceCommandResponse> SendCommandAsync(this InternalConferenceSession source, ConferenceCommand command, ConferenceCommandOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The command and options are forwarded in order. The command object is not inspected.
            return Task<ConferenceCommandResponse>.Factory.FromAsync<ConferenceCommand, ConferenceCommandOptions>(new Func<ConferenceCommand, ConferenceCommandOptions, AsyncCallback, object, IAsyncResult>(source.BeginSendCommand), new Func<IAsyncResult, ConferenceCommandResponse>(source.EndSendCommand), command, options, null);
        }

        /// <summary>
        /// Grants or revokes access for a participant URI. For example, SetUserAccessAsync(uri,
        /// false) passes false straight through as the second Begin argument.
        /// </summary>
        public static Task SetUserAccessAsync(this InternalConferenceSession source, string participantUri, bool granted)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string, bool> keeps participantUri first and granted second.
            return Task.Factory.FromAsync<string, bool>(new Func<string, bool, AsyncCallback, object, IAsyncResult>(source.BeginSetUserAccess), new Action<IAsyncResult>(source.EndSetUserAccess), participantUri, granted, null);
        }

        /// <summary>
        /// Admits lobby participants. The Result is the LobbyOperationResponse from
        /// EndAdmitLobbyParticipants.
        /// </summary>
        public static Task<LobbyOperationResponse> AdmitLobbyParticipantsAsync(this LobbyManager source, IEnumerable<ConversationParticipant> lobbyParticipants)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The participant sequence is passed through without being enumerated, so an empty
            // sequence still reaches Begin.
            return Task<LobbyOperationResponse>.Factory.FromAsync<IEnumerable<ConversationParticipant>>(new Func<IEnumerable<ConversationParticipant>, AsyncCallback, object, IAsyncResult>(source.BeginAdmitLobbyParticipants), new Func<IAsyncResult, LobbyOperationResponse>(source.EndAdmitLobbyParticipants), lobbyParticipants, null);
        }

        /// <summary>
        /// Admit with LobbyAdmitOptions.
        /// </summary>
        public static Task<LobbyOperationResponse> AdmitLobbyParticipantsAsync(this LobbyManager source, IEnumerable<ConversationParticipant> lobbyParticipants, LobbyAdmitOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments select the options overload of BeginAdmitLobbyParticipants.
            return Task<LobbyOperationResponse>.Factory.FromAsync<IEnumerable<ConversationParticipant>, LobbyAdmitOptions>(new Func<IEnumerable<ConversationParticipant>, LobbyAdmitOptions, AsyncCallback, object, IAsyncResult>(source.BeginAdmitLobbyParticipants), new Func<IAsyncResult, LobbyOperationResponse>(source.EndAdmitLobbyParticipants), lobbyParticipants, options, null);
        }

        /// <summary>
        /// Denies lobby participants. It returns the same LobbyOperationResponse type as admit.
        /// </summary>
        public static Task<LobbyOperationResponse> DenyLobbyParticipantsAsync(this LobbyManager source, IEnumerable<ConversationParticipant> lobbyParticipants)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This has the same shape as the admit wrapper, so using the wrong one of the two
            // would still compile.
            return Task<LobbyOperationResponse>.Factory.FromAsync<IEnumerable<ConversationParticipant>>(new Func<IEnumerable<ConversationParticipant>, AsyncCallback, object, IAsyncResult>(source.BeginDenyLobbyParticipants), new Func<IAsyncResult, LobbyOperationResponse>(source.EndDenyLobbyParticipants), lobbyParticipants, null);
        }

        /// <summary>
        /// Deny with LobbyDenyOptions.
        /// </summary>
        public static Task<LobbyOperationResponse> DenyLobbyParticipantsAsync(this LobbyManager source, IEnumerable<ConversationParticipant> lobbyParticipants, LobbyDenyOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<IEnumerable<ConversationParticipant>, LobbyDenyOptions> binds the options
            // overload.
            return Task<LobbyOperationResponse>.Factory.FromAsync<IEnumerable<ConversationParticipant>, LobbyDenyOptions>(new Func<IEnumerable<ConversationParticipant>, LobbyDenyOptions, AsyncCallback, object, IAsyncResult>(source.BeginDenyLobbyParticipants), new Func<IAsyncResult, LobbyOperationResponse>(source.EndDenyLobbyParticipants), lobbyParticipants, options, null);
        }

        /// <summary>
        /// Establishes a local endpoint. The Result is the SipResponseData returned by
        /// EndEstablish.
        /// </summary>
        public static Task<SipResponseData> EstablishAsync(this LocalEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // This is the argument-free Task<SipResponseData> form, with a null state.
            return Task<SipResponseData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, SipResponseData>(source.EndEstablish), null);
        }

        /// <summary>
        /// Establish with additional headers, forwarded without enumeration.
        /// </summary>
        public static Task<SipResponseData> EstablishAsync(this LocalEndpoint source, IEnumerable<SignalingHeader> additionalHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // additionalHeaders is the single TArg1 for BeginEstablish.
            return Task<SipResponseData>.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, SipResponseData>(source.EndEstablish), additionalHeaders, null);
        }

        /// <summary>
        /// The Result is the ProvisioningData that EndGetProvisioningData returns.
        /// </summary>
        public static Task<ProvisioningData> GetProvisioningDataAsync(this LocalEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<T> form. The data comes only from End.
            return Task<ProvisioningData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginGetProvisioningData), new Func<IAsyncResult, ProvisioningData>(source.EndGetProvisioningData), null);
        }

        /// <summary>
        /// Argument-free terminate of the local endpoint.
        /// </summary>
        public static Task TerminateAsync(this LocalEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes or faults according to EndTerminate. Nothing is cleaned up here.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Runs a presence query. The Result is the IEnumerable&lt;RemotePresentityNotification&gt;
        /// from EndPresenceQuery. queryResultHandler is passed through as the third argument, so it
        /// is handed to the library, not called by this wrapper.
        /// </summary>
        public static Task<IEnumerable<RemotePresentityNotification>> PresenceQueryAsync(this LocalEndpointPresenceServices source, IEnumerable<string> targets, string[] categories, EventHandler<RemotePresentitiesNotificationEventArgs> queryResultHandler)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // targets, categories and queryResultHandler make three arguments, which still fits
            // the delegate form. The categories array is passed by reference.
            return Task<IEnumerable<RemotePresentityNotification>>.Factory.FromAsync<IEnumerable<string>, string[], EventHandler<RemotePresentitiesNotificationEventArgs>>(new Func<IEnumerable<string>, string[], EventHandler<RemotePresentitiesNotificationEventArgs>, AsyncCallback, object, IAsyncResult>(source.BeginPresenceQuery), new Func<IAsyncResult, IEnumerable<RemotePresentityNotification>>(source.EndPresenceQuery), targets, categories, queryResultHandler, null);
        }

        /// <summary>
        /// Argument-free refresh of remote presence views.
        /// </summary>
        public static Task RefreshRemotePresenceViewsAsync(this LocalEndpointPresenceServices source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginRefreshRemotePresenceViews(callback, null) starts the operation, and the Task
            // carries no value.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRefreshRemotePresenceViews), new Action<IAsyncResult>(source.EndRefreshRemotePresenceViews), null);
        }

        /// <summary>
        /// Acknowledges one subscriber by id string.
        /// </summary>
        public static Task AcknowledgeSubscriberAsync(this LocalOwnerPresence source, string subscriberId)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // subscriberId is the single TArg1 and is not checked for null or empty.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginAcknowledgeSubscriber), new Action<IAsyncResult>(source.EndAcknowledgeSubscriber), subscriberId, null);
        }

        /// <summary>
        /// Deletes presence using categories that carry metadata.
        /// </summary>
        public static Task DeletePresenceAsync(this LocalOwnerPresence source, ICollection<PresenceCategoryWithMetaData> categories)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The ICollection<PresenceCategoryWithMetaData> type argument selects this
            // BeginDeletePresence overload over the plain-category one.
            return Task.Factory.FromAsync<ICollection<PresenceCategoryWithMetaData>>(new Func<ICollection<PresenceCategoryWithMetaData>, AsyncCallback, object, IAsyncResult>(source.BeginDeletePresence), new Action<IAsyncResult>(source.EndDeletePresence), categories, null);
        }

        /// <summary>
        /// Deletes presence using plain PresenceCategory items.
        /// </summary>
        public static Task DeletePresenceAsync(this LocalOwnerPresence source, ICollection<PresenceCategory> categoryItems)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The collection's element type alone determines which BeginDeletePresence overload
            // runs.
            return Task.Factory.FromAsync<ICollection<PresenceCategory>>(new Func<ICollection<PresenceCategory>, AsyncCallback, object, IAsyncResult>(source.BeginDeletePresence), new Action<IAsyncResult>(source.EndDeletePresence), categoryItems, null);
        }

        /// <summary>
        /// Publishes categories with metadata. The task carries no result.
        /// </summary>
        public static Task PublishPresenceAsync(this LocalOwnerPresence source, ICollection<PresenceCategoryWithMetaData> categories)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // categories is passed by reference and not copied. The End outcome decides the task
            // state.
            return Task.Factory.FromAsync<ICollection<PresenceCategoryWithMetaData>>(new Func<ICollection<PresenceCategoryWithMetaData>, AsyncCallback, object, IAsyncResult>(source.BeginPublishPresence), new Action<IAsyncResult>(source.EndPublishPresence), categories, null);
        }

        /// <summary>
        /// Publishes plain PresenceCategory items.
        /// </summary>
        public static Task PublishPresenceAsync(this LocalOwnerPresence source, ICollection<PresenceCategory> categoryItems)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ICollection<PresenceCategory>> binds the plain-category overload of
            // BeginPublishPresence.
            return Task.Factory.FromAsync<ICollection<PresenceCategory>>(new Func<ICollection<PresenceCategory>, AsyncCallback, object, IAsyncResult>(source.BeginPublishPresence), new Action<IAsyncResult>(source.EndPublishPresence), categoryItems, null);
        }

        /// <summary>
        /// Applies container membership operations from a collection that is passed through
        /// unchanged.
        /// </summary>
        public static Task UpdateContainerMembershipAsync(this LocalOwnerPresence source, ICollection<ContainerUpdateOperation> operations)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // operations is the single TArg1 for BeginUpdateContainerMembership.
            return Task.Factory.FromAsync<ICollection<ContainerUpdateOperation>>(new Func<ICollection<ContainerUpdateOperation>, AsyncCallback, object, IAsyncResult>(source.BeginUpdateContainerMembership), new Action<IAsyncResult>(source.EndUpdateContainerMembership), operations, null);
        }

        /// <summary>
        /// Ejects a participant through a generic MCU session. It has the same shape as the
        /// conference-session eject, but a different receiver type.
        /// </summary>
        public static Task EjectAsync(this McuSession source, ConversationParticipant participant)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // participant is forwarded unchanged, and EndEject decides the outcome.
            return Task.Factory.FromAsync<ConversationParticipant>(new Func<ConversationParticipant, AsyncCallback, object, IAsyncResult>(source.BeginEject), new Action<IAsyncResult>(source.EndEject), participant, null);
        }

        /// <summary>
        /// MCU-session eject with EjectOptions.
        /// </summary>
        public static Task EjectAsync(this McuSession source, ConversationParticipant participant, EjectOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Two type arguments select the (ConversationParticipant, EjectOptions) BeginEject.
            return Task.Factory.FromAsync<ConversationParticipant, EjectOptions>(new Func<ConversationParticipant, EjectOptions, AsyncCallback, object, IAsyncResult>(source.BeginEject), new Action<IAsyncResult>(source.EndEject), participant, options, null);
        }

        /// <summary>
        /// Ejects by URI string instead of by participant object.
        /// </summary>
        public static Task EjectAsync(this McuSession source, string uri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<string> binds the URI overload of BeginEject.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginEject), new Action<IAsyncResult>(source.EndEject), uri, null);
        }

        /// <summary>
        /// Eject by URI with EjectOptions.
        /// </summary>
        public static Task EjectAsync(this McuSession source, string uri, EjectOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // uri is passed first and options second, matching BeginEject's (string, EjectOptions)
            // parameters.
            return Task.Factory.FromAsync<string, EjectOptions>(new Func<string, EjectOptions, AsyncCallback, object, IAsyncResult>(source.BeginEject), new Action<IAsyncResult>(source.EndEject), uri, options, null);
        }

        /// <summary>
        /// Sends QoE data for a call. The Result is the SipResponseData from
        /// EndSendQoEMetricsInternal.
        /// </summary>
        public static Task<SipResponseData> SendQoEMetricsInternalAsync(this MediaProviderInternal source, string qoeGruu, Microsoft.Rtc.Collaboration.Call call, byte[] qoeData)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // qoeGruu, call and qoeData are forwarded in order. The byte array is passed by
            // reference.
            return Task<SipResponseData>.Factory.FromAsync<string, Microsoft.Rtc.Collaboration.Call, byte[]>(new Func<string, Microsoft.Rtc.Collaboration.Call, byte[], AsyncCallback, object, IAsyncResult>(source.BeginSendQoEMetricsInternal), new Func<IAsyncResult, SipResponseData>(source.EndSendQoEMetricsInternal), qoeGruu, call, qoeData, null);
        }

        /// <summary>
        /// The Result is the Collection&lt;MediaRelayToken&gt; that EndGetMediaRelayTokens returns
        /// for the request list.
        /// </summary>
        public static Task<Collection<MediaRelayToken>> GetMediaRelayTokensAsync(this MediaRelayTokenRequest source, ICollection<MediaRelayTokenRequestData> requestList)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // requestList is the single TArg1 and is not enumerated or copied here.
            return Task<Collection<MediaRelayToken>>.Factory.FromAsync<ICollection<MediaRelayTokenRequestData>>(new Func<ICollection<MediaRelayTokenRequestData>, AsyncCallback, object, IAsyncResult>(source.BeginGetMediaRelayTokens), new Func<IAsyncResult, Collection<MediaRelayToken>>(source.EndGetMediaRelayTokens), requestList, null);
        }

        /// <summary>
        /// Argument-free establish of a media session.
        /// </summary>
        public static Task EstablishAsync(this MediaSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task carries no value. EndEstablish alone determines completion or failure.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Action<IAsyncResult>(source.EndEstablish), null);
        }

        /// <summary>
        /// Establish with MediaSessionEstablishOptions.
        /// </summary>
        public static Task EstablishAsync(this MediaSession source, MediaSessionEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is forwarded unchanged to BeginEstablish.
            return Task.Factory.FromAsync<MediaSessionEstablishOptions>(new Func<MediaSessionEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Action<IAsyncResult>(source.EndEstablish), options, null);
        }

        /// <summary>
        /// Argument-free terminate of a media session.
        /// </summary>
        public static Task TerminateAsync(this MediaSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginTerminate(callback, null) starts immediately when this method is called.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Prepares a media source in a given MediaSourceOpenMode.
        /// </summary>
        public static Task PrepareSourceAsync(this MediaSource source, MediaSourceOpenMode mode)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The mode value is the single TArg1 and is not validated here.
            return Task.Factory.FromAsync<MediaSourceOpenMode>(new Func<MediaSourceOpenMode, AsyncCallback, object, IAsyncResult>(source.BeginPrepareSource), new Action<IAsyncResult>(source.EndPrepareSource), mode, null);
        }

        /// <summary>
        /// Accepts a re-INVITE offer from event arguments. The Result is the SipRequestData
        /// returned by EndAccept.
        /// </summary>
        public static Task<SipRequestData> AcceptAsync(this OfferInReInviteEventArgs source, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // signalingHeaders is the single TArg1 for BeginAccept on the event-args receiver.
            return Task<SipRequestData>.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Func<IAsyncResult, SipRequestData>(source.EndAccept), signalingHeaders, null);
        }

        /// <summary>
        /// Declining needs five arguments, so BeginDecline is called directly and its IAsyncResult
        /// goes to FromAsync. The Result is EndDecline's SipRequestData.
        /// </summary>
        public static Task<SipRequestData> DeclineAsync(this OfferInReInviteEventArgs source, int responseCode, string reasonPhrase, IEnumerable<SignalingHeader> signalingHeaders, ContentType contentType, byte[] body)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Begin is invoked with a null callback and state before FromAsync runs, so a Begin
            // exception is thrown from this method itself.
            return Task<SipRequestData>.Factory.FromAsync(source.BeginDecline(responseCode, reasonPhrase, signalingHeaders, contentType, body, null, null), new Func<IAsyncResult, SipRequestData>(source.EndDecline));
        }

        /// <summary>
        /// Argument-free refresh of a publish-subscribe session.
        /// </summary>
        public static Task RefreshAsync(this PublishSubscribeSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes when EndRefresh returns and carries no data.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRefresh), new Action<IAsyncResult>(source.EndRefresh), null);
        }

        /// <summary>
        /// Argument-free subscribe. Nothing here prevents calling it twice.
        /// </summary>
        public static Task SubscribeAsync(this PublishSubscribeSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginSubscribe(callback, null) starts the operation, and EndSubscribe completes the
            // task.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginSubscribe), new Action<IAsyncResult>(source.EndSubscribe), null);
        }

        /// <summary>
        /// Argument-free unsubscribe, independent of any earlier SubscribeAsync task.
        /// </summary>
        public static Task UnsubscribeAsync(this PublishSubscribeSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task faults if EndUnsubscribe throws. Otherwise it completes with no value.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginUnsubscribe), new Action<IAsyncResult>(source.EndUnsubscribe), null);
        }

        /// <summary>
        /// Four arguments exceed the delegate form, so BeginSendMessage is called directly. The
        /// Result is the SipResponseData returned by EndSendMessage.
        /// </summary>
        public static Task<SipResponseData> SendMessageAsync(this RealTimeEndpoint source, MessageType messageType, RealTimeAddress sessionTarget, ContentType contentType, byte[] body)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // messageType, sessionTarget, contentType and body are passed in that order, followed
            // by a null callback and state.
            return Task<SipResponseData>.Factory.FromAsync(source.BeginSendMessage(messageType, sessionTarget, contentType, body, null, null), new Func<IAsyncResult, SipResponseData>(source.EndSendMessage));
        }

        /// <summary>
        /// This variant packs content into SendMessageOptions, which makes three arguments and fits
        /// the delegate form.
        /// </summary>
        public static Task<SipResponseData> SendMessageAsync(this RealTimeEndpoint source, MessageType messageType, RealTimeAddress sessionTarget, SendMessageOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Three type arguments bind the (MessageType, RealTimeAddress, SendMessageOptions)
            // overload.
            return Task<SipResponseData>.Factory.FromAsync<MessageType, RealTimeAddress, SendMessageOptions>(new Func<MessageType, RealTimeAddress, SendMessageOptions, AsyncCallback, object, IAsyncResult>(source.BeginSendMessage), new Func<IAsyncResult, SipResponseData>(source.EndSendMessage), messageType, sessionTarget, options, null);
        }

        /// <summary>
        /// The five-argument form with headers. Begin is called directly for the same reason as the
        /// four-argument one.
        /// </summary>
        public static Task<SipResponseData> SendMessageAsync(this RealTimeEndpoint source, MessageType messageType, RealTimeAddress sessionTarget, ContentType contentType, byte[] body, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync(IAsyncResult, end) waits for the supplied IAsyncResult to complete and
            // then calls EndSendMessage to obtain the Result.
            return Task<SipResponseData>.Factory.FromAsync(source.BeginSendMessage(messageType, sessionTarget, contentType, body, signalingHeaders, null, null), new Func<IAsyncResult, SipResponseData>(source.EndSendMessage));
        }

        /// <summary>
        /// Argument-free terminate of the real-time endpoint.
        /// </summary>
        public static Task TerminateAsync(this RealTimeEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes or faults according to EndTerminate.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Starts listening on a port number passed as an int. The value is not range-checked here.
        /// </summary>
        public static Task StartListeningAsync(this RealTimeServerConnectionManager source, int port)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<int> forwards port as the only argument, so BeginStartListening(port,
            // callback, null) runs.
            return Task.Factory.FromAsync<int>(new Func<int, AsyncCallback, object, IAsyncResult>(source.BeginStartListening), new Action<IAsyncResult>(source.EndStartListening), port, null);
        }

        /// <summary>
        /// Listening with a port, an address sequence and options, which is three arguments for the
        /// delegate form.
        /// </summary>
        public static Task StartListeningAsync(this RealTimeServerConnectionManager source, int port, IEnumerable<System.Net.IPAddress> addresses, StartListeningOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // port, addresses and options keep this order. The address sequence is not enumerated
            // here.
            return Task.Factory.FromAsync<int, IEnumerable<System.Net.IPAddress>, StartListeningOptions>(new Func<int, IEnumerable<System.Net.IPAddress>, StartListeningOptions, AsyncCallback, object, IAsyncResult>(source.BeginStartListening), new Action<IAsyncResult>(source.EndStartListening), port, addresses, options, null);
        }

        /// <summary>
        /// Argument-free stop of listening.
        /// </summary>
        public static Task StopListeningAsync(this RealTimeServerConnectionManager source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task has no result. It completes when EndStopListening returns.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginStopListening), new Action<IAsyncResult>(source.EndStopListening), null);
        }

        /// <summary>
        /// Sets state from a response code, response text and a remaining SIP fragment string.
        /// </summary>
        public static Task SetStateAsync(this ReferNotifier source, int responseCode, string responseText, string remainingSipFragment)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // responseText and remainingSipFragment are both strings, so only position separates
            // them. Swapping them would compile.
            return Task.Factory.FromAsync<int, string, string>(new Func<int, string, string, AsyncCallback, object, IAsyncResult>(source.BeginSetState), new Action<IAsyncResult>(source.EndSetState), responseCode, responseText, remainingSipFragment, null);
        }

        /// <summary>
        /// Sets state from a ReferState value instead of raw response parts.
        /// </summary>
        public static Task SetStateAsync(this ReferNotifier source, ReferState referState)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<ReferState> binds the single-argument BeginSetState.
            return Task.Factory.FromAsync<ReferState>(new Func<ReferState, AsyncCallback, object, IAsyncResult>(source.BeginSetState), new Action<IAsyncResult>(source.EndSetState), referState, null);
        }

        /// <summary>
        /// Terminates a refer subscription. The Result is the SipResponseData from
        /// EndTerminateSubscription.
        /// </summary>
        public static Task<SipResponseData> TerminateSubscriptionAsync(this ReferStatus source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<T> form, with a null state.
            return Task<SipResponseData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminateSubscription), new Func<IAsyncResult, SipResponseData>(source.EndTerminateSubscription), null);
        }

        /// <summary>
        /// Adds subscription targets from a collection that is passed through unchanged.
        /// </summary>
        public static Task AddTargetsAsync(this RemotePresence source, ICollection<RemotePresentitySubscriptionTarget> targetsToAdd)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // targetsToAdd is the single TArg1 for BeginAddTargets.
            return Task.Factory.FromAsync<ICollection<RemotePresentitySubscriptionTarget>>(new Func<ICollection<RemotePresentitySubscriptionTarget>, AsyncCallback, object, IAsyncResult>(source.BeginAddTargets), new Action<IAsyncResult>(source.EndAddTargets), targetsToAdd, null);
        }

        /// <summary>
        /// Argument-free refresh of remote presence.
        /// </summary>
        public static Task RefreshAsync(this RemotePresence source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes when EndRefresh returns and carries no data.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRefresh), new Action<IAsyncResult>(source.EndRefresh), null);
        }

        /// <summary>
        /// Argument-free removal of every target.
        /// </summary>
        public static Task RemoveAllTargetsAsync(this RemotePresence source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginRemoveAllTargets(callback, null) starts the operation, and the task has no
            // result.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRemoveAllTargets), new Action<IAsyncResult>(source.EndRemoveAllTargets), null);
        }

        /// <summary>
        /// Removes one target by URI string.
        /// </summary>
        public static Task RemoveTargetAsync(this RemotePresence source, string uri)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // uri is passed unchanged and not checked for null.
            return Task.Factory.FromAsync<string>(new Func<string, AsyncCallback, object, IAsyncResult>(source.BeginRemoveTarget), new Action<IAsyncResult>(source.EndRemoveTarget), uri, null);
        }

        /// <summary>
        /// Argument-free terminate of a remote presence view.
        /// </summary>
        public static Task TerminateAsync(this RemotePresenceView source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task ends when EndTerminate returns or throws.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Accepts a signaling session. The Result is the SipMessageData returned by EndAccept.
        /// </summary>
        public static Task<SipMessageData> AcceptAsync(this SignalingSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<SipMessageData> form.
            return Task<SipMessageData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Func<IAsyncResult, SipMessageData>(source.EndAccept), null);
        }

        /// <summary>
        /// Accept with SignalingSessionAcceptOptions.
        /// </summary>
        public static Task<SipMessageData> AcceptAsync(this SignalingSession source, SignalingSessionAcceptOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1 for BeginAccept.
            return Task<SipMessageData>.Factory.FromAsync<SignalingSessionAcceptOptions>(new Func<SignalingSessionAcceptOptions, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Func<IAsyncResult, SipMessageData>(source.EndAccept), options, null);
        }

        /// <summary>
        /// Argument-free establish of a signaling session. The Result is SipMessageData.
        /// </summary>
        public static Task<SipMessageData> EstablishAsync(this SignalingSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginEstablish(callback, null) starts immediately, and EndEstablish supplies the
            // Result.
            return Task<SipMessageData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, SipMessageData>(source.EndEstablish), null);
        }

        /// <summary>
        /// Establish with SignalingSessionEstablishOptions.
        /// </summary>
        public static Task<SipMessageData> EstablishAsync(this SignalingSession source, SignalingSessionEstablishOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The delegate's parameter type selects the options overload of BeginEstablish.
            return Task<SipMessageData>.Factory.FromAsync<SignalingSessionEstablishOptions>(new Func<SignalingSessionEstablishOptions, AsyncCallback, object, IAsyncResult>(source.BeginEstablish), new Func<IAsyncResult, SipMessageData>(source.EndEstablish), options, null);
        }

        /// <summary>
        /// Argument-free participate. The Result is the SipMessageData from EndParticipate.
        /// </summary>
        public static Task<SipMessageData> ParticipateAsync(this SignalingSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<T> form, with a null state.
            return Task<SipMessageData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginParticipate), new Func<IAsyncResult, SipMessageData>(source.EndParticipate), null);
        }

        /// <summary>
        /// Participate with headers, which are not enumerated here.
        /// </summary>
        public static Task<SipMessageData> ParticipateAsync(this SignalingSession source, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // signalingHeaders is the single TArg1 for BeginParticipate.
            return Task<SipMessageData>.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginParticipate), new Func<IAsyncResult, SipMessageData>(source.EndParticipate), signalingHeaders, null);
        }

        /// <summary>
        /// Sends a refer to a target with a ReferStatus object. The Result is EndRefer's
        /// SipResponseData.
        /// </summary>
        public static Task<SipResponseData> ReferAsync(this SignalingSession source, RealTimeAddress referTarget, ReferStatus referStatus)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // referTarget comes first and referStatus second, matching BeginRefer's parameters.
            return Task<SipResponseData>.Factory.FromAsync<RealTimeAddress, ReferStatus>(new Func<RealTimeAddress, ReferStatus, AsyncCallback, object, IAsyncResult>(source.BeginRefer), new Func<IAsyncResult, SipResponseData>(source.EndRefer), referTarget, referStatus, null);
        }

        /// <summary>
        /// Refer with headers as well, which makes three arguments and still fits the delegate
        /// form.
        /// </summary>
        public static Task<SipResponseData> ReferAsync(this SignalingSession source, RealTimeAddress referTarget, ReferStatus referStatus, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Three type arguments fix the (RealTimeAddress, ReferStatus,
            // IEnumerable<SignalingHeader>) overload.
            return Task<SipResponseData>.Factory.FromAsync<RealTimeAddress, ReferStatus, IEnumerable<SignalingHeader>>(new Func<RealTimeAddress, ReferStatus, IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginRefer), new Func<IAsyncResult, SipResponseData>(source.EndRefer), referTarget, referStatus, signalingHeaders, null);
        }

        /// <summary>
        /// Refer with a content type and body makes five arguments, so BeginRefer is called
        /// directly and its IAsyncResult is wrapped.
        /// </summary>
        public static Task<SipResponseData> ReferAsync(this SignalingSession source, RealTimeAddress referTarget, ReferStatus referStatus, IEnumerable<SignalingHeader> signalingHeaders, ContentType contentType, byte[] body)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // A Begin exception escapes this method synchronously. After Begin succeeds, only
            // EndRefer decides the task state.
            return Task<SipResponseData>.Factory.FromAsync(source.BeginRefer(referTarget, referStatus, signalingHeaders, contentType, body, null, null), new Func<IAsyncResult, SipResponseData>(source.EndRefer));
        }

        /// <summary>
        /// Renegotiates with headers. The Result is the SipResponseData from
        /// EndRenegotiateDescription.
        /// </summary>
        public static Task<SipResponseData> RenegotiateDescriptionAsync(this SignalingSession source, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // signalingHeaders is the single TArg1 for BeginRenegotiateDescription.
            return Task<SipResponseData>.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginRenegotiateDescription), new Func<IAsyncResult, SipResponseData>(source.EndRenegotiateDescription), signalingHeaders, null);
        }

        /// <summary>
        /// Argument-free renegotiation, declared after the headers overload. Declaration order does
        /// not affect overload binding.
        /// </summary>
        public static Task<SipResponseData> RenegotiateDescriptionAsync(this SignalingSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<SipResponseData> form.
            return Task<SipResponseData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRenegotiateDescription), new Func<IAsyncResult, SipResponseData>(source.EndRenegotiateDescription), null);
        }

        /// <summary>
        /// Renegotiates within a given SipDialogContext and with headers.
        /// </summary>
        public static Task<SipResponseData> RenegotiateDescriptionAsync(this SignalingSession source, SipDialogContext dialogContext, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // dialogContext comes first and headers second, in the two-argument delegate form.
            return Task<SipResponseData>.Factory.FromAsync<SipDialogContext, IEnumerable<SignalingHeader>>(new Func<SipDialogContext, IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginRenegotiateDescription), new Func<IAsyncResult, SipResponseData>(source.EndRenegotiateDescription), dialogContext, signalingHeaders, null);
        }

        /// <summary>
        /// Four arguments, so BeginSendMessage is called directly. The Result is the
        /// SipResponseData from EndSendMessage.
        /// </summary>
        public static Task<SipResponseData> SendMessageAsync(this SignalingSession source, MessageType messageType, ContentType contentType, byte[] body, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Begin gets messageType, contentType, body and signalingHeaders, followed by a null
            // callback and state. FromAsync then waits on the IAsyncResult.
            return Task<SipResponseData>.Factory.FromAsync(source.BeginSendMessage(messageType, contentType, body, signalingHeaders, null, null), new Func<IAsyncResult, SipResponseData>(source.EndSendMessage));
        }

        /// <summary>
        /// The same send without headers, which makes three arguments, so the delegate form is
        /// used.
        /// </summary>
        public static Task<SipResponseData> SendMessageAsync(this SignalingSession source, MessageType messageType, ContentType contentType, byte[] body)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Three type arguments bind the (MessageType, ContentType, byte[]) BeginSendMessage.
            return Task<SipResponseData>.Factory.FromAsync<MessageType, ContentType, byte[]>(new Func<MessageType, ContentType, byte[], AsyncCallback, object, IAsyncResult>(source.BeginSendMessage), new Func<IAsyncResult, SipResponseData>(source.EndSendMessage), messageType, contentType, body, null);
        }

        /// <summary>
        /// Sends a provisional response code. The Result is the SipMessageData returned by
        /// EndSendProvisionalResponse.
        /// </summary>
        public static Task<SipMessageData> SendProvisionalResponseAsync(this SignalingSession source, int responseCode)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // responseCode is passed as an int without any range check.
            return Task<SipMessageData>.Factory.FromAsync<int>(new Func<int, AsyncCallback, object, IAsyncResult>(source.BeginSendProvisionalResponse), new Func<IAsyncResult, SipMessageData>(source.EndSendProvisionalResponse), responseCode, null);
        }

        /// <summary>
        /// Provisional response with SendProvisionalResponseOptions.
        /// </summary>
        public static Task<SipMessageData> SendProvisionalResponseAsync(this SignalingSession source, int responseCode, SendProvisionalResponseOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<int, SendProvisionalResponseOptions> binds the options overload.
            return Task<SipMessageData>.Factory.FromAsync<int, SendProvisionalResponseOptions>(new Func<int, SendProvisionalResponseOptions, AsyncCallback, object, IAsyncResult>(source.BeginSendProvisionalResponse), new Func<IAsyncResult, SipMessageData>(source.EndSendProvisionalResponse), responseCode, options, null);
        }

        /// <summary>
        /// Reliable provisional response with code, headers and an early-media flag. The Result is
        /// SipRequestData, not SipMessageData.
        /// </summary>
        public static Task<SipRequestData> SendReliableProvisionalResponseAsync(this SignalingSession source, int responseCode, IEnumerable<SignalingHeader> signalingHeaders, bool needEarlyMediaSupport)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The three type arguments keep the order responseCode, signalingHeaders,
            // needEarlyMediaSupport.
            return Task<SipRequestData>.Factory.FromAsync<int, IEnumerable<SignalingHeader>, bool>(new Func<int, IEnumerable<SignalingHeader>, bool, AsyncCallback, object, IAsyncResult>(source.BeginSendReliableProvisionalResponse), new Func<IAsyncResult, SipRequestData>(source.EndSendReliableProvisionalResponse), responseCode, signalingHeaders, needEarlyMediaSupport, null);
        }

        /// <summary>
        /// Adding response text makes four arguments, so BeginSendReliableProvisionalResponse is
        /// called directly.
        /// </summary>
        public static Task<SipRequestData> SendReliableProvisionalResponseAsync(this SignalingSession source, int responseCode, string responseText, IEnumerable<SignalingHeader> signalingHeaders, bool needEarlyMediaSupport)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Begin receives all four values, then a null callback and state. The
            // IAsyncResult-based FromAsync supplies EndSendReliableProvisionalResponse's
            // SipRequestData as Result.
            return Task<SipRequestData>.Factory.FromAsync(source.BeginSendReliableProvisionalResponse(responseCode, responseText, signalingHeaders, needEarlyMediaSupport, null, null), new Func<IAsyncResult, SipRequestData>(source.EndSendReliableProvisionalResponse));
        }

        /// <summary>
        /// Argument-free terminate of a signaling session.
        /// </summary>
        public static Task TerminateAsync(this SignalingSession source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task ends when EndTerminate returns or throws.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Terminate with headers.
        /// </summary>
        public static Task TerminateAsync(this SignalingSession source, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // signalingHeaders is the single TArg1 for BeginTerminate.
            return Task.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), signalingHeaders, null);
        }

        /// <summary>
        /// Renegotiates through the internal session type with a header sequence. The task carries
        /// no value.
        /// </summary>
        public static Task RenegotiateUsingUpdateAsync(this SignalingSessionInternal source, IEnumerable<SignalingHeader> headers)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // headers is forwarded unchanged to BeginRenegotiateUsingUpdate.
            return Task.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginRenegotiateUsingUpdate), new Action<IAsyncResult>(source.EndRenegotiateUsingUpdate), headers, null);
        }

        /// <summary>
        /// Registers with headers. The Result is the SipResponseData from EndRegister.
        /// </summary>
        public static Task<SipResponseData> RegisterAsync(this SipEndpoint source, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // signalingHeaders is the single TArg1 for BeginRegister.
            return Task<SipResponseData>.Factory.FromAsync<IEnumerable<SignalingHeader>>(new Func<IEnumerable<SignalingHeader>, AsyncCallback, object, IAsyncResult>(source.BeginRegister), new Func<IAsyncResult, SipResponseData>(source.EndRegister), signalingHeaders, null);
        }

        /// <summary>
        /// Argument-free register, with the same Result type as the headers overload.
        /// </summary>
        public static Task<SipResponseData> RegisterAsync(this SipEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<SipResponseData> form.
            return Task<SipResponseData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRegister), new Func<IAsyncResult, SipResponseData>(source.EndRegister), null);
        }

        /// <summary>
        /// Argument-free unregister. The Result is EndUnregister's SipResponseData.
        /// </summary>
        public static Task<SipResponseData> UnregisterAsync(this SipEndpoint source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Nothing here checks whether RegisterAsync ran first. Begin and End handle that.
            return Task<SipResponseData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginUnregister), new Func<IAsyncResult, SipResponseData>(source.EndUnregister), null);
        }

        /// <summary>
        /// This peer-to-peer send takes six arguments, so BeginSendMessage is called directly and
        /// its IAsyncResult is wrapped. The Result is SipResponseData.
        /// </summary>
        public static Task<SipResponseData> SendMessageAsync(this SipPeerToPeerEndpoint source, string localIdentityUri, MessageType messageType, RealTimeAddress sessionTarget, ContentType contentType, byte[] body, IEnumerable<SignalingHeader> signalingHeaders)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // localIdentityUri leads and is followed by messageType, sessionTarget, contentType,
            // body and signalingHeaders, then a null callback and state.
            return Task<SipResponseData>.Factory.FromAsync(source.BeginSendMessage(localIdentityUri, messageType, sessionTarget, contentType, body, signalingHeaders, null, null), new Func<IAsyncResult, SipResponseData>(source.EndSendMessage));
        }

        /// <summary>
        /// Argument-free service request. The Result is the SipResponseData from EndService.
        /// </summary>
        public static Task<SipResponseData> ServiceAsync(this SipServiceRequest source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The argument-free Task<T> form, with a null state.
            return Task<SipResponseData>.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginService), new Func<IAsyncResult, SipResponseData>(source.EndService), null);
        }

        /// <summary>
        /// Service request aimed at a specific RealTimeAddress.
        /// </summary>
        public static Task<SipResponseData> ServiceAsync(this SipServiceRequest source, RealTimeAddress target)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // target is the single TArg1 for BeginService.
            return Task<SipResponseData>.Factory.FromAsync<RealTimeAddress>(new Func<RealTimeAddress, AsyncCallback, object, IAsyncResult>(source.BeginService), new Func<IAsyncResult, SipResponseData>(source.EndService), target, null);
        }

        /// <summary>
        /// Service request with headers and a target. Here headers come first, unlike several other
        /// signaling overloads.
        /// </summary>
        public static Task<SipResponseData> ServiceAsync(this SipServiceRequest source, IEnumerable<SignalingHeader> signalingHeaders, RealTimeAddress target)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // FromAsync<IEnumerable<SignalingHeader>, RealTimeAddress> keeps headers first and
            // target second, as BeginService expects.
            return Task<SipResponseData>.Factory.FromAsync<IEnumerable<SignalingHeader>, RealTimeAddress>(new Func<IEnumerable<SignalingHeader>, RealTimeAddress, AsyncCallback, object, IAsyncResult>(source.BeginService), new Func<IAsyncResult, SipResponseData>(source.EndService), signalingHeaders, target, null);
        }

        /// <summary>
        /// Argument-free refresh of a SIP subscription.
        /// </summary>
        public static Task RefreshAsync(this SipSubscription source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes when EndRefresh returns and carries no data.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginRefresh), new Action<IAsyncResult>(source.EndRefresh), null);
        }

        /// <summary>
        /// Sends an update message with a content type and a body byte array.
        /// </summary>
        public static Task SendUpdateMessageAsync(this SipSubscription source, ContentType contentType, byte[] messageBody)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The byte array is passed by reference and not copied here.
            return Task.Factory.FromAsync<ContentType, byte[]>(new Func<ContentType, byte[], AsyncCallback, object, IAsyncResult>(source.BeginSendUpdateMessage), new Action<IAsyncResult>(source.EndSendUpdateMessage), contentType, messageBody, null);
        }

        /// <summary>
        /// Argument-free subscribe on a SIP subscription.
        /// </summary>
        public static Task SubscribeAsync(this SipSubscription source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginSubscribe(callback, null) starts immediately, and EndSubscribe completes the
            // task.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginSubscribe), new Action<IAsyncResult>(source.EndSubscribe), null);
        }

        /// <summary>
        /// Argument-free terminate of a SIP subscription.
        /// </summary>
        public static Task TerminateAsync(this SipSubscription source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task ends when EndTerminate returns or throws.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginTerminate), new Action<IAsyncResult>(source.EndTerminate), null);
        }

        /// <summary>
        /// Reads through Stream's BeginRead/EndRead. The Result is the byte count from EndRead,
        /// which under the Stream contract can be less than count and is 0 at end of stream.
        /// </summary>
        public static Task<int> ReadAsync(this SpeechRecognitionStream source, byte[] buffer, int offset, int count)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The casts bind System.IO.Stream's virtual BeginRead and EndRead, which still
            // dispatch to any overrides. With a 1024-byte buffer, offset 256 and count 512, at
            // most indices 256 to 767 are filled and Result is at most 512.
            return Task<int>.Factory.FromAsync<byte[], int, int>(new Func<byte[], int, int, AsyncCallback, object, IAsyncResult>(((System.IO.Stream)source).BeginRead), new Func<IAsyncResult, int>(((System.IO.Stream)source).EndRead), buffer, offset, count, null);
        }

        /// <summary>
        /// Writes through Stream's BeginWrite/EndWrite. The Task has no result.
        /// </summary>
        public static Task WriteAsync(this SpeechRecognitionStream source, byte[] buffer, int offset, int count)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // Under the Stream contract, offset plus count must not exceed buffer.Length. For
            // example, offset 100 and count 50 with a 120-byte buffer fails, because 150 is
            // greater than 120. Such errors come from Begin or End, not from this wrapper.
            return Task.Factory.FromAsync<byte[], int, int>(new Func<byte[], int, int, AsyncCallback, object, IAsyncResult>(((System.IO.Stream)source).BeginWrite), new Action<IAsyncResult>(((System.IO.Stream)source).EndWrite), buffer, offset, count, null);
        }

        /// <summary>
        /// The same read wrapper on SpeechSynthesisConnector, cast to Stream. Result is the number
        /// of bytes EndRead reports.
        /// </summary>
        public static Task<int> ReadAsync(this SpeechSynthesisConnector source, byte[] buffer, int offset, int count)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The buffer is filled in place. Callers should read only the first Result bytes after
            // offset.
            return Task<int>.Factory.FromAsync<byte[], int, int>(new Func<byte[], int, int, AsyncCallback, object, IAsyncResult>(((System.IO.Stream)source).BeginRead), new Func<IAsyncResult, int>(((System.IO.Stream)source).EndRead), buffer, offset, count, null);
        }

        /// <summary>
        /// The same write wrapper on SpeechSynthesisConnector via its Stream base.
        /// </summary>
        public static Task WriteAsync(this SpeechSynthesisConnector source, byte[] buffer, int offset, int count)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // BeginWrite receives buffer, offset and count unchanged, and EndWrite completes the
            // Task.
            return Task.Factory.FromAsync<byte[], int, int>(new Func<byte[], int, int, AsyncCallback, object, IAsyncResult>(((System.IO.Stream)source).BeginWrite), new Action<IAsyncResult>(((System.IO.Stream)source).EndWrite), buffer, offset, count, null);
        }

        /// <summary>
        /// Accepts a subscription refresh from event arguments with
        /// SubscriptionSessionAcceptOptions.
        /// </summary>
        public static Task AcceptAsync(this SubscriptionRefreshReceivedEventArgs source, SubscriptionSessionAcceptOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // options is the single TArg1 for BeginAccept on the event-args receiver.
            return Task.Factory.FromAsync<SubscriptionSessionAcceptOptions>(new Func<SubscriptionSessionAcceptOptions, AsyncCallback, object, IAsyncResult>(source.BeginAccept), new Action<IAsyncResult>(source.EndAccept), options, null);
        }

        /// <summary>
        /// Declines a subscription refresh with a response code and options.
        /// </summary>
        public static Task DeclineAsync(this SubscriptionRefreshReceivedEventArgs source, int responseCode, SubscriptionSessionDeclineOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // responseCode is not range-checked, and options follows it as the second argument.
            return Task.Factory.FromAsync<int, SubscriptionSessionDeclineOptions>(new Func<int, SubscriptionSessionDeclineOptions, AsyncCallback, object, IAsyncResult>(source.BeginDecline), new Action<IAsyncResult>(source.EndDecline), responseCode, options, null);
        }

        /// <summary>
        /// Argument-free deletion of the user's presence state.
        /// </summary>
        public static Task DeleteUserPresenceStateAsync(this UserEndpointPresenceServices source)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // The task completes once EndDeleteUserPresenceState returns and carries no data.
            return Task.Factory.FromAsync(new Func<AsyncCallback, object, IAsyncResult>(source.BeginDeleteUserPresenceState), new Action<IAsyncResult>(source.EndDeleteUserPresenceState), null);
        }

        /// <summary>
        /// Publishes a new PresenceState object.
        /// </summary>
        public static Task UpdatePresenceStateAsync(this UserEndpointPresenceServices source, PresenceState newState)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // newState is forwarded by reference to BeginUpdatePresenceState.
            return Task.Factory.FromAsync<PresenceState>(new Func<PresenceState, AsyncCallback, object, IAsyncResult>(source.BeginUpdatePresenceState), new Action<IAsyncResult>(source.EndUpdatePresenceState), newState, null);
        }

        /// <summary>
        /// Updates the privacy preference with a PrivacyModePreference value.
        /// </summary>
        public static Task UpdatePrivacyPreferenceAsync(this UserEndpointPresenceServices source, PrivacyModePreference privacyPreference)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // privacyPreference is the single TArg1, and the task carries no value.
            return Task.Factory.FromAsync<PrivacyModePreference>(new Func<PrivacyModePreference, AsyncCallback, object, IAsyncResult>(source.BeginUpdatePrivacyPreference), new Action<IAsyncResult>(source.EndUpdatePrivacyPreference), privacyPreference, null);
        }

        /// <summary>
        /// Updates a PIN with options. The Result is the UpdatePinResult returned by EndUpdatePin.
        /// </summary>
        public static Task<UpdatePinResult> UpdatePinAsync(this UserPinServices source, string newPin, UpdatePinOptions options)
        {
            if (ReferenceEquals(source, null))
            {
                throw new ArgumentNullException("source");
            }
            // newPin comes first and options second. The string is not checked or altered here
            // before it reaches BeginUpdatePin.
            return Task<UpdatePinResult>.Factory.FromAsync<string, UpdatePinOptions>(new Func<string, UpdatePinOptions, AsyncCallback, object, IAsyncResult>(source.BeginUpdatePin), new Func<IAsyncResult, UpdatePinResult>(source.EndUpdatePin), newPin, options, null);
        }
    }
}
