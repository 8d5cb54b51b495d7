using System;


namespace TorroVo.Users
{
    /// <summary>
    /// The details of the user change event.
    /// </summary>
    public class UserChangedEventArgs : EventArgs
    {
        private readonly LyncUserFileEntry _fileEntry;

        /// <summary>
        /// The file entry that triggered the event.
        /// </summary>
        public LyncUserFileEntry FileEntry
        {
            get { return _fileEntry; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public UserChangedEventArgs(LyncUserFileEntry fileEntry)
        {
            _fileEntry = fileEntry ?? throw new ArgumentNullException(nameof(fileEntry));
        }
    }
}
