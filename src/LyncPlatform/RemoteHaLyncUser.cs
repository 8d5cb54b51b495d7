/*
 * Stands for a listed user whose HA entry belongs to another server. It holds no endpoint and no
 * licence, only the HA entry, whose extra data names the owning server's proxy address to redirect
 * calls to.
 */
using TorroVo.Users;

namespace TorroVo.LyncPlatform
{
    internal class RemoteHaLyncUser : LyncUserBase
    {
        private readonly HA.HaEntry _haEntry;

        public HA.HaEntry HaEntry
        {
            get { return _haEntry; }
        }

        public override bool IslocalUser
        {
            get { return false; }
        }

        public RemoteHaLyncUser(LyncUserFileEntry userFileEntry, HA.HaEntry haEntry) : base(userFileEntry)
        {
            if (haEntry == null) throw new System.ArgumentNullException("haEntry");
            _haEntry = haEntry;
        }

        public string GetUserOwnerRedirectUri()
        {
            // The value is the proxy endpoint URI that the owning server published under
            // HaProxyAddressPropName in its HA alive data.
            return (string)_haEntry.ExtraData[LyncPlatform.HaProxyAddressPropName];
        }
    }
}
