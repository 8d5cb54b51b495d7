/*
 * Base for user entries built from a LyncUserFileEntry: validates the entry, keeps its SIP URI and
 * exposes its extensions, while subclasses state whether the user is local.
 */
using System;
using TorroVo.Users;

namespace TorroVo.LyncPlatform
{
    internal abstract class LyncUserBase
    {
        public abstract bool IslocalUser { get; }

        protected readonly LyncUserFileEntry _userFileEntry;
        protected readonly string _sipUri;

        public LyncUserFileEntry UserFileEntry => _userFileEntry;
        public string SipUri => _sipUri;
        public string RawExtension => _userFileEntry.RawExtension;
        public string[] AllExtensions => _userFileEntry.AllExtensions;

        public LyncUserBase(LyncUserFileEntry userFileEntry)
        {
            _userFileEntry = userFileEntry ?? throw new ArgumentNullException(nameof(userFileEntry));
            // A null or empty SIP URI is rejected, so subclasses can rely on _sipUri being
            // non-empty.
            if (String.IsNullOrEmpty(userFileEntry.SipUri))
            {
                throw new ArgumentException(nameof(SipUri));
            }

            _sipUri = userFileEntry.SipUri;
        }
    }
}
