/*
 * Holds mail recipients in a typed collection and copies them into one block of unmanaged memory
 * laid out as an array of MAPI recipient descriptors for native mail calls.
 * GetInteropRepresentation builds that block. The caller must Dispose the returned struct once the
 * native call is done, so that the marshalled structures and the block are freed.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.V5Monitor.UI
{
    public class RecipientCollection : System.Collections.CollectionBase
	{
        /// <summary>
        /// The string overloads build a Recipient from their arguments and all end up here.
        /// </summary>
        public void Add(Recipient value)
		{
			List.Add(value);
		}

        public void Add(string address)
		{
			Add(new Recipient(address));
		}

        public void Add(string address, string displayName)
		{
			Add(new Recipient(address, displayName));
		}

        public void Add(string address, MapiMailMessage.RecipientType recipientType)
		{
			Add(new Recipient(address, recipientType));
		}

        public void Add(string address, string displayName, MapiMailMessage.RecipientType recipientType)
		{
			Add(new Recipient(address, displayName, recipientType));
		}

        public Recipient this[int index] 
		{
			get 
			{
				return (Recipient) List[index];
			}
		}

        internal InteropRecipientCollection GetInteropRepresentation() 
		{
			return new InteropRecipientCollection(this);
		}

        internal struct InteropRecipientCollection : IDisposable
        {
            private IntPtr _handle;
            private int    _count;

            /// <summary>
            /// An empty collection allocates nothing and leaves Handle as IntPtr.Zero.
            /// </summary>
            public InteropRecipientCollection(RecipientCollection outer)
            {
                _count = outer.Count;
                if (_count == 0)
                {
                    _handle = IntPtr.Zero;
                    return;
                }
                var iSize = Marshal.SizeOf(typeof(MapiMailMessage.MAPIHelperInterop.MapiRecipDesc));
                // One contiguous allocation of count times the marshalled descriptor size. Each
                // recipient's descriptor is then written at its own offset in turn.
                _handle = Marshal.AllocHGlobal(_count * iSize);
                var current = _handle;
                foreach (Recipient recip in outer) 
                {
                    var r = recip.GetInteropRepresentation();
                    // false, because the freshly allocated memory holds no earlier structure to
                    // release.
                    Marshal.StructureToPtr(r, current, false);
                    current = IntPtr.Add(current, iSize);
                }
            }

            public IntPtr Handle
            {
                get 
                {
                    return _handle; 
                }
            }

            #region IDisposable implementation

            /// <summary>
            /// After the first call the handle is zero, so further calls do nothing.
            /// </summary>
            public void Dispose()
            {
                if (_handle != IntPtr.Zero)
                {
                    var structType = typeof(MapiMailMessage.MAPIHelperInterop.MapiRecipDesc);
                    var iSize = Marshal.SizeOf(structType);
                    var current = _handle;
                    for (var i=0; i < _count; i++) 
                    {
                        // Releases the unmanaged memory that StructureToPtr allocated for each
                        // descriptor's fields before the block itself is freed.
                        Marshal.DestroyStructure(current, structType);
                        current = IntPtr.Add(current, iSize);
                    }
                    Marshal.FreeHGlobal(_handle);
                    _handle = IntPtr.Zero;
                    _count = 0;
                }
            }

            #endregion
        }
	}
}
