// Stand-in for Poz1.NFCForms (not served here): the NFC reader the platform registers, and the tag it reads.
using System;
using System.Collections.Generic;

namespace Poz1.NFCForms.Abstract
{
    public interface INfcForms
    {
        event EventHandler<NfcFormsTag> NewTag;
    }

    public class NdefRecord
    {
        public byte[] Payload { get; set; }
    }

    public class NfcFormsTag
    {
        public bool IsNdefSupported { get; set; }
        public List<NdefRecord> NdefMessage { get; set; } = new List<NdefRecord>();
    }
}
