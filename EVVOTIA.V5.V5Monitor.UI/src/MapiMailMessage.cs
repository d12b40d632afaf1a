using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// A mail handed to the system's mail program through Simple MAPI (MAPI32.DLL), which shows it
    /// for the user to send.
    /// </summary>
    public class MapiMailMessage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum RecipientType
        {
            To = 1,
            CC = 2,
            BCC = 3
        }

        public MapiMailMessage(string subject, string body)
        {
            Subject = subject;
            Body = body;
            Recipients = new RecipientCollection();
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public RecipientCollection Recipients { get; }

        /// <summary>
        /// Opens the mail in the mail program, from a thread of its own (MAPI wants a
        /// single-threaded apartment), and waits until the program has taken it.
        /// </summary>
        public bool ShowDialog()
        {
            int result = -1;
            var thread = new Thread(() => result = Send());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result == MAPIHelperInterop.SUCCESS_SUCCESS || result == MAPIHelperInterop.MAPI_USER_ABORT;
        }

        private int Send()
        {
            var message = new MAPIHelperInterop.MapiMessage { Subject = Subject, NoteText = Body };
            using (var recipients = Recipients.GetInteropRepresentation())
            {
                message.RecipientCount = Recipients.Count;
                message.Recipients = recipients.Handle;
                int result = MAPIHelperInterop.MAPISendMail(IntPtr.Zero, IntPtr.Zero, message,
                    MAPIHelperInterop.MAPI_LOGON_UI | MAPIHelperInterop.MAPI_DIALOG, 0);
                if (result != MAPIHelperInterop.SUCCESS_SUCCESS && result != MAPIHelperInterop.MAPI_USER_ABORT)
                {
                    Log.ErrorFormat("MAPISendMail failed with {0}", result);
                }
                return result;
            }
        }

        internal static class MAPIHelperInterop
        {
            public const int SUCCESS_SUCCESS = 0;
            public const int MAPI_USER_ABORT = 1;
            public const int MAPI_LOGON_UI = 0x1;
            public const int MAPI_DIALOG = 0x8;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public class MapiMessage
            {
                public int Reserved;
                public string Subject;
                public string NoteText;
                public string MessageType;
                public string DateReceived;
                public string ConversationID;
                public int Flags;
                public IntPtr Originator;
                public int RecipientCount;
                public IntPtr Recipients;
                public int FileCount;
                public IntPtr Files;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public struct MapiRecipDesc
            {
                public int Reserved;
                public int RecipientClass;
                public string Name;
                public string Address;
                public int eIDSize;
                public IntPtr EntryID;
            }

            [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
            public static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);
        }
    }
}
