/*
 * Holds the current license limits (user count, expiry and trial flag) and hands out user slots
 * against them. Start calls Update, which reads the license file through LicenseHelper and falls
 * back to a three-user trial with no expiry when the file is missing, malformed or expired. A
 * valid license starts a daily timer that warns as expiry nears and switches to trial once it
 * passes. LicenseChanged fires on every license assignment after the first, and slot counting uses
 * Interlocked operations so threads can take and release slots concurrently.
 */
using System;
using System.Globalization;
using NLog;
using System.Threading;

namespace TorroVo.License
{
    class LicenseManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region Private variables

        private bool _isTrialLicense;
        private int _maxLicensedUsers;
        private DateTime _licenseExpiration;
        /// <summary>
        /// Number of slots granted by TakeUserLicense and not yet released; it is not left below
        /// zero.
        /// </summary>
        private int _currentLicensedUsers;

        private Timer _timer;
        /// <summary>
        /// Set from 0 to 1 by CompareExchange when an expiration check starts.
        /// </summary>
        private int _timerLock;
        /// <summary>
        /// Counts calls to SetLicense and SetTrialLicense; RaiseEventIfChanged uses it to skip the
        /// first one.
        /// </summary>
        private int _changeCount;
        private const int s_numTrialUsers = 3;
        private const string s_userLicenseKeyName = "CBUsers";
        private const string s_expired = "Expired";

        #endregion


        public bool IsTrialLicense { get { return _isTrialLicense; } }

        public int MaxLicensedUsers { get { return _maxLicensedUsers; } }

        public int CurrentLicensedUsers { get { return _currentLicensedUsers; } }

        public DateTime LicenseExpiration { get { return _licenseExpiration; } }

        public event EventHandler LicenseChanged;

        #region Public methods

        /// <summary>
        /// Until Start runs, max users is 0, so TakeUserLicense refuses every slot.
        /// </summary>
        public LicenseManager()
        {
            // Default settings
            _isTrialLicense = true;
        }

        public void Start()
        {
            Update();
        }

        public void Stop()
        {
        }


        public void Update()
        {
            bool updatedSuccessfully = false;
            try
            {
                var licenseInformation = LicenseHelper.ReadLicenseFile();

                object oUserAmount;
                int userAmount;
                // ToString followed by int.TryParse accepts the user count whether the claim holds
                // a number or a string; a missing key or null counts as a bad license.
                if (!licenseInformation.TryGetValue(s_userLicenseKeyName, out oUserAmount) ||
                    oUserAmount == null ||
                    !int.TryParse(oUserAmount.ToString(), out userAmount))
                {
                    throw new ApplicationException("Failed to read number of licensed users");
                }

                object oExpires;
                if (!licenseInformation.TryGetValue(s_expired, out oExpires) ||
                    oExpires == null)
                {
                    throw new ApplicationException("Failed to read license expiration date");
                }

                DateTime expireDateTime;
                // The cast requires the expiry claim to be a string; any other type throws
                // InvalidCastException, which the general catch below turns into the trial
                // fallback.
                if (!DateTime.TryParseExact((string)oExpires, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out expireDateTime))
                {
                    throw new ApplicationException("Failed parse expiration date");
                }

                // License expires on T23::59::59 so lets add one day and check if DateTime.Now is ahead
                expireDateTime = expireDateTime.AddDays(1);

                // Example: an expiry day D parses to midnight at the start of D, and adding one
                // day gives midnight at the end of D, so the license stays valid through all of D
                // in local time.
                if (expireDateTime < DateTime.Now)
                {
                    throw new ApplicationException("License expired");
                }

                SetLicense(userAmount, expireDateTime);
                updatedSuccessfully = true;
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing file is the ordinary unlicensed case and is logged without the
                // exception.
                log.Warn("License not installed");
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to get license. Using trial license");
            }
            finally
            {
                // Runs after either catch, so every failure path, including an expired license,
                // ends in the trial settings.
                if (!updatedSuccessfully)
                {
                    log.Warn("Using trial license");
                    SetTrialLicense();
                }
            }

            log.Info($"Maximum available users license: {_maxLicensedUsers}");
        }

        private void SetTrialLicense()
        {
            _isTrialLicense = true;
            _maxLicensedUsers = s_numTrialUsers;
            // MaxValue means a trial never expires.
            _licenseExpiration = DateTime.MaxValue;

            // Stop expiration timer
            StopLicenseTimer();

            RaiseEventIfChanged();
        }

        private void SetLicense(int maxUsers, DateTime expireDateTime)
        {
            _isTrialLicense = false;
            _maxLicensedUsers = maxUsers;
            _licenseExpiration = expireDateTime;

            // Each call creates a timer that fires at once and then every 24 hours.
            StartLicenseTimer();

            RaiseEventIfChanged();
        }

        private void RaiseEventIfChanged()
        {
            // '_changeCount' will be increased by License Update event
            // and by starting license expiration timer (indirectly on first usage)
            // We don't want to raise an event during startup since it does not reflect any change
            if (Interlocked.Increment(ref _changeCount) > 1)
            {
                // Fires for every later call, even when the new values equal the old ones.
                LicenseChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Timer
        // Start private methods

        private void StartLicenseTimer()
        {
            TimeSpan timerPeriod = TimeSpan.FromHours(24);
            // A due time of zero runs the first check immediately on a thread-pool thread.
            _timer = new Timer(LicenseExpirationCheck, null, TimeSpan.Zero, timerPeriod);
        }

        private void StopLicenseTimer()
        {
            try
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "StopLicenseTimer error");
            }
        }

        private void LicenseExpirationCheck(object state)
        {
            try
            {
                // A tick that overlaps a check still in progress is skipped rather than run in
                // parallel.
                if (Interlocked.CompareExchange(ref _timerLock, 1, 0) == 1)
                {
                    log.Warn("Previous timer callback is still running");
                    return;
                }

                // TimeSpan.Days truncates: 30 hours left gives Days 1 and the message "1 days",
                // while 20 hours left gives 0, reported as expiring today.
                var timeLeft = _licenseExpiration - DateTime.Now;
                if (timeLeft < TimeSpan.Zero)
                {
                    log.Warn("License expired!");
                    // Switching to trial from inside the callback disposes this same timer, so no
                    // further checks are scheduled.
                    SetTrialLicense();
                }
                else if (timeLeft.Days == 0)
                {
                    log.Warn("License will expire today!");
                }
                else if (timeLeft.Days < 60)
                {
                    // Reached with 1 to 59 whole days left; 60 or more logs nothing.
                    log.Warn($"License will expire in {timeLeft.Days} days");
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "LicenseExpirationCheck error");
            }
            finally
            {
                _timerLock = 0;
            }
        }
        #endregion
        #region User license control

        public bool TakeUserLicense()
        {
            // Increment first, then roll back on overflow: with max 3 and 3 in use the count goes
            // to 4, exceeds 3, and returns to 3 with false.
            if (Interlocked.Increment(ref _currentLicensedUsers) > _maxLicensedUsers)
            {
                Interlocked.Decrement(ref _currentLicensedUsers);
                log.Warn($"No more available license. Max users: {_maxLicensedUsers}");
                return false;
            }

            return true;
        }

        public void ReleaseUserLicense()
        {
            // An unmatched release is undone, so the count stays at 0 instead of going negative
            // and granting an extra slot.
            if (Interlocked.Decrement(ref _currentLicensedUsers) < 0)
            {
                Interlocked.Increment(ref _currentLicensedUsers);
            }
        }

        #endregion
    }
}
