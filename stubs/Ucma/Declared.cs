/*
 * Stand-in for the UCMA 5 SDK: the parts that no job of this program reaches (conferencing, MCU,
 * contacts and groups, application sharing, PINs, instant messaging, call park, media relay tokens,
 * signaling sessions...). They are declared so that the program compiles, and throw
 * NotSupportedException when called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Mime;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Collaboration.ConferenceManagement;
using Microsoft.Rtc.Collaboration.ContactsGroups;
using Microsoft.Rtc.Collaboration.PinManagement;
using Microsoft.Rtc.Collaboration.Presence;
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

namespace Microsoft.Rtc.Collaboration
{
    /// <summary>
    /// Every class in this list has no members in this stub, and every enum has no named values.
    /// Their UCMA counterparts carry settings, results and states, so code that needs a member of
    /// one of them cannot compile against this stub.
    /// </summary>
    public class BackToBackCallTerminateOptions { }
    public class CallTransferNotificationOptions { }
    public class Conference { }
    public enum ConferenceAccessLevel { }
    public class ConferenceInvitationAcceptOptions { }
    public class ConferenceInvitationDeliverOptions { }
    public class ConferenceInvitationResponse { }
    public class ConferenceJoinInformation { }
    public class ConferenceJoinOptions { }
    public class ConferenceSessionExtendedProperties { }
    public enum ConferencingRole { }
    public class ConversationContextChannelEstablishOptions { }
    public class ConversationProperties { }
    public class ConversationTerminateOptions { }
    public class EjectOptions { }
    public class LobbyAdmitOptions { }
    public enum LobbyBypass { }
    public class LobbyDenyOptions { }
    public class LobbyOperationResponse { }
    public class LockConferenceOptions { }
    public class McuDialOutOptions { }
    public class MeetNowOptions { }
    public class ModifyConferenceConfigurationOptions { }
    public class ModifyRoleOptions { }
    public class ParticipantEndpoint { }
    public class ToastMessage { }
    public class UnlockConferenceOptions { }
    public enum AutomaticLeaderAssignment { }
    public class InstantMessageId { }
    public class SendInstantMessageResult { }
    public enum CallParkNotificationReason { }

    /// <summary>
    /// Every method throws NotSupportedException in this stub, and it has only a parameterless
    /// constructor. In UCMA, the class is built from two BackToBackCallSettings and joins the two
    /// calls into one back-to-back session.
    /// </summary>
    public class BackToBackCall
    {
        public IAsyncResult BeginEstablish(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEstablish(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(BackToBackCallTerminateOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    /// <summary>
    /// Delivering and accepting throw NotSupportedException in this stub, while UCMA sends the
    /// invitation to the destination or joins the invited conference.
    /// </summary>
    public class ConferenceInvitation
    {
        public IAsyncResult BeginAccept(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAccept(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginAccept(ConferenceInvitationAcceptOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginDeliver(string destinationUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public ConferenceInvitationResponse EndDeliver(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDeliver(string destinationUri, ConferenceInvitationDeliverOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    /// <summary>
    /// Every operation throws NotSupportedException in this stub. These are joining, ejecting,
    /// locking, changing roles, reading properties and ending the conference, which UCMA carries
    /// out against the conference server.
    /// </summary>
    public class ConferenceSession
    {
        public IAsyncResult BeginEject(ConversationParticipant participant, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEject(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginEject(ConversationParticipant participant, EjectOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginGetExtendedProperties(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public ConferenceSessionExtendedProperties EndGetExtendedProperties(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginJoin(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndJoin(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginJoin(ConferenceJoinInformation information, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginJoin(ConferenceJoinOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginJoin(MeetNowOptions meetNowOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginJoin(string conferenceUri, ConferenceJoinOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginLockConference(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndLockConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginLockConference(LockConferenceOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginModifyConferenceConfiguration(ConferenceAccessLevel accessLevel, LobbyBypass lobbyBypass, AutomaticLeaderAssignment automaticLeaderAssignment, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndModifyConferenceConfiguration(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginModifyConferenceConfiguration(ConferenceAccessLevel accessLevel, LobbyBypass lobbyBypass, AutomaticLeaderAssignment automaticLeaderAssignment, ModifyConferenceConfigurationOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginModifyRole(ConversationParticipant participant, ConferencingRole role, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndModifyRole(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginModifyRole(ConversationParticipant participant, ConferencingRole role, ModifyRoleOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTerminateConference(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminateConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUnlockConference(UnlockConferenceOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUnlockConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUnlockConference(AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    /// <summary>
    /// Throws from every method in this stub, while UCMA opens a channel to a remote application in
    /// the conversation and sends data over it.
    /// </summary>
    public class ConversationContextChannel
    {
        public IAsyncResult BeginEstablish(Guid applicationId, ConversationContextChannelEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEstablish(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendData(ContentType contentType, byte[] contentBody, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSendData(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
    }

    public class IncomingCallParkSession
    {
        public IAsyncResult BeginAccept(string orbitNumber, string parkedCallDialog, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAccept(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendParkNotification(string version, string requestId, CallParkNotificationReason notificationReason, string notificationTarget, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndSendParkNotification(IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// In this stub, the class does not derive from Call and every method throws
    /// NotSupportedException. In UCMA, InstantMessagingCall is a Call that establishes an instant
    /// messaging session.
    /// </summary>
    public class InstantMessagingCall
    {
        public IAsyncResult BeginEstablish(string destinationUri, ToastMessage toastMessage, CallEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public CallMessageData EndEstablish(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginEstablish(ToastMessage toastMessage, CallEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    /// <summary>
    /// Sending messages and delivery notifications throws NotSupportedException in this stub,
    /// unlike UCMA, which sends them over the established instant messaging flow.
    /// </summary>
    public class InstantMessagingFlow
    {
        public IAsyncResult BeginSendFailureDeliveryNotification(InstantMessageId messageId, int responseCode, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSendFailureDeliveryNotification(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendInstantMessage(ContentType contentType, byte[] body, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SendInstantMessageResult EndSendInstantMessage(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendInstantMessage(string textBody, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginSendSuccessDeliveryNotification(InstantMessageId messageId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSendSuccessDeliveryNotification(IAsyncResult result) => throw new NotSupportedException();
    }

    public class InstantMessagingMcuSession
    {
        public IAsyncResult BeginDialOut(string destinationUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDialOut(IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// Admitting and denying lobby participants throw NotSupportedException in this stub, while
    /// UCMA moves them into the conference or removes them from the lobby.
    /// </summary>
    public class LobbyManager
    {
        public IAsyncResult BeginAdmitLobbyParticipants(IEnumerable<ConversationParticipant> lobbyParticipants, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public LobbyOperationResponse EndAdmitLobbyParticipants(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginAdmitLobbyParticipants(IEnumerable<ConversationParticipant> lobbyParticipants, LobbyAdmitOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginDenyLobbyParticipants(IEnumerable<ConversationParticipant> lobbyParticipants, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public LobbyOperationResponse EndDenyLobbyParticipants(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDenyLobbyParticipants(IEnumerable<ConversationParticipant> lobbyParticipants, LobbyDenyOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    public class McuSession
    {
        public IAsyncResult BeginEject(ConversationParticipant participant, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEject(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginEject(ConversationParticipant participant, EjectOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginEject(string uri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginEject(string uri, EjectOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Collaboration.AudioVideo
{
    /// <summary>
    /// The enums in this list have no named values in this stub, and the classes have no members,
    /// unlike UCMA.
    /// </summary>
    public class AddToDefaultRoutingOptions { }
    public enum AttendanceAnnouncementsStatus { }
    public class AudioVideoCallEstablishOptions { }
    public class AudioVideoMcuDialOutOptions { }
    public class CallOrbit { }
    public class CallParkOptions { }
    public class CallParkResponseData { }
    public class CallSendMessageRequestOptions { }
    public class CallTransferOptions { }
    public class DisableMuteAllModeOptions { }
    public class EnableMuteAllModeOptions { }
    public enum HoldType { }
    public class IncomingAudioRoute { }
    public class McuTransferOptions { }
    public class ModifyAttendanceAnnouncementOptions { }
    public class MuteOptions { }
    public class OutgoingAudioRoute { }
    public class RemoveFromDefaultRoutingOptions { }
    public class UnmuteOptions { }

    public class AudioVideoMcuRouting
    {
        public IAsyncResult BeginUpdateAudioRoutes(IEnumerable<OutgoingAudioRoute> outgoingRoutes, IEnumerable<IncomingAudioRoute> incomingRoutes, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdateAudioRoutes(IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// Dialing out, muting, unmuting, routing and transferring all throw NotSupportedException in
    /// this stub, while UCMA performs them on the conference's audio/video MCU.
    /// </summary>
    public class AudioVideoMcuSession
    {
        public IAsyncResult BeginAddToDefaultRouting(ParticipantEndpoint endpoint, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAddToDefaultRouting(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginAddToDefaultRouting(ParticipantEndpoint endpoint, AddToDefaultRoutingOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginDialOut(string destinationUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDialOut(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDialOut(string destinationUri, AudioVideoMcuDialOutOptions audioVideoMcuDialOutOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginDialOut(string destinationUri, McuDialOutOptions mcuDialOutOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginDisableMuteAllMode(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDisableMuteAllMode(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDisableMuteAllMode(DisableMuteAllModeOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginEnableMuteAllMode(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEnableMuteAllMode(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginEnableMuteAllMode(EnableMuteAllModeOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginModifyAttendanceAnnouncements(AttendanceAnnouncementsStatus status, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndModifyAttendanceAnnouncements(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginModifyAttendanceAnnouncements(AttendanceAnnouncementsStatus status, ModifyAttendanceAnnouncementOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginMute(ParticipantEndpoint endpoint, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndMute(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginMute(ParticipantEndpoint endpoint, MuteOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRemoveFromDefaultRouting(ParticipantEndpoint endpoint, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRemoveFromDefaultRouting(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRemoveFromDefaultRouting(ParticipantEndpoint endpoint, RemoveFromDefaultRoutingOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTransfer(AudioVideoCall call, McuTransferOptions mcuTransferOptions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTransfer(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUnmute(ParticipantEndpoint endpoint, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUnmute(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUnmute(ParticipantEndpoint endpoint, UnmuteOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Collaboration.ConferenceManagement
{
    public class ConferenceScheduleInformation { }
    public class ConferenceSummary { }
    public class ConferencingCapabilities { }
    public class SchedulingTemplate { }

    /// <summary>
    /// Scheduling, reading, updating and cancelling conferences and checking passcodes throw
    /// NotSupportedException in this stub, unlike UCMA, which sends these requests to the
    /// conferencing server.
    /// </summary>
    public class ConferenceServices
    {
        public IAsyncResult BeginCancelConference(string conferenceId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndCancelConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginCancelConference(string conferenceId, SchedulingTemplate schedulingTemplate, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginCheckPasscodeIsOptional(RealTimeAddress conferenceAddress, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public bool EndCheckPasscodeIsOptional(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginGetConference(string conferenceId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Microsoft.Rtc.Collaboration.Conference EndGetConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginGetConferenceSummaries(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Collection<ConferenceSummary> EndGetConferenceSummaries(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginGetConferenceSummaries(SchedulingTemplate schedulingTemplate, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginGetConferenceUriByPhoneConferenceId(string phoneConferenceId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public string EndGetConferenceUriByPhoneConferenceId(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginGetConferencingCapabilities(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public ConferencingCapabilities EndGetConferencingCapabilities(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginScheduleConference(ConferenceScheduleInformation information, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Microsoft.Rtc.Collaboration.Conference EndScheduleConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdateConference(ConferenceScheduleInformation information, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Microsoft.Rtc.Collaboration.Conference EndUpdateConference(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginVerifyPasscode(RealTimeAddress conferenceAddress, string passcode, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public bool EndVerifyPasscode(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Collaboration.ContactsGroups
{
    public class Contact { }
    public class ContactAddOptions { }
    public class Group { }

    /// <summary>
    /// Every contact and group operation throws NotSupportedException in this stub, while UCMA
    /// reads and changes the user's contact list on the server.
    /// </summary>
    public class ContactGroupServices
    {
        public IAsyncResult BeginAddContact(string contactUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAddContact(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginAddContact(string contactUri, ContactAddOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginAddContact(string contactUri, string contactName, bool isSubscribed, string contactData, string contactExtension, int[] groupIds, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginAddGroup(string groupName, string groupData, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAddGroup(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDeleteContact(string contactUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDeleteContact(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDeleteGroup(int groupId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDeleteGroup(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginGetCachedContact(string contactUri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Contact EndGetCachedContact(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginGetCachedGroup(int groupId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Group EndGetCachedGroup(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRefresh(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRefresh(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdateContact(Contact contact, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdateContact(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdateGroup(Group group, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdateGroup(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Collaboration.PinManagement
{
    public class PinVerificationResult { }
    public class VerifyPinOptions { }
    public class UpdatePinOptions { }
    public class UpdatePinResult { }

    /// <summary>
    /// Verifying a PIN throws NotSupportedException in this stub, while UCMA checks the PIN with
    /// the server and returns the result. UserPinServices below likewise throws instead of updating
    /// the PIN.
    /// </summary>
    public class ApplicationPinServices
    {
        public IAsyncResult BeginVerifyPin(string uriToVerify, string pin, VerifyPinOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public PinVerificationResult EndVerifyPin(IAsyncResult result) => throw new NotSupportedException();
    }

    public class UserPinServices
    {
        public IAsyncResult BeginUpdatePin(string newPin, UpdatePinOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public UpdatePinResult EndUpdatePin(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Collaboration.Presence
{
    public class ContainerUpdateOperation { }
    public class PresenceState { }
    public enum PrivacyModePreference { }
    public class RemotePresentitiesNotificationEventArgs { }
    public class RemotePresentityNotification { }
    public class RemotePresentitySubscriptionTarget { }

    /// <summary>
    /// The presence queries and view refreshes here throw NotSupportedException, as do the
    /// subscription and presence-state methods of the classes below. UCMA runs them against the
    /// presence service.
    /// </summary>
    public class LocalEndpointPresenceServices
    {
        public IAsyncResult BeginPresenceQuery(IEnumerable<string> targets, string[] categories, EventHandler<RemotePresentitiesNotificationEventArgs> queryResultHandler, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IEnumerable<RemotePresentityNotification> EndPresenceQuery(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRefreshRemotePresenceViews(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRefreshRemotePresenceViews(IAsyncResult result) => throw new NotSupportedException();
    }

    public class RemotePresence
    {
        public IAsyncResult BeginAddTargets(ICollection<RemotePresentitySubscriptionTarget> targetsToAdd, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAddTargets(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRefresh(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRefresh(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRemoveAllTargets(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRemoveAllTargets(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRemoveTarget(string uri, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRemoveTarget(IAsyncResult result) => throw new NotSupportedException();
    }

    public class RemotePresenceView
    {
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
    }

    public class UserEndpointPresenceServices
    {
        public IAsyncResult BeginDeleteUserPresenceState(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDeleteUserPresenceState(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdatePresenceState(PresenceState newState, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdatePresenceState(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdatePrivacyPreference(PrivacyModePreference privacyPreference, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdatePrivacyPreference(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.ApplicationSharing
{
    public class AppSharingCallEstablishOptions { }

    public class ApplicationSharingCall
    {
        public IAsyncResult BeginEstablish(AppSharingCallEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public CallMessageData EndEstablish(IAsyncResult result) => throw new NotSupportedException();
    }

    public class ApplicationSharingHost
    {
        public IAsyncResult BeginActivate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndActivate(IAsyncResult result) => throw new NotSupportedException();
    }

    public class ApplicationSharingViewer
    {
        public IAsyncResult BeginReleaseControl(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndReleaseControl(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRequestControl(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRequestControl(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.ApplicationSharing.Media
{
    public enum MediaSourceOpenMode { }

    public class MediaSource
    {
        public IAsyncResult BeginPrepareSource(MediaSourceOpenMode mode, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndPrepareSource(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.ComponentModel
{
    public class MediaProviderInternal
    {
        public IAsyncResult BeginSendQoEMetricsInternal(string qoeGruu, Microsoft.Rtc.Collaboration.Call call, byte[] qoeData, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndSendQoEMetricsInternal(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.Conferencing
{
    public class InternalConferenceSession
    {
        public IAsyncResult BeginSendCommand(ConferenceCommand command, ConferenceCommandOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public ConferenceCommandResponse EndSendCommand(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSetUserAccess(string participantUri, bool granted, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSetUserAccess(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.DataCollaboration
{
    public class MediaPermission { }

    public class DataCollaborationMcuSession
    {
        public IAsyncResult BeginSetMediaPermissions(IEnumerable<MediaPermission> mediaPermissions, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSetMediaPermissions(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.Media
{
    public class MediaCryptoKeySet { }
    public class MediaRelayToken { }
    public class MediaRelayTokenRequestData { }
    public enum MediaRelayTokenRequestRoute { }
    public class MediaSessionEstablishOptions { }
    public class MediaTransportInfo { }
    public class SdpSrtpCryptoKey { }

    public class CachedMediaRelayToken
    {
        public IAsyncResult BeginInitialize(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndInitialize(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginInitialize(ICollection<MediaRelayTokenRequestData> requestList, MediaRelayTokenRequestRoute route, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    public interface IMediaEndpoint
    {
        IAsyncResult BeginConnectivityChecks(AsyncCallback userCallback, object state);
        void EndConnectivityChecks(IAsyncResult result);
        IAsyncResult BeginGetLocalMediaTransportInfo(AsyncCallback userCallback, object state);
        MediaTransportInfo EndGetLocalMediaTransportInfo(IAsyncResult result);
        IAsyncResult BeginGetMediaCryptoKeySet(AsyncCallback userCallback, object state);
        MediaCryptoKeySet EndGetMediaCryptoKeySet(IAsyncResult result);
        IAsyncResult BeginInitialization(ICollection<MediaRelayToken> tokens, bool controlling, AsyncCallback userCallback, object state);
        void EndInitialization(IAsyncResult result);
        IAsyncResult BeginSetRemoteMediaTransportInfo(MediaTransportInfo remoteMediaTransportInfo, AsyncCallback userCallback, object state);
        void EndSetRemoteMediaTransportInfo(IAsyncResult result);
        IAsyncResult BeginSetSrtpCryptoKeys(SdpSrtpCryptoKey localKey, SdpSrtpCryptoKey remoteKey, AsyncCallback userCallback, object state);
        void EndSetSrtpCryptoKeys(IAsyncResult result);
        IAsyncResult BeginTerminate(AsyncCallback userCallback, object state);
        void EndTerminate(IAsyncResult result);
    }

    public class MediaRelayTokenRequest
    {
        public IAsyncResult BeginGetMediaRelayTokens(ICollection<MediaRelayTokenRequestData> requestList, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public Collection<MediaRelayToken> EndGetMediaRelayTokens(IAsyncResult result) => throw new NotSupportedException();
    }

    public class MediaSession
    {
        public IAsyncResult BeginEstablish(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndEstablish(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginEstablish(MediaSessionEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Signaling
{
    public class SignalingSessionInternal
    {
        public IAsyncResult BeginRenegotiateUsingUpdate(IEnumerable<SignalingHeader> headers, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRenegotiateUsingUpdate(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Signaling
{
    public enum ReferState { }
    public class SendProvisionalResponseOptions { }
    public class SignalingSessionAcceptOptions { }
    public class SignalingSessionEstablishOptions { }
    public class SipDialogContext { }
    public class StartListeningOptions { }

    public class OfferInReInviteEventArgs
    {
        public IAsyncResult BeginAccept(IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipRequestData EndAccept(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDecline(int responseCode, string reasonPhrase, IEnumerable<SignalingHeader> signalingHeaders, ContentType contentType, byte[] body, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipRequestData EndDecline(IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// Starting and stopping listening throw NotSupportedException in this stub, unlike UCMA, which
    /// accepts incoming connections on the given port.
    /// </summary>
    public class RealTimeServerConnectionManager
    {
        public IAsyncResult BeginStartListening(int port, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndStartListening(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginStartListening(int port, IEnumerable<System.Net.IPAddress> addresses, StartListeningOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginStopListening(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndStopListening(IAsyncResult result) => throw new NotSupportedException();
    }

    public class ReferNotifier
    {
        public IAsyncResult BeginSetState(int responseCode, string responseText, string remainingSipFragment, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSetState(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSetState(ReferState referState, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    public class ReferStatus
    {
        public IAsyncResult BeginTerminateSubscription(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndTerminateSubscription(IAsyncResult result) => throw new NotSupportedException();
    }

    /// <summary>
    /// Every operation throws NotSupportedException in this stub. These are establishing,
    /// accepting, referring, renegotiating, sending messages and provisional responses, and
    /// terminating, which UCMA carries out as SIP requests and responses on the session's dialog.
    /// </summary>
    public class SignalingSession
    {
        public IAsyncResult BeginAccept(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipMessageData EndAccept(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginAccept(SignalingSessionAcceptOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginEstablish(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipMessageData EndEstablish(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginEstablish(SignalingSessionEstablishOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginParticipate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipMessageData EndParticipate(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginParticipate(IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRefer(RealTimeAddress referTarget, ReferStatus referStatus, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndRefer(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRefer(RealTimeAddress referTarget, ReferStatus referStatus, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRefer(RealTimeAddress referTarget, ReferStatus referStatus, IEnumerable<SignalingHeader> signalingHeaders, ContentType contentType, byte[] body, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRenegotiateDescription(IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndRenegotiateDescription(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginRenegotiateDescription(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginRenegotiateDescription(SipDialogContext dialogContext, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginSendMessage(MessageType messageType, ContentType contentType, byte[] body, IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndSendMessage(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendMessage(MessageType messageType, ContentType contentType, byte[] body, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginSendProvisionalResponse(int responseCode, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipMessageData EndSendProvisionalResponse(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendProvisionalResponse(int responseCode, SendProvisionalResponseOptions options, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginSendReliableProvisionalResponse(int responseCode, IEnumerable<SignalingHeader> signalingHeaders, bool needEarlyMediaSupport, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipRequestData EndSendReliableProvisionalResponse(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendReliableProvisionalResponse(int responseCode, string responseText, IEnumerable<SignalingHeader> signalingHeaders, bool needEarlyMediaSupport, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(IEnumerable<SignalingHeader> signalingHeaders, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    /// <summary>
    /// Sending the service request throws NotSupportedException in this stub, while UCMA sends a
    /// SIP SERVICE request and completes with its response.
    /// </summary>
    public class SipServiceRequest
    {
        public IAsyncResult BeginService(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public SipResponseData EndService(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginService(RealTimeAddress target, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginService(IEnumerable<SignalingHeader> signalingHeaders, RealTimeAddress target, AsyncCallback userCallback, object state) => throw new NotSupportedException();
    }

    /// <summary>
    /// Subscribing, refreshing, sending updates and terminating throw NotSupportedException in this
    /// stub, unlike UCMA, which exchanges SIP SUBSCRIBE requests for the subscription.
    /// </summary>
    public class SipSubscription
    {
        public IAsyncResult BeginRefresh(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRefresh(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSendUpdateMessage(ContentType contentType, byte[] messageBody, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSendUpdateMessage(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginSubscribe(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndSubscribe(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginTerminate(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndTerminate(IAsyncResult result) => throw new NotSupportedException();
    }
}

namespace Microsoft.Rtc.Internal.Collaboration.Conferencing.Commands
{
    public class ConferenceCommand { }
    public class ConferenceCommandOptions { }
    public class ConferenceCommandResponse { }
}
