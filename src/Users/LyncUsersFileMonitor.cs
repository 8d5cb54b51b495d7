/*
 * Keeps the set of users defined in a CSV users file and tells subscribers which users appear or
 * disappear. Each parse validates the rows, compares the result with the previous set, swaps it in
 * and raises UserDeleted for removed entries, then UserAdded for new ones. Start parses once and
 * then watches the file so each write reparses it, while ReloadUsersFile and a license change
 * force every user to be deleted and re-added. AddUsers, DeleteUsers and ModifyUsers only rewrite
 * the file, and subscribers learn of the change through the watcher's reparse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Rtc.Signaling;

using NLog;

namespace TorroVo.Users
{
    public class LyncUsersFileMonitor
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last accepted entries. The set is replaced as a whole under _syncRoot and never modified
        /// afterwards, so differences taken from an old instance stay valid.
        /// </summary>
        private HashSet<LyncUserFileEntry> _currentFileEntries;
        private FileSystemWatcher _fileMonitor;
        /// <summary>
        /// Serializes FileChanged handlers and the swap of _currentFileEntries.
        /// </summary>
        private readonly object _syncRoot = new Object();

        /// <summary>
        /// Write time of the last file version parsed from a change event, starting at
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _lastWriteTime;
        private readonly string _usersFileName;

        /// <summary>
        /// event when a new user registers to the monitored list
        /// </summary>
        public event EventHandler<UserChangedEventArgs> UserAdded;

        /// <summary>
        /// event when an existing user is deleted from the monitored list
        /// </summary>
        public event EventHandler<UserChangedEventArgs> UserDeleted;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="usersFileName"></param>
        public LyncUsersFileMonitor(string usersFileName)
        {
            // A null or empty path is rejected here; the file itself is not opened until Start.
            if (String.IsNullOrEmpty(usersFileName))
            {
                throw new ArgumentException("usersFileName");
            }

            _usersFileName = usersFileName;
            _currentFileEntries = new HashSet<LyncUserFileEntry>();
        }

        /// <summary>
        /// Start the monitor
        /// </summary>
        public void Start()
        {
            // The initial parse runs before the watcher exists. Because the current set starts
            // empty, subscribers attached before Start get UserAdded for every accepted entry.
            ParseUsersFileAndRaiseEvents();

            String fileDirectory = Path.GetDirectoryName(_usersFileName);
            String fileName = Path.GetFileName(_usersFileName);
            // The watcher covers the file's directory, but only the file's own name matches, so
            // temp files written beside it are not reported.
            _fileMonitor = new FileSystemWatcher(fileDirectory, fileName);
            RegisterEvents(true);

            // Only last-write changes are watched, and raising starts after the handlers are
            // attached.
            _fileMonitor.NotifyFilter = NotifyFilters.LastWrite;
            _fileMonitor.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stop the monitor
        /// </summary>
        public void Stop()
        {
            // Null when Start was never called, in which case Stop does nothing.
            if (_fileMonitor != null)
            {
                _fileMonitor.EnableRaisingEvents = false;
                RegisterEvents(false);
                _fileMonitor.Dispose();
            }
        }

        /// <summary>
        /// Helper 
        /// </summary>
        /// <param name="on"></param>
        private void RegisterEvents(bool on) 
        {
            if (on)
            {
                // Only Changed leads to a reparse; the Created, Deleted and Error handlers just
                // log.
                _fileMonitor.Changed += FileChanged;
                _fileMonitor.Created += FileMonitorCreated;
                _fileMonitor.Deleted += FileMonitorDeleted;
                _fileMonitor.Error += FileMonitorError;
            }
            else
            {
                _fileMonitor.Changed -= FileChanged;
                _fileMonitor.Created -= FileMonitorCreated;
                _fileMonitor.Deleted -= FileMonitorDeleted;
                _fileMonitor.Error -= FileMonitorError;
            }
        }

        /// <summary>
        /// License changed handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void LicenseManagerLicenseChanged(object sender, EventArgs e)
        {
            // Runs on the license manager's thread. Every user is deleted and re-added, and any
            // exception is logged here instead of reaching the license manager.
            log.Warn("License changed. Restarting all users");
            try
            {
                ReloadUsersFile();
            }
            catch (Exception ex)
            {
                log.Warn(ex, "ReloadUsersFile error");
            }
        }

        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            //_fileMonitor notifications are for the directory
            string fileName = Path.GetFileName(_usersFileName);
            // The name comparison is ordinal and case-sensitive.
            if (!e.Name.Equals(fileName))
            {
                log.Info(String.Format("Ignoring file '{0}' {1} change", e.FullPath,e.ChangeType));
                return;
            }

            // Events come on several threads at once: one at a time, the last parse is of the file
            // as last written.
            lock (_syncRoot)
            {
                // Everything below, including the parse with its retry sleeps and the UserDeleted
                // and UserAdded handlers, runs while _syncRoot is held, so other change events
                // wait for it.
                var lastWriteTime = File.GetLastWriteTime(e.FullPath);
            
                //Some text editors will cause multiple file changed events when saving
                //Ignore subsequent file changed event if the last write time is the same
                if (lastWriteTime == _lastWriteTime)
                    return;

                // Recorded before parsing, so if the parse fails, a repeat event for the same file
                // version does not retry it; only a later write does.
                _lastWriteTime = lastWriteTime;

                switch (e.ChangeType)
                {
                    case WatcherChangeTypes.Created:
                        log.Warn(String.Format("Got '{0}' {1} event", e.FullPath, e.ChangeType));
                        ParseUsersFileAndRaiseEvents();
                        break;
                    case WatcherChangeTypes.Deleted:
                        log.Warn(String.Format("Got '{0}' {1} event", e.FullPath, e.ChangeType));
                        break;
                    case WatcherChangeTypes.Changed:
                        log.Info(String.Format("Got '{0}' {1} event", e.FullPath, e.ChangeType));
                        ParseUsersFileAndRaiseEvents();
                        break;
                    case WatcherChangeTypes.Renamed:
                        log.Warn(String.Format("Got '{0}' {1} event", e.FullPath, e.ChangeType));
                        break;
                    default:
                        log.Warn(String.Format("Got '{0}' unexpected {1} event", e.FullPath, e.ChangeType));
                        break;
                }
            }
        }

        private void FileMonitorError(object sender, ErrorEventArgs e)
        {
            // Watcher errors are only logged and no reparse follows, so a missed change waits for
            // the next write.
            log.Warn(e.GetException(), "File monitor exception");
        }

        private void FileMonitorDeleted(object sender, FileSystemEventArgs e)
        {
            log.Warn(String.Format("Got '{0}' {1} event", e.FullPath, e.ChangeType));
        }

        private void FileMonitorCreated(object sender, FileSystemEventArgs e)
        {
            log.Warn(String.Format("Got '{0}' {1} event", e.FullPath, e.ChangeType));
        }

        /// <summary>
        /// Reread the users file, and remove all real-time sessions.
        /// </summary>
        /// <remarks>
        /// Used by external components from a different thread context
        /// </remarks>
        public void ReloadUsersFile()
        {
            // Unlike FileChanged, this path does not hold _syncRoot while parsing or raising
            // events; only the swap of the set is locked.
            ParseUsersFileAndRaiseEvents(true);
        }

        /// <summary>
        /// Open the users file, and raise events for all user
        /// </summary>
        /// <param name="forceDeleteAdd">Normally, only modified entries are 
        /// deleted or added. If True, all entries are torn-down and re-built</param>
        private void ParseUsersFileAndRaiseEvents(bool forceDeleteAdd = false)
        {
            String localUserFile = _usersFileName;
            try
            {
                // If the file cannot be read after ParseFile's retries, the exception is caught
                // below, the current set stays unchanged and no events are raised.
                LyncUserFileEntry[] userItems = LyncUsersCsvHelper.ParseFile(localUserFile);
                var uris = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Extensions use the default case-sensitive comparer and are shared across all
                // entries, so one extension can belong to only one user.
                var extensions = new HashSet<string>();
                // Entries accepted in this pass, compared by LyncUserFileEntry's own equality when
                // diffing against the previous set.
                var hash = new HashSet<LyncUserFileEntry>();
                // One-based position among the parsed data rows, used only in log messages.
                // Comment lines and the header are not counted.
                int count = 0;
                foreach (var item in userItems)
                {
                    count++;

                    if (String.IsNullOrEmpty(item.SipUri))
                    {
                        log.Warn(String.Format("Ignoring empty SipUri entry #{0}", count));
                        continue;
                    }

                    // Check if SipUri is valid
                    SipUriParser uri;
                    if (!SipUriParser.TryParse(item.SipUri, out uri))
                    {
                        log.Warn(String.Format("Ignoring invalid SIP URI '{0}' entry #{1}",
                            item.SipUri, count));
                        continue;
                    }

                    // Check if SipUri is not duplicate
                    if (!uris.Add(item.SipUri))
                    {
                        log.Warn(String.Format("Ignoring duplicate SIP URI '{0}' entry #{1}",
                            item.SipUri, count));
                        continue;
                    }

                    // An entry with no extensions is still accepted.
                    if (item.AllExtensions.Length == 0)
                    {
                        log.Warn(String.Format("No extension number configured for '{0}' entry #{1}. " +
                            "The Lync configured tel URI will be used", item.SipUri, count));
                    }
                    else
                    {
                        bool duplicateExtensionFound = false;
                        // Counts this entry's extensions already added to the shared set, so
                        // exactly those can be released if a later one collides.
                        int reserved = 0;
                        foreach (var extension in item.AllExtensions)
                        {
                            if (!extensions.Add(extension))
                            {
                                duplicateExtensionFound = true;
                                log.Warn(String.Format("Ignoring duplicate with duplicate extension '{0}' entry #{1}",
                                    extension, count));

                                // The first collision drops the whole entry, and a value repeated
                                // within one entry's own extensions collides the same way.
                                break;
                            }
                            reserved++;
                        }
                        // For example, with 4001 taken by an earlier row, a row with extensions
                        // 4003 and 4001 adds 4003 (reserved = 1) and then fails on 4001. Both 4003
                        // and the row's URI are removed again, so a later row may still use
                        // either.
                        if (duplicateExtensionFound)
                        {
                            // the dropped entry's own extensions are free for later entries
                            extensions.ExceptWith(item.AllExtensions.Take(reserved));
                            uris.Remove(item.SipUri);
                            continue;
                        }
                    }
                    
                    if (!hash.Add(item))
                    {
                        log.Warn(String.Format("Ignoring duplicate entry '{0}' entry #{1}",
                            item.SipUri, count));
                    }
                }

                IEnumerable<LyncUserFileEntry> usersToDelete, usersToAdd;
                // Update the new entries
                lock (_syncRoot)
                {
                    // In forced mode, every previous entry is deleted and every new one re-added,
                    // unchanged ones included.
                    if (forceDeleteAdd)
                    {
                        usersToDelete = _currentFileEntries;
                        usersToAdd = hash;
                    }
                    else
                    {
                        // Except is deferred but keeps the set objects passed now rather than the
                        // field, so enumerating after the swap still yields the difference. For
                        // example, old {A, B} and new {B, C} give add {C} and delete {A}.
                        usersToAdd = hash.Except(_currentFileEntries);
                        usersToDelete = _currentFileEntries.Except(hash);
                    }
                    _currentFileEntries = hash;

                    // Count enumerates each difference once here, and the loops below enumerate it
                    // again with the same result since neither set changes.
                    log.Info(String.Format("File parsing result: {0} users, new users: {1}, deleted users: {2}",
                        hash.Count, usersToAdd.Count(), usersToDelete.Count()));
                }

                // Handle non matching existing users
                foreach (LyncUserFileEntry user in usersToDelete)
                {
                    // Deletions run first, so an entry that changed under LyncUserFileEntry's
                    // equality is torn down before its replacement is added.
                    UserDeleted?.Invoke(this, new UserChangedEventArgs(user));
                }

                // New users always go last
                foreach (LyncUserFileEntry user in usersToAdd)
                {
                    UserAdded?.Invoke(this, new UserChangedEventArgs(user));
                }
            }
            catch (Exception ex)
            {
                // If a handler throws, the events not yet raised in this pass are skipped while
                // the new set is already in place.
                log.Warn(ex, "Failed to parse file '" + localUserFile + "'");
            }
        }

        public void AddUsers(IEnumerable<LyncUserFileEntry> usersToAdd)
        {
            if (usersToAdd == null)
                throw new ArgumentNullException("usersToAdd");

            // First do some sanity checks
            foreach (LyncUserFileEntry user in usersToAdd)
            {
                SipUriParser uri;
                if (String.IsNullOrEmpty(user.SipUri) || !SipUriParser.TryParse(user.SipUri, out uri))
                {
                    throw new ArgumentException(String.Format("Illegal SIP URI '{0}'", user));
                }
            }

            // The raw file rows are used, not the validated set, so rows that parsing skips are
            // kept in the rewritten file.
            LyncUserFileEntry[] userItems = LyncUsersCsvHelper.ParseFile(_usersFileName);
            // usersToAdd is enumerated several times and must yield the same items each time.
            var allUsers = new List<LyncUserFileEntry>(userItems.Length + usersToAdd.Count());
            allUsers.AddRange(userItems);

            foreach (var user in usersToAdd)
            {
                // Checked against the file rows and against entries already added from this batch,
                // ignoring case. Throwing here leaves the file unwritten.
                if (allUsers.Any(x => user.SipUri.Equals(x.SipUri, StringComparison.OrdinalIgnoreCase)))
                    throw new ArgumentException("User with SIP URI '" + user.SipUri + "' already exists");

                allUsers.Add(user);
            }

            // The rewrite triggers the watcher, whose reparse raises UserAdded for the new
            // entries.
            WriteUsersFile(allUsers);
        }

        public void DeleteUsers(IEnumerable<string> usersToDelete)
        {
            if (usersToDelete == null)
                throw new ArgumentNullException("usersToDelete");

            LyncUserFileEntry[] userItems = LyncUsersCsvHelper.ParseFile(_usersFileName);
            var allUsers = new List<LyncUserFileEntry>(userItems.Length);
            foreach (LyncUserFileEntry user in userItems)
            {
                // URIs not present in the file are ignored without error, and the file is
                // rewritten even when nothing matched.
                if (!usersToDelete.Any(x => x.Equals(user.SipUri, StringComparison.OrdinalIgnoreCase)))
                    allUsers.Add(user);
            }

            WriteUsersFile(allUsers);
        }

        public void ModifyUsers(IEnumerable<LyncUserFileEntry> usersToModify)
        {
            if (usersToModify == null)
                throw new ArgumentNullException("usersToModify");

            // First do some sanity checking
            foreach (LyncUserFileEntry user in usersToModify)
            {
                SipUriParser uri;
                if (String.IsNullOrEmpty(user.SipUri) || !SipUriParser.TryParse(user.SipUri, out uri))
                {
                    throw new ArgumentException(String.Format("Illegal SIP URI '{0}'", user));
                }
            }

            // Works on raw rows like AddUsers, and any exception below leaves the file untouched.
            LyncUserFileEntry[] userItems = LyncUsersCsvHelper.ParseFile(_usersFileName);
            var allUsers = new List<LyncUserFileEntry>(userItems.Length);
            allUsers.AddRange(userItems);

            foreach (var user in usersToModify)
            {
                // Matches ignore case. The replacement is appended, so rows [A, B, C] with A
                // modified become [B, C, A']. If the batch names the same URI twice, the second
                // finds the first's replacement and wins.
                int deletedCount = allUsers.RemoveAll(x => user.SipUri.Equals(x.SipUri, StringComparison.OrdinalIgnoreCase));
                if (deletedCount == 0)
                    throw new ArgumentException("User '" + user.SipUri + "' not found");
                // More than one match means the file itself holds duplicate rows for this URI,
                // which parsing would have reduced to one.
                if (deletedCount != 1)
                    throw new ApplicationException(String.Format("Found '{0}' users with SIP URI '{1}'", deletedCount, user.SipUri));

                allUsers.Add(user);
            }

            WriteUsersFile(allUsers);
        }

        private void WriteUsersFile(IEnumerable<LyncUserFileEntry> users)
        {
            var localUserFile = _usersFileName;
            // The temp file sits beside the users file with a tick-based suffix, so its name
            // differs from the watched name and its writes are not reparsed.
            var tempFile = localUserFile + String.Format(".tmp-'{0}'", DateTime.Now.Ticks);
            LyncUsersCsvHelper.WriteFile(tempFile, users);

            // Now copy the temp file to the users file. This triggers file changed events; the
            // copy is written, not File.Copy, whose data write is not reported on every system.
            File.WriteAllBytes(localUserFile, File.ReadAllBytes(tempFile));

            // Delete the temp file
            File.Delete(tempFile);
        }
    }
}
