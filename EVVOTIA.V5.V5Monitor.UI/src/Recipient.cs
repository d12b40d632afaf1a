using System.Runtime.InteropServices;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// An address of a mail sent through MAPI, with the name shown for it and its kind (To, Cc or
    /// Bcc).
    /// </summary>
    public class Recipient
    {
        public string Address;
        public string DisplayName;
        public MapiMailMessage.RecipientType RecipientType = MapiMailMessage.RecipientType.To;

        public Recipient(string address)
        {
            Address = address;
        }

        public Recipient(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public Recipient(string address, MapiMailMessage.RecipientType recipientType)
        {
            Address = address;
            RecipientType = recipientType;
        }

        public Recipient(string address, string displayName, MapiMailMessage.RecipientType recipientType)
        {
            Address = address;
            DisplayName = displayName;
            RecipientType = recipientType;
        }

        /// <summary>
        /// MAPI names the recipient by its display name, the address when it has none, and takes
        /// the address with the "SMTP:" prefix.
        /// </summary>
        internal MapiMailMessage.MAPIHelperInterop.MapiRecipDesc GetInteropRepresentation()
        {
            var interop = new MapiMailMessage.MAPIHelperInterop.MapiRecipDesc();
            interop.Name = DisplayName ?? Address;
            interop.Address = "SMTP:" + Address;
            interop.RecipientClass = (int)RecipientType;
            return interop;
        }
    }
}
