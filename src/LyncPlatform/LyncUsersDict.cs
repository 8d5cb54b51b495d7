/*
 * Keeps a case-insensitive index of all known users, where each user can be found by its SIP URI
 * or by any of its extensions. The platform and the number translators share it to resolve callers
 * and dialled extensions. Adding a user writes all of that user's keys at once, and reports false
 * instead of throwing when the index rejects a key with ArgumentException.
 */
using System.Collections.Generic;
using System;
using TorroVo.Util;

namespace TorroVo.LyncPlatform
{
    internal class LyncUsersDict
    {
        /// <summary>
        /// Many keys map to one value, so removing a user through any one of its keys also removes
        /// its other keys. OrdinalIgnoreCase makes "SIP:Bob@x" and "sip:bob@x" the same key.
        /// </summary>
        private readonly MultiKeyDictionary<string, LyncUserBase> _multiKeyDict;

        public LyncUsersDict()
        {
            _multiKeyDict = new MultiKeyDictionary<string, LyncUserBase>(StringComparer.OrdinalIgnoreCase);
        }

        public bool TryGetUser(string key, out LyncUserBase lyncUserBase)
        {
            return _multiKeyDict.TryGetValue(key, out lyncUserBase);
        }

        public bool TryRemoveUser(string key, out LyncUserBase lyncUserBase)
        {
            return _multiKeyDict.TryRemove(key, out lyncUserBase);
        }

        public bool TryAddUser(LyncUserBase lyncUserBase)
        {
            try
            {
                // With extensions {"1234","5678"} the keys are "1234", "5678" and the SIP URI.
                // With no extensions, the SIP URI is the only key.
                if (lyncUserBase.UserFileEntry.AllExtensions.Length > 0)
                {
                    List<string> l = new List<string>(lyncUserBase.UserFileEntry.AllExtensions);
                    l.Add(lyncUserBase.SipUri);
                    return _multiKeyDict.TryAddValue(l, lyncUserBase);
                }
                else
                {
                    return _multiKeyDict.TryAddValue(lyncUserBase.SipUri, lyncUserBase);
                }
            }
            catch (ArgumentException)
            {
                // Key already exists
                return false;
            }
        }

        public LyncUserBase[] GetAllUsers()
        {
            return _multiKeyDict.GetAllValues();
        }
    }
}
