/*
 * Splits an entry ID byte array into fixed-size header fields followed by two zero-terminated
 * ASCII strings, and exposes the strings as a server short name and a mailbox DN. The constructor
 * allocates every field at its fixed size and parses at once, so the getters return results
 * straight after construction. Input shorter than a field leaves the rest of that field zeroed,
 * and the strings stay empty when the array ends at or before byte 60.
 */
using System.Text;

namespace EWSReplicator
{
    class StoreObjectEntryID
    {
        /// <summary>
        /// Set from ParseData, which returns true for any input.
        /// </summary>
        private bool bValid;

        private byte[] flags;
        private byte[] ProviderUID;
        private byte version;
        private byte flag;
        private byte[] DLLFileName;
        private byte[] WrappedFlags;
        private byte[] WrappedProviderUID;
        private byte[] WrappedType;
        private string ServerShortname;
        private string MailboxDN;

        /// <summary>
        /// Fields are sized before parsing because ParseData writes into them by index; e.g. a
        /// 30-byte array fills the bytes up to DLLFileName and leaves the wrapped fields zero.
        /// </summary>
        public StoreObjectEntryID(byte[] data)
        {
            bValid = false;
            flags = new byte[4];
            ProviderUID = new byte[16];
            version = 0;
            flag = 0;
            DLLFileName = new byte[14];
            WrappedFlags = new byte[4];
            WrappedProviderUID = new byte[16];
            WrappedType = new byte[4];
            ServerShortname = "";
            MailboxDN = "";

            bValid = ParseData(data);
        }

        public string GetServerShortname() {
            return ServerShortname;
        }

        public string GetMailboxDN()
        {
            return MailboxDN;
        }

        /// <summary>
        /// Byte layout, by index: 0-3 flags, 4-19 ProviderUID, 20 version, 21 flag, 22-35
        /// DLLFileName, 36-39 WrappedFlags, 40-55 WrappedProviderUID, 56-59 WrappedType, and from
        /// 60 onward the two strings.
        /// </summary>
        private bool ParseData(byte[] data)
        {
            bool bEOF = false;
            for (int i = 0; i < data.Length; i++)
            {
                if (i < 4)
                {
                    flags[i] = data[i];
                }
                else
                    if (i < 20)
                    {
                        ProviderUID[i - 4] = data[i];
                    }
                    else
                        if (i < 21)
                        {
                            version = data[i];
                        }
                        else
                            if (i < 22)
                            {
                                flag = data[i];
                            }
                            else
                                if (i < 36)
                                {
                                    DLLFileName[i - 22] = data[i];
                                }
                                else
                                    if (i < 40)
                                    {
                                        WrappedFlags[i - 36] = data[i];
                                    }
                                    else
                                        if (i < 56)
                                        {
                                            WrappedProviderUID[i - 40] = data[i];
                                        }
                                        else
                                            if (i < 60)
                                            {
                                                WrappedType[i - 56] = data[i];
                                            }
                                                else
                                                    if (!bEOF)
                                                    {
                                                        // Bytes from index 60 up to the first zero make up
                                                        // ServerShortname, and that zero switches to
                                                        // MailboxDN; e.g. 'A','B',0,'C','D',0 from index 60
                                                        // gives "AB" and "CD".
                                                        if (i >= 60)
                                                        {
                                                            // Decodes one byte at a time with ASCII, so any byte
                                                            // above 127 becomes '?'.
                                                            if (data[i]!=0)
                                                                ServerShortname +=  System.Text.Encoding.ASCII.GetString(data, i, 1);
                                                            else {
                                                                bEOF = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                        if (i >= 60)
                                                        {
                                                            // The second zero ends the parse; without one,
                                                            // MailboxDN runs to the end of the array.
                                                            if (data[i] == 0) {
                                                                break;
                                                            }
                                                            MailboxDN += System.Text.Encoding.ASCII.GetString(data, i, 1);
                                                            
                                                        }
            }


            // Reports success for any input, including an empty array.
            return true;
        }
    }
}
