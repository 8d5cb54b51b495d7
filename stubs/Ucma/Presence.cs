/*
 * Stand-in for the UCMA 5 SDK: an endpoint's own presence, whose notifications the stand-in's
 * server part delivers while the endpoint is subscribed, and the provisioning data the server part
 * keeps for each user.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Rtc.Internal;

namespace Microsoft.Rtc.Collaboration.Presence
{
    public enum PresenceSubscriptionState
    {
        Idle,
        Subscribed,
        Terminated,
    }

    public class PresenceSubscriptionStateChangedEventArgs : EventArgs
    {
        public PresenceSubscriptionState PreviousState { get; }
        public PresenceSubscriptionState State { get; }

        internal PresenceSubscriptionStateChangedEventArgs(PresenceSubscriptionState previousState, PresenceSubscriptionState state)
        {
            PreviousState = previousState;
            State = state;
        }
    }

    public class PresenceCategory
    {
        private readonly string _categoryDataXml;

        internal PresenceCategory(string categoryDataXml)
        {
            _categoryDataXml = categoryDataXml;
        }

        public string GetCategoryDataXml()
        {
            return _categoryDataXml;
        }
    }

    public class PresenceCategoryWithMetaData
    {
        public string Name { get; }
        public PresenceCategory Category { get; }

        internal PresenceCategoryWithMetaData(string name, PresenceCategory category)
        {
            Name = name;
            Category = category;
        }
    }

    public class LocalPresentityNotificationEventArgs : EventArgs
    {
        public IEnumerable<PresenceCategoryWithMetaData> SelfUsageCategories { get; }

        internal LocalPresentityNotificationEventArgs(IEnumerable<PresenceCategoryWithMetaData> selfUsageCategories)
        {
            SelfUsageCategories = selfUsageCategories;
        }
    }

    public class PublishSubscribeSession
    {
        private readonly object _syncRoot = new object();
        private PresenceSubscriptionState _state;

        internal LocalEndpoint Endpoint { get; }
        internal bool IsSubscribed => _state == PresenceSubscriptionState.Subscribed;

        public event EventHandler<PresenceSubscriptionStateChangedEventArgs> SubscriptionStateChange;

        internal PublishSubscribeSession(LocalEndpoint endpoint)
        {
            Endpoint = endpoint;
        }

        private void SetState(PresenceSubscriptionState state)
        {
            PresenceSubscriptionState previous;
            lock (_syncRoot)
            {
                previous = _state;
                _state = state;
            }
            SubscriptionStateChange?.Invoke(this, new PresenceSubscriptionStateChangedEventArgs(previous, state));
        }

        public IAsyncResult BeginSubscribe(AsyncCallback userCallback, object state)
        {
            // Subscribing here only checks that the endpoint is Established and then moves to
            // Subscribed at once, sending no SUBSCRIBE. UCMA, by contrast, subscribes with the
            // server.
            return AsyncOperation.Begin(() =>
            {
                if (Endpoint.State != LocalEndpointState.Established)
                    throw new InvalidOperationException("Endpoint is " + Endpoint.State);
                SetState(PresenceSubscriptionState.Subscribed);
            }, userCallback, state);
        }

        public void EndSubscribe(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        public IAsyncResult BeginUnsubscribe(AsyncCallback userCallback, object state)
        {
            return AsyncOperation.Begin(() => SetState(PresenceSubscriptionState.Terminated), userCallback, state);
        }

        public void EndUnsubscribe(IAsyncResult result)
        {
            AsyncOperation.End(result);
        }

        /// <summary>
        /// Refreshing throws NotSupportedException in this stub, whereas UCMA renews the
        /// subscription with the server.
        /// </summary>
        public IAsyncResult BeginRefresh(AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndRefresh(IAsyncResult result) => throw new NotSupportedException();
    }

    public class LocalOwnerPresence : PublishSubscribeSession
    {
        public event EventHandler<LocalPresentityNotificationEventArgs> PresenceNotificationReceived;

        internal LocalOwnerPresence(LocalEndpoint endpoint) : base(endpoint)
        {
        }

        /// <summary>
        /// A notification from the server; only a subscribed endpoint gets it.
        /// </summary>
        internal bool ReceiveNotification(LocalPresentityNotificationEventArgs e)
        {
            if (!IsSubscribed)
                return false;
            PresenceNotificationReceived?.Invoke(this, e);
            return true;
        }

        /// <summary>
        /// Acknowledging subscribers, publishing or deleting presence, and updating container
        /// membership all throw NotSupportedException in this stub. UCMA, by contrast, sends each
        /// of these to the server.
        /// </summary>
        public IAsyncResult BeginAcknowledgeSubscriber(string subscriberId, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndAcknowledgeSubscriber(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginDeletePresence(ICollection<PresenceCategoryWithMetaData> categories, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginDeletePresence(ICollection<PresenceCategory> categoryItems, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndDeletePresence(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginPublishPresence(ICollection<PresenceCategoryWithMetaData> categories, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginPublishPresence(ICollection<PresenceCategory> categoryItems, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndPublishPresence(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginUpdateContainerMembership(ICollection<ContainerUpdateOperation> operations, AsyncCallback userCallback, object state) => throw new NotSupportedException();
        public void EndUpdateContainerMembership(IAsyncResult result) => throw new NotSupportedException();
    }

    public class NormalizationRule
    {
        public string Pattern { get; }
        public string Translation { get; }

        internal NormalizationRule(string pattern, string translation)
        {
            Pattern = pattern;
            Translation = translation;
        }
    }

    public class LocationProfileConfiguration
    {
        public IEnumerable<NormalizationRule> NormalizationRules { get; }

        internal LocationProfileConfiguration(IEnumerable<NormalizationRule> normalizationRules)
        {
            NormalizationRules = normalizationRules;
        }
    }

    public class ServerConfiguration
    {
        /// <summary>
        /// A missing name reads as null.
        /// </summary>
        public StringDictionary Properties { get; } = new StringDictionary();
    }

    public class ProvisioningData
    {
        public LocationProfileConfiguration LocationProfileConfiguration { get; }
        public ServerConfiguration ServerConfiguration { get; }

        internal ProvisioningData(LocationProfileConfiguration locationProfileConfiguration, ServerConfiguration serverConfiguration)
        {
            LocationProfileConfiguration = locationProfileConfiguration;
            ServerConfiguration = serverConfiguration;
        }
    }
}
