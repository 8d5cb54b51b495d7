/*
 * Runs the connector's side of the collaboration platform. It starts the platform, waits for the
 * provisioned trusted application endpoint and keeps that endpoint established, then adds and
 * removes users as the users file monitor reports changes. All users live in one LyncUsersDict
 * shared with the number translators. Locally owned users become licensed LyncUser endpoints, and
 * users owned by an HA partner become RemoteHaLyncUser entries that only carry a redirect address.
 * StartAsync must run first, and StopAsync raises the stopping flag that suppresses endpoint
 * restarts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Rtc.Collaboration;
using NLog;
using TorroVo.Config;
using QmfUcmaApp;
using Microsoft.Rtc.Collaboration.AudioVideo;
using Microsoft.Rtc.Signaling;
using TorroVo.Helpers;

namespace TorroVo.LyncPlatform
{
    internal class LyncPlatform 
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly Application _app;
        /// <summary>
        /// Holds local and remote users together. A LyncUser entry means a licence has been taken;
        /// a RemoteHaLyncUser entry means none has.
        /// </summary>
        private readonly LyncUsersDict _lyncUsersDict;

        private Users.LyncUsersFileMonitor _lyncUsersFileMonitor;
        /// <summary>
        /// Order matters: TryTranslateNumber returns the first translator that reports success.
        /// </summary>
        private readonly List<IDialNumberTranslator> _numberTranslators;

        private CollaborationPlatform _collaborationPlatform;
        public const string TrustedApplicationName = "TorroVo";

        /// <summary>
        /// Read by the endpoint state handler; once set, a terminated trusted endpoint is not
        /// re-established.
        /// </summary>
        private bool _stopping;

        private ApplicationEndpoint _trustedApplicationEndpoint;
        /// <summary>
        /// Filled by the first discovery callback only and reused for every endpoint re-creation.
        /// </summary>
        private ApplicationEndpointSettings _trustedApplicationEndpointSettings;

        /// <summary>
        /// Stays null when HA is disabled, and user placement code treats null as "every user is
        /// local".
        /// </summary>
        private HA.HaManager _haManager;

        public const string UserAgentPrefix = "Dorbevio TorroVo";
        /// <summary>
        /// The key under which this server publishes its proxy endpoint URI in HA alive data, and
        /// under which RemoteHaLyncUser reads a partner's URI back.
        /// </summary>
        public const string HaProxyAddressPropName = "ProxyAddress";

        public Application App { get { return _app; } }

        public CollaborationPlatform CollaborationPlatform
        {
            get { return _collaborationPlatform; }
        }

        public bool Stopping
        {
            get { return _stopping; }
        }

        internal LyncUsersDict LyncUsersDict
        {
            get { return _lyncUsersDict; }
        }

        public ApplicationEndpoint TrustedApplicationEndpoint
        {
            get { return _trustedApplicationEndpoint; }
        }

        public HA.HaManager HaManager
        {
            get { return _haManager; }
        }

        public LyncPlatform(Application app)
        {
            _app = app;
            _lyncUsersDict = new LyncUsersDict();

            // The monitor is captured now, but its events are only subscribed at the end of
            // StartAsync, so no user is added before the platform and HA are ready.
            if (app.LyncUsersFileMonitor == null) throw new ArgumentNullException("LyncUsersFileMonitor");
            _lyncUsersFileMonitor = app.LyncUsersFileMonitor;

            _numberTranslators = new List<IDialNumberTranslator>();
        }

        public async Task StartAsync()
        {
            log.Info("UCMA version is: '" + GetUcmaVersion().ProductVersion + "'");
  
            // Create LCS/OCS collaboration platform
            var settings = new ProvisionedApplicationPlatformSettings(GetUserAgent(), TrustedApplicationName); // MUST be exactly as provisioned
            _collaborationPlatform = new CollaborationPlatform(settings);

            var appEndpointDiscoveredTcs = new TaskCompletionSource<bool>();
            // The handler is registered before StartupAsync because the platform reports
            // provisioned endpoints once it starts. The task completion source lets StartAsync
            // wait for the first report.
            _collaborationPlatform.RegisterForApplicationEndpointSettings(delegate(object sender, ApplicationEndpointSettingsDiscoveredEventArgs e)
            {
                log.Info("Discovered trusted application endpoint '" + e.ApplicationEndpointSettings.OwnerUri + "'");
                // Only the first discovered endpoint is used. Later ones are logged and ignored,
                // but they still complete the wait harmlessly through TrySetResult.
                if (_trustedApplicationEndpointSettings != null)
                {
                    log.Warn("Discovered multiple trusted application endpoints. Ignoring '" + e.ApplicationEndpointSettings.OwnerUri + "'");
                }
                else
                {
                    _trustedApplicationEndpointSettings = e.ApplicationEndpointSettings;
                    _trustedApplicationEndpointSettings.UseRegistration = true;
                }
                appEndpointDiscoveredTcs.TrySetResult(true);
            });

            // Init translation rules
            InitNumberTranslators();

            // Startup Platform
            try
            {
                await _collaborationPlatform.StartupAsync();
                log.Info("Lync platform started. Application GRUU: '" + _collaborationPlatform.ActiveGruu + "'");
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to start LyncPlatform. Verify application is activated.");
                throw;
            }

            // If no endpoint settings arrive within 30 seconds, start-up fails with
            // ApplicationException. The platform has already started at that point and is not shut
            // down here.
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30.0));
            if (await Task.WhenAny(appEndpointDiscoveredTcs.Task, timeoutTask) != appEndpointDiscoveredTcs.Task)
            {
                // can fail if application is not provisioned, or activated
                var m = "Timeout waiting for trusted application endpoint discovery. Verify application is activated OK";
                log.Fatal(m);
                throw new ApplicationException(m);
            }

            // Start application endpoint (establish)
            try
            {
                // Establishing runs in the background and retries until it succeeds, so StartAsync
                // does not wait for it. The catch only sees exceptions thrown before the first
                // await inside StartApplicationEndpointAsync.
                StartApplicationEndpointAsync().ContinueWith(delegate(Task t)
                {
                    if (t.Exception != null)
                    {
                        log.Warn(t.Exception, "Application endpoint starter failed. Shouldn't happen!");
                    }
                    else if (t.IsCanceled)
                    {
                        log.Warn("Application endpoint starter canceled. Shouldn't happen!");
                    }
                    else
                    {
                        log.Info("Application endpoint started successfully");
                    }
                });
            }
            catch (Exception exc)
            {
                log.Fatal(exc, "Failed to establish trusted application endpoint");
                throw;
            }

            // HA is set up before file monitor events are subscribed, so every AddAndStartUser
            // call can already ask the HA manager who owns a user.
            InitHaManager();

            RegisterLyncUsersFileMonitorEvents(true);
        }

        public async Task StopAsync()
        {
            // Set first so that terminating endpoints during shutdown do not trigger the restart
            // logic in the state handler.
            _stopping = true;

            if (_haManager != null)
            {
                _haManager.HaMembersUpdated -= HaMembersUpdated;
                _haManager.Stop();
            }

            // Unsubscribed before users are stopped, so the monitor cannot add new users while the
            // list is being torn down.
            RegisterLyncUsersFileMonitorEvents(false);

            // User stops are started but not awaited, and users stay in the dictionary. Remote
            // entries are skipped because they have no endpoint.
            var users = _lyncUsersDict.GetAllUsers();
            foreach (var user in users)
            {
                var lyncUser = user as LyncUser;
                if (lyncUser != null)
                {
                    try
                    {
                        lyncUser.StopAsync().ContinueWith(delegate(Task t)
                        {
                            if (t.Exception != null)
                            {
                                log.Warn(t.Exception, "Error stopping '" + lyncUser.SipUri + "'");
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        log.Warn(e, "Error start stopping '" + lyncUser.SipUri + "'");
                    }
                }
            }

            // stop platform
            if (_collaborationPlatform != null)
            {
                // This is the only step StopAsync awaits. A null platform means StartAsync never
                // got as far as creating it.
                await _collaborationPlatform.ShutdownAsync();
            }
        }

        public bool TryResolveLyncUser(string sipUri, out LyncUserBase lyncUserBase)
        {
            if (String.IsNullOrEmpty(sipUri)) throw new ArgumentException("sipUri");

            if (_lyncUsersDict.TryGetUser(sipUri, out lyncUserBase))
            {
                return true;
            }

            SipUriParser sup;
            if (SipUriParser.TryParse(sipUri, out sup))
            {
                string num = sup.User;
                if (String.IsNullOrEmpty(num) && sup.IsPhoneUri())
                {
                    num = sup.OpaquePart;
                }
                if (!String.IsNullOrEmpty(num))
                {
                    if (_lyncUsersDict.TryGetUser(num, out lyncUserBase))
                    {
                        log.Info("Resolved '" + sipUri + "' --> '" + lyncUserBase.SipUri + "'");
                        return true;
                    }
                }
            }

            log.Info("Failed to resolve '" + sipUri + "'");
            lyncUserBase = null;
            return false;
        }

        /// <summary>
        /// Pass true to subscribe and false to unsubscribe. Unsubscribing handlers that were never
        /// added has no effect on a .NET event.
        /// </summary>
        private void RegisterLyncUsersFileMonitorEvents(bool on)
        {
            if (on)
            {
                _lyncUsersFileMonitor.UserAdded += FileMonitorUserAdded;
                _lyncUsersFileMonitor.UserDeleted += FileMonitorUserDeleted;
            }
            else
            {
                _lyncUsersFileMonitor.UserAdded -= FileMonitorUserAdded;
                _lyncUsersFileMonitor.UserDeleted -= FileMonitorUserDeleted;
            }
        }

        private void FileMonitorUserAdded(object sender, Users.UserChangedEventArgs e)
        {
            log.Info("FileMonitorUserAdded: '" + e.FileEntry.ToString() + "'");
            AddAndStartUser(e.FileEntry);
        }

        /// <summary>
        /// Places one users-file entry. If HA says another server owns the entry, it is stored as a
        /// remote user with no licence. Otherwise a licence is taken, a LyncUser is created and
        /// stored, and its endpoint is started in the background. A background start failure
        /// removes the user again through StopAndRemoveUser, which also returns the licence.
        /// </summary>
        private void AddAndStartUser(Users.LyncUserFileEntry userEntry)
        {
            // With HA disabled, or no HA entry for this URI, the user is treated as local.
            var ha = _haManager?.GetHaEntry(userEntry.SipUri);
            if (ha != null && ha.IsLocal == false)
            {
                RemoteHaLyncUser remoteUser = new RemoteHaLyncUser(userEntry, ha);
                if (_lyncUsersDict.TryAddUser(remoteUser) == false)
                {
                    log.Warn("Failed to add user '" + userEntry.SipUri + "' - already exists");
                }
                return;
            }

            // The licence is taken before any object is created, so the licence count bounds how
            // many local users can exist. When none is free, the entry is skipped and not retried
            // until the monitor or HA reports it again.
            if (_app.LicenseManager.TakeUserLicense() == false)
            {
                log.Warn("No license for adding new user");
                return;
            }

            var success = false;
            try
            {
                LyncUser user = new LyncUser(this, userEntry);
                // The licence is handed back here because StopAndRemoveUser would find and remove
                // the user that already holds this key, not the new one.
                if (_lyncUsersDict.TryAddUser(user) == false)
                {
                    log.Warn("Failed to add user '" + userEntry.SipUri + "' - already exists");
                    _app.LicenseManager.ReleaseUserLicense();
                    // Nothing of this call is left to undo, so the finally block must not remove
                    // the user that holds this key.
                    success = true;
                    return;
                }

                user.StartAsync().ContinueWith(delegate(Task t)
                {
                    if (t.Exception != null)
                    {
                        log.Warn(t.Exception.InnerException, "Failed to start user '" + userEntry.SipUri + "'");
                        StopAndRemoveUser(userEntry.SipUri);
                    }
                    else if (t.IsCanceled)
                    {
                        log.Warn("Failed to start user '" + userEntry.SipUri + "' - task canceled");
                        StopAndRemoveUser(userEntry.SipUri);
                    }
                });

                success = true;
            }
            catch (Exception exception)
            {
                log.Warn(exception, "Failed to start user '" + userEntry.SipUri + "'");
            }
            finally
            {
                // Runs when construction or adding throws; StopAndRemoveUser releases a licence
                // only if it removes a LyncUser.
                if (!success) StopAndRemoveUser(userEntry.SipUri);
            }
        }

        private void FileMonitorUserDeleted(object sender, Users.UserChangedEventArgs e)
        {
            log.Info("FileMonitorUserDeleted: '" + e.FileEntry.ToString() + "'");
            StopAndRemoveUser(e.FileEntry.SipUri);
        }

        /// <summary>
        /// Removes a user by any of its keys. Only a removed LyncUser gives back its licence and is
        /// stopped in the background. A remote entry is simply dropped, and an unknown key only
        /// logs a warning.
        /// </summary>
        private void StopAndRemoveUser(string sipUri)
        {
            LyncUserBase user;
            bool removed = _lyncUsersDict.TryRemoveUser(sipUri, out user);
            if (!removed)
            {
                log.Warn("Failed to remove user '" + sipUri + "' - not found");
                return;
            }

            var lyncUser = user as LyncUser;
            if (lyncUser == null)
            {
                // remote user hasn't taken license
                return;
            }

            _app.LicenseManager.ReleaseUserLicense();
            try
            {
                lyncUser.StopAsync().ContinueWith(delegate(Task t)
                {
                    if (t.Exception != null)
                    {
                        log.Warn(t.Exception.InnerException, "Failed to stop user '" + sipUri + "'");
                    }
                    else if (t.IsCanceled)
                    {
                        log.Warn("Failed to stop user '" + sipUri + "' - task canceled");
                    }
                    else
                    {
                        log.Info("User '" + sipUri + "' stopped successfully");
                    }
                });
            }
            catch (Exception exception)
            {
                log.Warn(exception, "Failed to stop user '" + sipUri + "'");
            }
        }
        
        /// <summary>
        /// Chain order: voicemail deposit, voicemail access, test call, then the default
        /// normalizer. More specific numbers must be matched before the normalizer, which turns any
        /// user extension into a SIP URI.
        /// </summary>
        private void InitNumberTranslators()
        {
            _numberTranslators.Add(new ExchUmDepositNumberTranslator(this));
            _numberTranslators.Add(new ExchUmAccessNumberTranslator());
            _numberTranslators.Add(new TestCallNumberTranslator());
            _numberTranslators.Add(new DefaultNumberNormalizer(this));
        }

        /// <summary>
        /// Takes a dialled SIP or tel URI and hands its user part, or a tel URI's number, to each
        /// translator in turn. The first translator to return true supplies the target URI, any extra
        /// headers, or a redirect URI for a remote caller. All three outputs start as null, and an
        /// unparsable URI or one with neither returns false.
        /// </summary>
        public bool TryTranslateNumber(LyncUserBase caller, string inputSipUri, out string outputSipUri, out IEnumerable<SignalingHeader> headers, out string redirectSipUri)
        {
            // we try each resolver we support, and more advanced rules take precedence here

            if (String.IsNullOrEmpty(inputSipUri)) throw new ArgumentException("inputSipUri");
            
            outputSipUri = null;
            headers = null;
            redirectSipUri = null;

            SipUriParser sup;
            if (!SipUriParser.TryParse(inputSipUri, out sup))
            {
                return false;
            }

            string num = sup.User;
            if (String.IsNullOrEmpty(num) && sup.IsPhoneUri())
            {
                num = sup.OpaquePart;
            }
            if (String.IsNullOrEmpty(num))
            {
                return false;
            }

            // Each translator resets the outputs before it runs, so values from a translator that
            // returned false never reach the caller.
            foreach (var nt in _numberTranslators)
            {
                if (nt.TryTranslateNumber(caller, num, out outputSipUri, out headers, out redirectSipUri))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks among already loaded assemblies only, so it returns null if the collaboration
        /// assembly has not been loaded yet. It also returns null on any error.
        /// </summary>
        public static FileVersionInfo GetUcmaVersion()
        {
            // Find Microsoft.Rtc.Collaboration assembly to get the assembly file version
            string ucma_assembly_name = "Microsoft.Rtc.Collaboration";

            try
            {
                Assembly[] assems = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assm in assems)
                {
                    AssemblyName an = assm.GetName();
                    if (an.Name.Equals(ucma_assembly_name, StringComparison.OrdinalIgnoreCase))
                    {
                        var fvi = FileVersionInfo.GetVersionInfo(assm.Location);
                        return fvi;
                    }
                }
                log.Warn("'{0}' assembly not found (?)", ucma_assembly_name);
                return null;
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Error getting UCMA file version");
                return null;
            }
        }

        public static string GetUserAgent()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return UserAgentPrefix + " (" + version + ")";
        }

        /// <summary>
        /// Needs the trusted endpoint to be established already. The call is placed from the
        /// application endpoint but presents uri, phoneUri and displayName as the caller.
        /// </summary>
        public AudioVideoCall GetImpersonatedTrustedApplicationEndpointCall(string uri, string phoneUri, string displayName)
        {
            Conversation conversation = new Conversation(_trustedApplicationEndpoint);
            conversation.Impersonate(uri, phoneUri, displayName);
            return new AudioVideoCall(conversation);
        }

        /// <summary>
        /// Creates a fresh ApplicationEndpoint for each attempt and loops until one establishes. It
        /// gives up only when the discovered settings are missing. Each new endpoint replaces the
        /// field, so TrustedApplicationEndpoint always refers to the latest attempt.
        /// </summary>
        private async Task StartApplicationEndpointAsync()
        {
            if (_trustedApplicationEndpointSettings == null)
            {
                throw new ApplicationException("Trusted application settings not initialized");
            }

            int cnt = 0;
            while (true)
            {
                cnt++;
                _trustedApplicationEndpoint = new ApplicationEndpoint(_collaborationPlatform, _trustedApplicationEndpointSettings);
                _trustedApplicationEndpoint.StateChanged += TrustedApplicationEndpointStateChanged;
                try
                {
                    await _trustedApplicationEndpoint.EstablishAsync();
                    log.Info("Application endpoint started successfully");
                    break;
                }
                catch (Exception e)
                {
                    log.Warn(e, string.Format("Failure #{0} to establish trusted application endpoint", cnt));
                    // Wait few and restart loop, since application endpoint will run forever (hopefully) 
                    _trustedApplicationEndpoint.StateChanged -= TrustedApplicationEndpointStateChanged;
                    // The handler was detached first, so terminating a failed attempt does not
                    // reach the state handler and start a second, parallel retry loop.
                    await _trustedApplicationEndpoint.TerminateAsync();
                    // Attempts 1 to 9 wait 10 seconds before retrying, and attempt 10 onwards
                    // waits 30 seconds.
                    var delay = cnt < 10 ? TimeSpan.FromSeconds(10.0) : TimeSpan.FromSeconds(30.0);
                    log.Info(string.Format("Waiting {0} before application endpoint restart", delay.TotalSeconds));
                    await Task.Delay(delay);
                }
            }
        }

        /// <summary>
        /// Logs every state change, and restarts the trusted endpoint when it reaches Terminated
        /// unless StopAsync has begun. The handler is detached from the terminated endpoint, so it
        /// cannot fire again for that object; the new endpoint gets its own subscription in
        /// StartApplicationEndpointAsync.
        /// </summary>
        private void TrustedApplicationEndpointStateChanged(object sender, LocalEndpointStateChangedEventArgs e)
        {
            if (e.State != LocalEndpointState.Terminated)
            {
                log.Info(string.Format("Trusted application endpoint state '{0}' --> '{1}' ({2})",
                    e.PreviousState, e.State, e.Reason));
            }
            else
            {
                log.Warn(string.Format("Trusted application endpoint state '{0}' --> '{1}' ({2})",
                    e.PreviousState, e.State, e.Reason));
                ((ApplicationEndpoint)sender).StateChanged -= TrustedApplicationEndpointStateChanged;
                // Restart endpoint unless exiting
                if (!_stopping)
                {
                    StartApplicationEndpointAsync().ContinueWith(delegate(Task t)
                    {
                        if (t.Exception != null)
                        {
                            log.Warn(t.Exception, "Application endpoint starter failed. Shouldn't happen!");
                        }
                        else if (t.IsCanceled)
                        {
                            log.Warn("Application endpoint starter canceled. Shouldn't happen!");
                        }
                        else
                        {
                            log.Info("Application endpoint started successfully");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// HA is enabled only when the users file sits on a UNC path, which the code tests by a
        /// leading double backslash, and the alive period is non-zero. When enabled, servers that
        /// share the same file form one group under the file path. Each member is identified by its
        /// machine name and publishes its proxy endpoint URI, which partners use as the redirect
        /// target for users this server owns.
        /// </summary>
        private void InitHaManager()
        {
            string group = AppConfig.Instance.SystemConfig.usersFileName;

            if (!group.StartsWith("\\\\"))
            {
                log.Info("HA is disabled because usersFileName ('" + group + "') is local. Set value to a shared network path to enable");
            }
            else if (AppConfig.Instance.SystemConfig.haAliveSendPeriodSeconds == 0)
            {
                log.Warn("HA is disabled because haAliveSendPeriodSeconds is zero");
            }
            else
            {
                HA.HaManagerSettings settings = new HA.HaManagerSettings
                {
                    MulticastIpAddress = AppConfig.Instance.SystemConfig.haMulticastIpAddress,
                    MulticastIpPort = AppConfig.Instance.SystemConfig.haMulticastPort,
                    AliveSendPeriod = TimeSpan.FromSeconds(AppConfig.Instance.SystemConfig.haAliveSendPeriodSeconds),
                    Group = group,
                    Id = Environment.MachineName,
                    ImAliveExtraData = new Dictionary<string, object>
                    {
                        {  LyncPlatform.HaProxyAddressPropName, _app.ProxyPlatform.ProxyApplicationEndpoint.ApplicationEndpoint.EndpointUri }
                    }
                };
                
                log.Info(string.Format("Enabling HA with group: '{0}', Period: {1}, IP: {2}:{3}, ID: '{4}'", settings.Group,
                    settings.AliveSendPeriod, settings.MulticastIpAddress, settings.MulticastIpPort, settings.Id));
                _haManager = new HA.HaManager(settings);
                _haManager.Start();
                // The handler is added after Start, so any membership change reported during Start
                // is not delivered here.
                _haManager.HaMembersUpdated += HaMembersUpdated;
            }
        }

        /// <summary>
        /// Re-reads the users file and reconciles every entry with HA ownership. A user that became
        /// locally owned is turned into a licensed LyncUser. A user that moved away is stopped, its
        /// licence released, and it is stored as remote. Remote users are re-created on every
        /// update so that their stored owner address is current. A parse failure abandons the whole
        /// pass, and a failure on one user is logged and the loop moves on to the next.
        /// </summary>
        private void HaMembersUpdated(object sender, EventArgs e)
        {
            log.Warn("Got HaMembersUpdated event");

            // We must handle    A) users changes (adding and removing duplicates as appropriate)  B) ownerUrl changes ( we MUST check for each remote user we have in our dictionary to see if OwnerUri changed )
            IEnumerable<Users.LyncUserFileEntry> parsedUserList;
            try
            {
                parsedUserList = Users.LyncUsersCsvHelper.ParseFile(AppConfig.Instance.SystemConfig.usersFileName);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Parse file failed");
                return;
            }

            foreach (var userEntry in parsedUserList)
            {
                try
                {
                    var ha = _haManager.GetHaEntry(userEntry.SipUri);
                    LyncUserBase existingUser;
                    // The lookup result is not checked; existingUser is null when the user is
                    // unknown.
                    _lyncUsersDict.TryGetUser(userEntry.SipUri, out existingUser);
                    if (ha.IsLocal)
                    {
                        if (existingUser != null)
                        {
                            // was it remote then into here? If so stop user and re-add
                            var user = existingUser as LyncUser;
                            if (user != null)
                            {
                                log.Info("User '" + userEntry.SipUri + "' is already managed locally. No change required as result of HA change");
                            }
                            else
                            {
                                LyncUserBase u;
                                // Remote entries hold no licence, so removing them needs no
                                // release before AddAndStartUser takes one.
                                _lyncUsersDict.TryRemoveUser(existingUser.SipUri, out u);
                                log.Info("Changing User '" + userEntry.SipUri + "' from remote to local as result of HA change");
                                AddAndStartUser(userEntry);
                            }
                        }
                        else
                        {
                            // must be a new user
                            log.Warn("User '" + userEntry.SipUri + "' unexpected not found. Adding as result of HA change");
                            AddAndStartUser(userEntry);
                        }
                    }
                    else
                    {
                        // Built before the branches so that every remote case stores an entry
                        // carrying the latest HA entry and redirect address.
                        RemoteHaLyncUser remoteHaLyncUser = new RemoteHaLyncUser(userEntry, ha);

                        if (existingUser != null)
                        {
                            // was it local in existing list? if so remove, and add as remote
                            var user = existingUser as LyncUser;
                            if (user != null)
                            {
                                log.Info("Stopping and removing user '" + userEntry.SipUri + "' as result of HA change");
                                // Must run before the add below: the local entry still holds this
                                // SIP URI, so adding the remote entry first would be rejected as a
                                // duplicate.
                                StopAndRemoveUser(userEntry.SipUri);   // this will remove as well as shutdown the lyncUser

                                log.Info("Adding remote user '" + userEntry.SipUri + "' as result of HA change");
                                if (!_lyncUsersDict.TryAddUser(remoteHaLyncUser))
                                {
                                    log.Warn("Failed to add remote user " + userEntry.SipUri);
                                }
                            }
                            else
                            {
                                LyncUserBase u;
                                _lyncUsersDict.TryRemoveUser(existingUser.SipUri, out u);
                                _lyncUsersDict.TryAddUser(remoteHaLyncUser);  // drat we lose our remote user info (if we have already made a call)
                                log.Info("User '" + userEntry.SipUri + "' is not and was not managed locally. No change required as result of HA change");
                            }
                        }
                        else
                        {
                            // must be a new user. Just add the current ownerUri into our dictionary
                            log.Warn("User '" + userEntry.SipUri + "' unexpected not found. Adding as remote as result of HA change");
                            if (!_lyncUsersDict.TryAddUser(remoteHaLyncUser))
                            {
                                log.Warn("Failed to add remote user " + userEntry.SipUri);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "HaMembersUpdated error handling '" + userEntry.SipUri + "'");
                }
            }
        }

        /// <summary>
        /// Reports a user as local when HA is off or the HA entry says this server owns it.
        /// </summary>
        private bool IsUserManagedLocally(string user)
        {
            var haEntry = _haManager?.GetHaEntry(user);
            return haEntry == null || haEntry.IsLocal;
        }
    }
}
