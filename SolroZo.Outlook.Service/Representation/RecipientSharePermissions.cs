/*
 * Holds one recipient's delete and upload permission flags and raises PropertyChanged whenever
 * either flag is assigned, so bound views can refresh; the recipient address is fixed at
 * construction.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolroZo.Outlook.Service.Representation
{
    public class RecipientSharePermissions : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both permissions start granted, so callers must set them false to restrict the
        /// recipient.
        /// </summary>
        public RecipientSharePermissions(string email)
        {
            _canDelete = true;
            _canUpload = true;

            Recipient = email;
        }

        public string Recipient { get; private set; }

        private bool _canDelete;
        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                // The event fires on every assignment, even when the value is unchanged.
                _canDelete = value;
                NotifyPropertyChanged();
            }
        }

        private bool _canUpload;
        public bool CanUpload
        {
            get { return _canUpload; }
            set
            {
                _canUpload = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills the name with the calling property's name, for example
        /// "CanUpload".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            // Copying the event to a local keeps a subscriber that leaves between the null check
            // and the call from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
