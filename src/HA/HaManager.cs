/*
 * Keeps the members of one HA group in view. Every AliveSendPeriod the manager multicasts an ImAlive
 * message carrying its group, id and extra data, and it listens on the same group and port for its
 * partners' messages. A partner not heard for MissedPeriodsBeforeDrop periods is dropped. Users are
 * shared out among the members alive by a rule that every member computes alike, so each user has
 * exactly one owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HA.Messages;
using Newtonsoft.Json;
using NLog;

namespace HA
{
    class HaManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A partner counts as gone once it has been silent for longer than this many send periods.
        /// The drop check only runs on each tick, so with a 5 s period a partner whose last message
        /// came at 0 s is dropped on the first tick after 15 s, somewhere between 15 and 20 s.
        /// </summary>
        private const int MissedPeriodsBeforeDrop = 3;

        /// <summary>
        /// Sent and read as JSON with properties named after these properties, so every member of a
        /// group must use this same shape.
        /// </summary>
        private class ImAliveMessage
        {
            public MessageType Type { get; set; }
            public string Group { get; set; }
            public string Id { get; set; }
            public Dictionary<string, object> ExtraData { get; set; }
        }

        private readonly HaManagerSettings _settings;
        private readonly HaEntry _localEntry;
        private readonly IPEndPoint _groupEndPoint;
        /// <summary>
        /// Holds partners only, keyed by their Id. The receive thread adds entries and the timer
        /// thread removes them, so every access takes _syncRoot.
        /// </summary>
        private readonly Dictionary<string, HaEntry> _remoteEntries = new Dictionary<string, HaEntry>();
        private readonly object _syncRoot = new object();

        private UdpClient _udpClient;
        private Timer _timer;
        private Thread _receiveThread;
        /// <summary>
        /// It is volatile so the receive thread sees Stop's write. The loop checks it at least once
        /// a second because of the receive timeout set in Start.
        /// </summary>
        private volatile bool _stopping;
        /// <summary>
        /// Timer callbacks can overlap when a send is slow, hence Interlocked for this count.
        /// </summary>
        private int _updatesSent;

        /// <summary>
        /// Raised when a partner appears or is dropped.
        /// </summary>
        public event EventHandler HaMembersUpdated;

        public HaManagerSettings Settings => _settings;
        /// <summary>
        /// The value is truncated: a period of 2.5 s reads as 2.
        /// </summary>
        public int UpdateSendPeriodSeconds => (int)_settings.AliveSendPeriod.TotalSeconds;
        public int UpdatesSent => _updatesSent;

        public HaEntry[] RemoteHaEntries
        {
            // Returns a copy taken under the lock, so callers can enumerate it while the receive
            // thread keeps changing the dictionary.
            get { lock (_syncRoot) return _remoteEntries.Values.ToArray(); }
        }

        public HaManager(HaManagerSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            // The local entry shares the settings' extra-data dictionary and is used only by
            // GetHaEntry. Nothing here refreshes it, so its LastSeen and UpdatesReceived say
            // nothing about sends.
            _localEntry = new HaEntry(settings.Id, true, settings.ImAliveExtraData);
            // A malformed address throws here, at construction, before any socket exists.
            _groupEndPoint = new IPEndPoint(IPAddress.Parse(settings.MulticastIpAddress), settings.MulticastIpPort);
        }

        public void Start()
        {
            // The socket is opened before the thread and the timer, which both use it.
            _udpClient = new UdpClient();
            // ReuseAddress has to be set before Bind so that several members on one host can bind
            // the same port.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, _groupEndPoint.Port));
            // Makes Receive throw a SocketException after each idle second, which is how
            // ReceiveLoop gets back to its stop flag.
            _udpClient.Client.ReceiveTimeout = 1000;
            // Multicast loopback is on by default, so this member also receives its own ImAlive;
            // HandleMessage drops it by id.
            _udpClient.JoinMulticastGroup(_groupEndPoint.Address);

            _receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "HA receive" };
            _receiveThread.Start();
            // A due time of zero sends the first ImAlive at once, then one every AliveSendPeriod.
            _timer = new Timer(TimerTick, null, TimeSpan.Zero, _settings.AliveSendPeriod);
        }

        public void Stop()
        {
            _stopping = true;
            // Disposing the timer stops new ticks, but a tick that is already running may still
            // finish.
            _timer?.Dispose();
            // Join waits at most about one receive timeout. The socket is closed only after the
            // thread has returned, so Receive is never called on a closed socket.
            _receiveThread?.Join();
            _udpClient?.Close();
        }

        /// <summary>
        /// Names the owner of a user among the members alive, this server included: the members
        /// ordered by id, indexed by a stable hash of the lower-cased SIP URI.
        /// </summary>
        public HaEntry GetHaEntry(string userSipUri)
        {
            HaEntry[] members;
            lock (_syncRoot)
            {
                // Every member sorts the same ids with the ordinal comparer, so members that see
                // the same partners build the same array. The local entry is always included, so
                // the array is never empty. While views differ, during a join or a drop, two
                // members can name different owners.
                members = _remoteEntries.Values.Concat(new[] { _localEntry }).OrderBy(e => e.Id, StringComparer.Ordinal).ToArray();
            }
            // Lower-casing makes "sip:Bob@x" and "sip:bob@x" the same user. Example: with members
            // A, B and C and a hash of 7, 7 % 3 = 1 picks B. A null URI throws here.
            return members[StableHash(userSipUri.ToLowerInvariant()) % (uint)members.Length];
        }

        /// <summary>
        /// FNV-1a over the UTF-8 bytes, the same in every process, unlike string.GetHashCode.
        /// </summary>
        private static uint StableHash(string s)
        {
            // This is the FNV-1a 32-bit offset basis; 16777619 below is its prime.
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                // The multiplication relies on C#'s default unchecked arithmetic to wrap modulo
                // 2^32.
                hash = (hash ^ b) * 16777619;
            }
            return hash;
        }

        private void TimerTick(object state)
        {
            try
            {
                // The message is built afresh on each tick from the settings, so changes to
                // ImAliveExtraData go out with the next message.
                var message = new ImAliveMessage { Type = MessageType.ImAlive, Group = _settings.Group, Id = _settings.Id, ExtraData = _settings.ImAliveExtraData };
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
                _udpClient.Send(data, data.Length, _groupEndPoint);
                Interlocked.Increment(ref _updatesSent);
            }
            catch (Exception ex)
            {
                // A failed send is logged, and the tick still goes on to the drop check.
                log.Warn(ex, "Failed to send HA ImAlive");
            }

            TimeSpan maxSilence = TimeSpan.FromTicks(_settings.AliveSendPeriod.Ticks * MissedPeriodsBeforeDrop);
            List<HaEntry> dropped;
            lock (_syncRoot)
            {
                // ToList builds the list before anything is removed, because removing entries
                // while enumerating Values would throw.
                dropped = _remoteEntries.Values.Where(e => e.LastSeen > maxSilence).ToList();
                dropped.ForEach(e => _remoteEntries.Remove(e.Id));
            }
            // Logging and the event happen after the lock is released, so slow handlers don't hold
            // up the receive thread. One event covers every entry dropped on this tick, and
            // LastSeen is read again for the log.
            foreach (var entry in dropped)
            {
                log.Warn($"HA member '{entry.Id}' not heard for {entry.LastSeen}. Dropped");
            }
            if (dropped.Count > 0)
            {
                RaiseHaMembersUpdated();
            }
        }

        private void ReceiveLoop()
        {
            while (!_stopping)
            {
                byte[] data;
                try
                {
                    IPEndPoint from = null;
                    // The sender's address is not used; a member is known only by the Id in its
                    // message.
                    data = _udpClient.Receive(ref from);
                }
                catch (SocketException)
                {
                    // receive timeout: look at the stop flag again
                    continue;
                }

                try
                {
                    // Bad JSON and failures inside HandleMessage are both logged and skipped, so
                    // one bad datagram doesn't end the thread. The JSON literal null gives a null
                    // message, which HandleMessage ignores.
                    HandleMessage(JsonConvert.DeserializeObject<ImAliveMessage>(Encoding.UTF8.GetString(data)));
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Ignoring invalid HA message");
                }
            }
        }

        private void HandleMessage(ImAliveMessage message)
        {
            // Drops messages of another type or group, messages without an id, and this member's
            // own looped-back messages.
            if (message == null || message.Type != MessageType.ImAlive || message.Group != _settings.Group ||
                string.IsNullOrEmpty(message.Id) || message.Id == _settings.Id)
            {
                return;
            }

            bool added = false;
            lock (_syncRoot)
            {
                // The first message from an id adds an entry; later ones only refresh its extra
                // data and last-seen time.
                if (!_remoteEntries.TryGetValue(message.Id, out HaEntry entry))
                {
                    entry = new HaEntry(message.Id, false, null);
                    _remoteEntries.Add(message.Id, entry);
                    added = true;
                }
                entry.Update(message.ExtraData);
            }

            // The event is raised only for a new member, not for changed extra data, and it is
            // raised outside the lock.
            if (added)
            {
                log.Warn($"New HA member '{message.Id}'");
                RaiseHaMembersUpdated();
            }
        }

        private void RaiseHaMembersUpdated()
        {
            try
            {
                // Handlers run on the receive thread or a timer thread. Their exceptions are
                // caught so that neither the loop nor the timer is broken by them.
                HaMembersUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "HaMembersUpdated handler error");
            }
        }
    }
}
