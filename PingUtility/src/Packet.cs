/*
 * Builds and parses serial radio frames in three formats: binary API frames with a one-byte
 * additive checksum, binary frames that carry source and destination addresses with a two-byte
 * CRC, and ASCII-hex instrument messages with a four-digit sum. The TX classes build a complete
 * frame from addresses and payload bytes each time one is requested. The decoders are
 * byte-at-a-time state machines that keep partial-frame state in their fields between StreamInput
 * calls, so a frame may arrive split over several calls. A completed frame is raised through
 * NewPacketEvent as an API_RX or Norvizo_RX object. A rejected frame raises PacketErrorEvent and
 * returns the decoder to waiting for a start byte. Both events are invoked directly, so each needs
 * a handler attached before any input is fed.
 */
using System;
using System.Text;

namespace Ping_Utility
{
    /// <summary>
    /// Serves only as an enclosing type; all building and parsing lives in the nested classes, and
    /// an instance holds no state of its own.
    /// </summary>
    public class Packet
    {
        #region Packet Constructor
        public Packet()
        {
        }
        #endregion

        #region API_TX
        /// <summary>
        /// Holds one outgoing message's addresses, frame ID, acknowledge option and payload, and
        /// builds a frame in either binary layout from them each time API or QuarozaAPI is read, so
        /// property changes show up in the next build.
        /// </summary>
        public class API_TX
        {
            #region API_TX Properties
            private UInt16 _DA;
            public UInt16 Destination_address
            {
                get { return _DA; }
                set { _DA = value; }
            }

            /// <summary>
            /// Renders the destination as three base-40 digits looked up in ALLs: the 1600s digit,
            /// the 40s digit, then the units digit. For 12345: 12345 / 1600 = 7 gives '7', 1145 /
            /// 40 = 28 gives 'S', 12345 % 40 = 25 gives 'P', so "7SP". An index outside ALLs is
            /// caught and yields "???".
            /// </summary>
            public string DestinationID
            {
                get
                {
                    try
                    {
                        string ALLs = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^  ";
                        string s = ALLs[_DA / 1600].ToString();
                        s += ALLs[(_DA % 1600) / 40];
                        s += ALLs[(_DA % 40)];
                        return s;
                    }
                    catch
                    {
                        return "???";
                    }
                }
            }

            private UInt16 _SA;
            public UInt16 Source_address
            {
                get { return _SA; }
                set { _SA = value; }
            }

            private Byte _FrameID;
            public Byte Frame_ID
            {
                get { return _FrameID; }
                set { _FrameID = value; }
            }

            /// <summary>
            /// Disable_ACK is kept by the parameterless constructor and set explicitly by the
            /// shorter constructors; the value is written as the option byte of the API layout
            /// only, since QuarozaAPI does not use it.
            /// </summary>
            private Option _Option = Option.Disable_ACK;
            public Option Options
            {
                get { return _Option; }
                set { _Option = value; }
            }

            private Byte[] _data;
            public Byte[] Data
            {
                get { return _data; }
                set { _data = value; }
            }

            /// <summary>
            /// Builds a new array on every read; returns null while Data is null.
            /// </summary>
            public Byte[] API
            {
                get
                {
                    return _API();
                }
            }

            /// <summary>
            /// Builds the address-carrying layout with a CRC on every read; both Source_address and
            /// Destination_address are written, while Frame_ID and Options are ignored. Returns
            /// null while Data is null.
            /// </summary>
            public Byte[] QuarozaAPI
            {
                get
                {
                    return _QuarozaAPI();
                }
            }

            /// <summary>
            /// Start byte, two length bytes, API ID, frame ID, two destination bytes, option and
            /// checksum make 9 bytes around the payload. Reading it while Data is null throws,
            /// whereas API returns null.
            /// </summary>
            public int APILength
            {
                get
                {
                    return (_data.Length) + 9;
                }
            }

            public int QuarozaAPILength
            {
                get
                {
                    // Same framing as APILength but with a two-byte CRC in place of the one-byte
                    // checksum; this must stay in step with _QuarozaAPI.
                    return (_data.Length) + 10;
                }
            }

            #endregion

            #region API_TX Constructors

            /// <summary>
            /// Leaves every field at its default, so Data must be assigned before API or QuarozaAPI
            /// returns anything but null.
            /// </summary>
            public API_TX()
            {
            }

            /* 0x7E|Length(2)|0x01|FrameID|Dest(2)|Option|data|checksum */
            public API_TX(byte FrameID, UInt16 DestinationAddress, UInt16 SourceAddress, Option AckOption, byte[] data)
            {
                // Stores the caller's array reference, not a copy, so later changes to that array
                // appear in the next frame built.
                _FrameID = FrameID;
                _DA = DestinationAddress;
                _SA = SourceAddress;
                _Option = AckOption;
                _data = data;
            }

            public API_TX(byte FrameID, UInt16 DestinationAddress, UInt16 SourceAddress, Option AckOption, string data)
            {
                _FrameID = FrameID;
                _DA = DestinationAddress;
                _SA = SourceAddress;
                _Option = AckOption;
                // The payload bytes are whatever Encoding.Default produces for the text, so they
                // depend on the platform's default encoding.
                _data = System.Text.Encoding.Default.GetBytes(data);
            }

            public API_TX(UInt16 DestinationAddress, UInt16 SourceAddress, byte[] data)
            {
                // Frame ID 0 and Disable_ACK are fixed for this overload and the two int overloads
                // below.
                _FrameID = 0x00;
                _DA = DestinationAddress;
                _SA = SourceAddress;
                _Option = Option.Disable_ACK;
                _data = data;
            }

            public API_TX(int DestinationAddress, int SourceAddress, byte[] data)
            {
                _FrameID = 0x00;
                // The casts keep only the low 16 bits in the default unchecked context; for
                // example 70000 becomes 4464.
                _DA = (UInt16)DestinationAddress;
                _SA = (UInt16)SourceAddress;
                _Option = Option.Disable_ACK;
                _data = data;
            }

            public API_TX(int DestinationAddress, int SourceAddress, string data)
            {
                _FrameID = 0x00;
                _DA = (UInt16)DestinationAddress;
                _SA = (UInt16)SourceAddress;
                _Option = Option.Disable_ACK;
                _data = System.Text.Encoding.Default.GetBytes(data);
            }

            #endregion

            #region API_TX methods
            /// <summary>
            /// Lays out 0x7E, the length high then low, API ID 0x01, frame ID, destination high
            /// then low, option, payload and checksum; Source_address has no place in this layout.
            /// The checksum adds every byte from the API ID through the payload in a byte that
            /// wraps at 256 and subtracts the result from 0xFF, so those bytes plus the checksum
            /// total 0xFF modulo 256. Example: 0x01, 0x00, 0x00, 0x05, 0x01 and data 0x41 sum to
            /// 0x48, giving checksum 0xB7.
            /// </summary>
            private Byte[] _API()
            {
                Byte _checksum = 0;
                if (_data == null) return null;
                Byte[] _packet = new byte[_data.Length + 9];
                // Counts the API ID, frame ID, two destination bytes and the option byte, that is,
                // everything between the length field and the checksum apart from the payload.
                int Length = Data.Length + 5;
                _packet[0] = 0x7E;
                _packet[1] = (byte)(Length >> 8);
                _packet[2] = (byte)(Length & 0xFF);
                _packet[3] = 0x1;
                _packet[4] = _FrameID;
                _packet[5] = (byte)(_DA >> 8);
                _packet[6] = (byte)(_DA & 0xFF);
                _packet[7] = (byte)_Option;
                // Compound assignment on a byte converts back to byte, so the running sum wraps
                // modulo 256 without an explicit cast.
                for (int i = 3; i < 8; i++) _checksum += _packet[i];
                for (int i = 0; i < _data.Length; i++)
                {
                    _packet[i + 8] = _data[i];
                    _checksum += _data[i];
                }
                _checksum = (byte)(0xff - _checksum);
                _packet[_data.Length + 8] = _checksum;
                return _packet;
            }

            /// <summary>
            /// Layout: 0x7E, length high then low, source high then low, destination high then low,
            /// the 0x7F marker, payload, then CRC high then low. Unlike _API, it has no API ID,
            /// frame ID or option byte.
            /// </summary>
            private Byte[] _QuarozaAPI()
            {
                if (_data == null) return null;
                Byte[] _packet = new byte[_data.Length + 10];
                // Counts source, destination and the 0x7F marker (five bytes) plus the data,
                // matching the ByteCount start of 5 in QuarozaDecoder.
                int Length = Data.Length + 5;
                _packet[0] = 0x7E;
                _packet[1] = (byte)(Length >> 8);
                _packet[2] = (byte)(Length & 0xFF);
                _packet[3] = (byte)(_SA >> 8);
                _packet[4] = (byte)(_SA & 0xFF);
                _packet[5] = (byte)(_DA >> 8);
                _packet[6] = (byte)(_DA & 0xFF);
                _packet[7] = 0x7F;
                for (int i = 0; i < _data.Length; i++)
                {
                    _packet[i + 8] = _data[i];
                }

                // Offset 3 and Length are passed, so the range handed to the CRC starts right
                // after the length field. QuarozaDecoder feeds its CRC with the bytes from the same
                // point on.
                Quaroza.CRC _crc = new Quaroza.CRC(0xFFFF);
                UInt16 _checksum = _crc.crctable(_packet, 3, Length);
                // High byte first, matching how QuarozaDecoder rebuilds the value in Checksum1 and
                // Checksum2.
                _packet[_data.Length + 8] = (byte)((_checksum >> 8) & 0xFF);
                _packet[_data.Length + 9] = (byte)(_checksum & 0xFF);

                return _packet;
            }

            #endregion

            #region API_TX enums

            /// <summary>
            /// Set the Ack option in the outgoing packet
            /// </summary>
            public enum Option
            {
                Standard = 0x00,
                Disable_ACK = 0x01,
            }
            #endregion
        }
        #endregion

        #region API_RX
        /// <summary>
        /// Result object shared by APIDecoder and QuarozaDecoder. Which fields mean anything
        /// depends on the constructor: the five-argument form fills the received-message fields,
        /// and the three-argument form fills FrameID and Status for a transmit-status reply and
        /// leaves RFdata null.
        /// </summary>
        public class API_RX
        {
            #region API_RX Constructor

            public API_RX(PacketType _id, int _sa, int _rssi, int _ack, byte[] _rf)
            {
                _ID = _id;
                _SA = _sa;
                _RSSI = _rssi;
                _ACK = (byte)_ack;
                _RFdata = _rf;
            }

            public API_RX(PacketType _id, int FID, int Stat)
            {
                _ID = _id;
                _FrameID = FID;
                _Status = Stat;
            }

            #endregion

            #region API_RX Properties

            /// <summary>
            /// Returns 0 for packets without a payload, such as transmit-status ones, instead of
            /// throwing.
            /// </summary>
            public int Length
            {
                get
                {
                    if (_RFdata == null) return 0;
                    return _RFdata.Length;
                }
            }

            private PacketType _ID;
            public PacketType ID
            {
                get { return _ID; }
                set { _ID = value; }
            }

            private int _SA;
            public int Source_address
            {
                get { return _SA; }
                set { _SA = value; }
            }

            /// <summary>
            /// Uses the same base-40 rendering as API_TX.DestinationID. Because _SA is an int here,
            /// every negative value and every value of 67200 or more indexes outside ALLs and
            /// yields "???".
            /// </summary>
            public string SourceID
            {
                get
                {
                    try
                    {
                        string ALLs = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^  ";
                        string s = ALLs[_SA / 1600].ToString();
                        s += ALLs[(_SA % 1600) / 40];
                        s += ALLs[(_SA % 40)];
                        return s;
                    }
                    catch
                    {
                        return "???";
                    }
                }
            }

            /// <summary>
            /// -110 is also the value every decoder resets its RSSI to between frames.
            /// </summary>
            private int _RSSI = -110;
            public int RSSI
            {
                get { return _RSSI; }
                set { _RSSI = value; }
            }

            private byte _ACK;
            public byte ACK
            {
                get { return _ACK; }
                set { _ACK = value; }
            }

            private byte[] _RFdata;
            public byte[] RFdata
            {
                get { return _RFdata; }
                set { _RFdata = value; }
            }

            /// <summary>
            /// RFdata must be non-null; Encoding.GetString throws ArgumentNullException for a null
            /// array, which is what a transmit-status packet holds.
            /// </summary>
            public string RFdataToString
            {
                get
                {
                    return System.Text.Encoding.Default.GetString(_RFdata);
                }
            }

            private int _FrameID;
            public int FrameID
            {
                get { return _FrameID; }
                set { _FrameID = value; }
            }

            private int _Status;
            public int Status
            {
                get { return _Status; }
                set { _Status = value; }
            }

            #endregion

            #region API_RX Enums
            /// <summary>
            /// Tells a receiver which constructor built the packet: Standard carries
            /// Source_address, RSSI, ACK and RFdata, and TXStatus carries FrameID and Status.
            /// </summary>
            public enum PacketType
            {
                Standard = 0x00,
                TXStatus = 0x01,
            };

            #endregion
        }
        #endregion

        #region API_Decoder
        /// <summary>
        /// Parses the binary API format one byte at a time. After 0x7E and a two-byte length it
        /// branches on the API ID: 0x81 leads through source, RSSI, option, payload and checksum,
        /// and 0x89 leads through frame ID, status and checksum.
        /// </summary>
        public class APIDecoder
        {
            #region API_Decoder Events
            public delegate void NewPacketHandler(API_RX NewPacket);
            public event NewPacketHandler NewPacketEvent;
            public event PacketErrorHandler PacketErrorEvent;

            public delegate void PacketErrorHandler(APIDecoder.PacketError Error);
            public enum PacketError
            {
                ByteLength,
                ID,
                Checksum,
            }

            #endregion

            #region API_Decoder Attributes
            /// <summary>
            /// Each value names the byte expected next. PacketState starts at Delimiter because
            /// that is the enum's zero value.
            /// </summary>
            private enum ReceiveState
            {
                Delimiter,
                LengthMSB,
                LengthLSB,
                ID,
                SourceMSB,
                SourceLSB,
                RSSI,
                ACK,
                Receive,
                Checksum,
                FrameID, StatusACK, StatusChecksum

            };

            private ReceiveState PacketState;
            private int Length;
            /// <summary>
            /// Running sum seeded with the API ID; only its low byte is compared, after the
            /// received checksum byte has been added.
            /// </summary>
            private int Checksum;
            private int API_Identifier;
            private int Source_Address;
            private int RSSI = -110;
            private int Options;
            private int ByteCount;
            private int FrameID;
            private int TXstatus;
            private System.IO.MemoryStream RF_Data;
            /// <summary>
            /// Upper bound on the 16-bit length field; a larger length is rejected at LengthLSB
            /// before any payload is buffered.
            /// </summary>
            private int MaxLength = 1024;
            #endregion

            #region API_Decoder Properties
            public int MaxApiLength
            {
                get
                {
                    return MaxLength;
                }
                set
                {
                    MaxLength = value;
                }
            }
            #endregion

            #region API_Decoder Methods
            /// <summary>
            /// Converts the string with Encoding.Default and parses each resulting byte, so byte
            /// values come through as intended only if the caller built the string with that same
            /// encoding. Parser state carries over between calls.
            /// </summary>
            public void StreamInput(String SerialStream)
            {
                byte[] ByteStream = System.Text.Encoding.Default.GetBytes(SerialStream);
                for (int i = 0; i < ByteStream.Length; i++)
                {
                    Parser(ByteStream[i]);
                }
            }

            private void Parser(byte CurrentByte)
            {
                // Each case consumes exactly one byte and sets the next state; every success and
                // error path ends in Reset, which returns to Delimiter.
                switch (this.PacketState)
                {
                    case ReceiveState.Delimiter:
                        // Bytes before a 0x7E are dropped without an error event, which lets the
                        // parser resynchronise after noise.
                        if (CurrentByte == 0x7E)
                            this.PacketState = ReceiveState.LengthMSB;
                        break;

                    #region Standard Message
                    case ReceiveState.LengthMSB:
                        this.Length = CurrentByte;
                        this.PacketState = ReceiveState.LengthLSB;
                        break;

                    case ReceiveState.LengthLSB:
                        this.Length <<= 8;
                        this.Length += CurrentByte;
                        // Example: length bytes 0x04 and 0x10 give 0x0410 = 1040, above the
                        // default 1024, so the frame is rejected with ByteLength.
                        if (this.Length > MaxLength)
                        {
                            PacketErrorEvent(PacketError.ByteLength);
                            Reset();
                            break;
                        }
                        this.PacketState = ReceiveState.ID;
                        break;

                    case ReceiveState.ID:
                        // The API ID is both the first checksummed byte and the seed of Checksum;
                        // any ID other than 0x89 or 0x81 rejects the frame with ID.
                        this.API_Identifier = this.Checksum = CurrentByte;
                        if (this.API_Identifier == 0x89) //fram acknowledgment
                        {
                            this.PacketState = ReceiveState.FrameID;
                            break;
                        }
                        else if (this.API_Identifier == 0x81) //standard message
                        {
                            this.PacketState = ReceiveState.SourceMSB;
                            break;
                        }
                        PacketErrorEvent(PacketError.ID);
                        Reset();
                        break;

                    case ReceiveState.SourceMSB:
                        this.Source_Address = CurrentByte;
                        this.PacketState = ReceiveState.SourceLSB;
                        this.Checksum += CurrentByte;
                        break;

                    case ReceiveState.SourceLSB:
                        this.Source_Address <<= 8;
                        this.Source_Address += CurrentByte;
                        this.PacketState = ReceiveState.RSSI;
                        this.Checksum += CurrentByte;
                        break;

                    case ReceiveState.RSSI:
                        // The raw byte is stored negated, so 0x50 (80) becomes -80.
                        this.RSSI = -(int)CurrentByte;
                        this.PacketState = ReceiveState.ACK;
                        this.Checksum += CurrentByte;
                        break;

                    case ReceiveState.ACK:
                        this.Options = CurrentByte;
                        this.PacketState = ReceiveState.Receive;
                        this.Checksum += CurrentByte;
                        // A new buffer per frame; Reset disposes it only after the finished packet
                        // has copied its contents out.
                        this.RF_Data = new System.IO.MemoryStream();
                        // The ID, source (2), RSSI and option bytes already make up 5 of the
                        // Length bytes, so the count starts there and Receive stops when the data
                        // completes Length. A frame with no data goes straight to its checksum.
                        this.ByteCount = 5;
                        if (this.ByteCount >= this.Length)
                            this.PacketState = ReceiveState.Checksum;
                        break;

                    case ReceiveState.Receive:
                        this.ByteCount++;
                        this.RF_Data.WriteByte(CurrentByte);
                        this.Checksum += CurrentByte;
                        // Equality is always reached: the ACK state already diverts lengths of 5
                        // or less, and ByteCount then rises by one per byte from 5. Example:
                        // Length 8 takes three payload bytes, ByteCount 6, 7 and 8, and the next
                        // byte is the checksum.
                        if (this.ByteCount == this.Length)
                            this.PacketState = ReceiveState.Checksum;
                        break;


                    // A frame built the way API_TX._API builds one sums to 0xFF here. Example: ID
                    // 0x81, source 0x0005, RSSI 0x50, option 0x00 and data 0x41 sum to 0x117, low
                    // byte 0x17, so the sender's checksum 0xE8 makes 0x17 + 0xE8 = 0xFF.
                    case ReceiveState.Checksum:
                        this.Checksum += CurrentByte;
                        this.Checksum &= 0xFF;
                        if (this.Checksum == 0xFF)
                        {
                            // The payload is copied with ToArray before Reset runs, because Reset
                            // sets RF_Data to null.
                            API_RX NewPacket = new API_RX(API_RX.PacketType.Standard, this.Source_Address, this.RSSI, this.Options, this.RF_Data.ToArray());
                            NewPacketEvent(NewPacket);
                            Reset();
                            break;
                        }
                        PacketErrorEvent(PacketError.Checksum);
                        Reset();
                        break;
                    #endregion

                    #region TX_Status
                    // The transmit-status branch reads exactly a frame ID, a status and a
                    // checksum, and does not compare them with Length.
                    case ReceiveState.FrameID:
                        this.FrameID = CurrentByte;
                        this.PacketState = ReceiveState.StatusACK;
                        this.Checksum += CurrentByte;
                        break;

                    case ReceiveState.StatusACK:
                        this.TXstatus = CurrentByte;
                        this.PacketState = ReceiveState.StatusChecksum;
                        this.Checksum += CurrentByte;
                        break;

                    // Same rule as the standard checksum: API ID + frame ID + status + checksum
                    // must have low byte 0xFF.
                    case ReceiveState.StatusChecksum:
                        this.Checksum += CurrentByte;
                        this.Checksum &= 0xFF;
                        if (this.Checksum == 0xFF)
                        {
                            API_RX NewPacket = new API_RX(API_RX.PacketType.TXStatus, this.FrameID, this.TXstatus);
                            NewPacketEvent(NewPacket);
                            Reset();
                            break;
                        }
                        PacketErrorEvent(PacketError.Checksum);
                        Reset();
                        break;
                    #endregion
                }
            }

            /// <summary>
            /// Returns every per-frame field to its starting value so the next 0x7E begins a clean
            /// frame; MaxLength and event handlers are kept.
            /// </summary>
            private void Reset()
            {
                Length = 0;
                Checksum = 0;
                API_Identifier = 0;
                PacketState = ReceiveState.Delimiter;
                Source_Address = 0;
                RSSI = -110;
                Options = 0;
                ByteCount = 0;
                if (RF_Data != null)
                    RF_Data.Dispose();
                RF_Data = null;
                FrameID = 0;
                TXstatus = 0;
            }
            #endregion
        }
        #endregion

        #region QuarozaDecoder
        /// <summary>
        /// Parses the CRC-protected layout that API_TX.QuarozaAPI builds: 0x7E, length, source,
        /// destination, 0x7F marker, payload and a two-byte CRC. A frame whose CRC matches is
        /// passed on only if its destination is 0xFF00 or equals RXFilter; any other frame with a
        /// matching CRC is dropped without an event.
        /// </summary>
        public class QuarozaDecoder
        {
            #region QuarozaDecoder Events
            public delegate void NewPacketHandler(API_RX NewPacket);
            /// <summary>
            /// Event handler when a new packet has been received
            /// </summary>
            public event NewPacketHandler NewPacketEvent;

            /// <summary>
            /// packet error codes
            /// </summary>
            public enum PacketError
            {
                /// <summary>
                /// byte length of packet received surpasses MaxApiLength
                /// </summary>
                ByteLength,

                /// <summary>
                /// second delimiter is not in place
                /// </summary>
                EndDelimiter,

                /// <summary>
                /// checksum not equal
                /// </summary>
                Checksum,
            }

            /// <summary>
            /// packet error event handler
            /// </summary>
            /// <param name="Error"></param>
            public delegate void PacketErrorHandler(QuarozaDecoder.PacketError Error);
            /// <summary>
            /// encounters a packet error
            /// </summary>
            public event PacketErrorHandler PacketErrorEvent;

            #endregion

            #region QuarozaDecoder Attributes
            private enum ReceiveState
            {
                Delimiter,
                LengthMSB,
                LengthLSB,
                SourceMSB,
                SourceLSB,
                DT_MSB,
                DT_LSB,
                SubDelimiter,
                Receive,
                Checksum1,
                Checksum2
            };

            /// <summary>
            /// One CRC object serves every frame: NewStream restarts it once the length is
            /// accepted, and each byte from the source address through the last payload byte is
            /// written into it.
            /// </summary>
            private Quaroza.CRC MyCrc = new Quaroza.CRC(0xFFFF);
            private ReceiveState PacketState;
            private int Length;
            private int Source_Address;
            private int Destination_Address;
            /// <summary>
            /// No state assigns RSSI or Options, so every packet from this decoder carries -110 and
            /// 0 for them.
            /// </summary>
            private int RSSI = -110;
            private int Options;
            private int ByteCount;
            private ulong Checksum;
            private System.IO.MemoryStream RF_Data;
            private int MaxLength = 1024;
            /// <summary>
            /// The address accepted alongside 0xFF00; with the default 0xFF00, only frames sent to
            /// 0xFF00 pass.
            /// </summary>
            private int Filter = 0xFF00;
            #endregion

            #region QuarozaDecoder Properties
            public int RXFilter
            {
                set
                {
                    Filter = value;
                }
                get
                {
                    return Filter;
                }
            }
            public int MaxApiLength
            {
                get
                {
                    return MaxLength;
                }
                set
                {
                    MaxLength = value;
                }
            }
            #endregion

            #region QuarozaDecoder Methods
            /// <summary>
            /// Uses the same Encoding.Default conversion, and keeps state between calls in the same
            /// way, as APIDecoder.StreamInput.
            /// </summary>
            public void StreamInput(String SerialStream)
            {
                byte[] ByteStream = System.Text.Encoding.Default.GetBytes(SerialStream);
                for (int i = 0; i < ByteStream.Length; i++)
                {
                    Parser(ByteStream[i]);
                }
            }

            private void Parser(byte CurrentByte)
            {
                switch (this.PacketState)
                {
                    case ReceiveState.Delimiter:
                        if (CurrentByte == 0x7E)
                            this.PacketState = ReceiveState.LengthMSB;
                        break;

                    case ReceiveState.LengthMSB:
                        Length = CurrentByte;
                        PacketState = ReceiveState.LengthLSB;
                        break;

                    case ReceiveState.LengthLSB:
                        Length <<= 8;
                        Length += CurrentByte;
                        // Checked before the CRC is restarted, so an oversize frame never touches
                        // MyCrc.
                        if (Length > MaxLength)
                        {
                            PacketErrorEvent(PacketError.ByteLength);
                            Reset();
                            break;
                        }
                        MyCrc.NewStream(); // Starts the Checksum over the New Stream
                        PacketState = ReceiveState.SourceMSB;
                        break;

                    case ReceiveState.SourceMSB:
                        Source_Address = CurrentByte;
                        PacketState = ReceiveState.SourceLSB;
                        MyCrc.WriteStream(CurrentByte);
                        break;

                    case ReceiveState.SourceLSB:
                        Source_Address <<= 8;
                        Source_Address += CurrentByte;
                        PacketState = ReceiveState.DT_MSB;
                        MyCrc.WriteStream(CurrentByte);
                        break;

                    case ReceiveState.DT_MSB:
                        Destination_Address = CurrentByte;
                        PacketState = ReceiveState.DT_LSB;
                        MyCrc.WriteStream(CurrentByte);
                        break;

                    case ReceiveState.DT_LSB:
                        Destination_Address <<= 8;
                        Destination_Address += CurrentByte;
                        PacketState = ReceiveState.SubDelimiter;
                        MyCrc.WriteStream(CurrentByte);
                        break;


                    case ReceiveState.SubDelimiter:
                        // Any byte other than 0x7F here rejects the frame with EndDelimiter; the
                        // marker itself is included in the CRC.
                        if (CurrentByte == 0x7F)
                        {
                            MyCrc.WriteStream(CurrentByte);
                            // Source (2), destination (2) and the marker already make up 5 of the
                            // Length bytes. A frame with no data goes straight to its CRC.
                            ByteCount = 5;
                            RF_Data = new System.IO.MemoryStream();
                            PacketState = ReceiveState.Receive;
                            if (ByteCount >= Length)
                                PacketState = ReceiveState.Checksum1;
                            break;
                        }
                        PacketErrorEvent(PacketError.EndDelimiter);
                        Reset();
                        break;

                    case ReceiveState.Receive:
                        ByteCount++;
                        RF_Data.WriteByte(CurrentByte);
                        MyCrc.WriteStream(CurrentByte);
                        // Example: Length 7 takes two payload bytes, ByteCount 6 then 7, before
                        // the CRC bytes are read.
                        if (ByteCount >= Length)
                            PacketState = ReceiveState.Checksum1;
                        break;


                    case ReceiveState.Checksum1:
                        // The CRC arrives high byte first; Checksum2 adds the low byte and
                        // compares the 16-bit result with MyCrc.CRCstream().
                        Checksum = ((ulong)CurrentByte) << 8;
                        PacketState = ReceiveState.Checksum2;
                        break;

                    case ReceiveState.Checksum2:
                        Checksum += (ulong)CurrentByte;
                        if (MyCrc.CRCstream() == Checksum)
                        {
                            // The address test runs only after the CRC has matched; a frame for
                            // another address is not an error and is simply discarded by the Reset
                            // below.
                            if ((Destination_Address == 0xFF00) || (Destination_Address == Filter))
                            {
                                Ping_Utility.Packet.API_RX NewPacket = new Ping_Utility.Packet.API_RX(API_RX.PacketType.Standard, this.Source_Address, this.RSSI, this.Options, this.RF_Data.ToArray());
                                NewPacketEvent(NewPacket);
                            }
                            Reset();
                            break;
                        }
                        PacketErrorEvent(PacketError.Checksum);
                        Reset();
                        break;
                }
            }

            /// <summary>
            /// Destination_Address is not cleared; the next frame's DT states overwrite it before
            /// it is read again.
            /// </summary>
            private void Reset()
            {
                Length = 0;
                Checksum = 0;
                PacketState = ReceiveState.Delimiter;
                Source_Address = 0;
                RSSI = -110;
                Options = 0;
                ByteCount = 0;
                if (RF_Data != null)
                    RF_Data.Dispose();
                RF_Data = null;
            }
            #endregion
        }
        #endregion

        #region Norvizo_TX
        /// <summary>
        /// Builds an outgoing ASCII message: 'M', then destination, payload length, each payload
        /// byte and the sum of those values, every number in uppercase hex. The text is rebuilt on
        /// each read of NorvizoToString or NorvizoToArray; Source is stored but not written into
        /// it.
        /// </summary>
        public class Norvizo_TX
        {
            #region Norvizo_TX Properties
            private int _DA;
            public int Destination_address
            {
                get { return _DA; }
                set { _DA = value; }
            }

            private byte[] _data;
            public byte[] Data
            {
                get { return _data; }
                set { _data = value; }
            }

            public string NorvizoToString
            {
                get
                {
                    return this._Norvizo();
                }
            }

            public byte[] NorvizoToArray
            {
                get
                {
                    // ASCII is enough because the text holds only 'M' and hex digits.
                    System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                    return ascii.GetBytes(this._Norvizo());
                }
            }

            private int _Source;
            public int Source
            {
                set
                {
                    _Source = value;
                }
                get
                {
                    return _Source;
                }
            }
            #endregion
            #region Norvizo_TX Constructors
            public Norvizo_TX()
            {
            }

            public Norvizo_TX(int DestinationAddress, byte[] data, int source)
            {
                _DA = DestinationAddress;
                _data = data;
                _Source = source;
            }

            public Norvizo_TX(int DestinationAddress, byte data, int source)
            {
                _DA = DestinationAddress;
                _data = new byte[] { data };
                _Source = source;
            }
            #endregion

            #region Norvizo_TX Methods
            /// <summary>
            /// Example: destination 5 and data {0x10, 0x20} give "M", "05", "02", "10", "20" and
            /// the sum 5 + 2 + 16 + 32 = 55 = 0x37 as "0037", so "M050210200037". X2 and X4 set
            /// minimum widths, so a value above 0xFF, or a sum above 0xFFFF, widens its field. Data
            /// must be non-null.
            /// </summary>
            private string _Norvizo()
            {
                string Norvizo = "M";
                int Checksum = 0;
                //add instrument
                Norvizo += this._DA.ToString("X2");
                Checksum += this._DA;
                //add length
                Norvizo += this._data.Length.ToString("X2");
                Checksum += this._data.Length;
                //add message
                for (int i = 0; i < this._data.Length; i++)
                {
                    Norvizo += this._data[i].ToString("X2");
                    Checksum += this._data[i];
                }
                //add checksum
                Norvizo += Checksum.ToString("X4");
                return Norvizo;
            }
            #endregion
        }
        #endregion

        #region Norvizo_RX
        /// <summary>
        /// Value object that NorvizoDecoder fills for each message it verifies; RSSI and
        /// InstrumentAddress can be set only through the four-argument constructor.
        /// </summary>
        public class Norvizo_RX
        {
            #region Norvizo_RX Properties
            /// <summary>
            /// Messages Types
            /// </summary>
            public enum PacketType : int
            {
                #region Instruments to Data-SIx
                /// <summary>
                /// Each value is a message-type byte as received; NorvizoDecoder.Validate accepts
                /// every member except Null.
                /// </summary>
                Extended_Data_Report = 0x90,
                Super_Extended_Data_Report = 0x91,
                Full_Data_Report = 0x81,
                Relay_Configuration = 0x83,
                Dissolved_Oxygen_Report = 0x87,
                Temperature_Report = 0x88,
                Trend_Report = 0x89,
                Program_Parameter_Report = 0x85,
                #endregion

                #region Acks/Nack
                Acknowledge = 0xF0,
                Negative_Acknowledge = 0xFF,
                #endregion

                #region Other
                Null = 0x00
                #endregion
            }

            private PacketType pt;

            public PacketType Message_Type
            {
                get { return pt; }
                set { pt = value; }
            }

            private int rssi = -110;
            public int RSSI
            {
                get { return rssi; }
            }

            private int instrumentaddress;
            public int InstrumentAddress
            {
                get { return instrumentaddress; }
            }

            private byte[] data;
            public byte[] Data
            {
                get { return data; }
                set { data = value; }
            }

            #endregion

            #region Norvizo_RX Constructors

            public Norvizo_RX()
            {

            }

            public Norvizo_RX(PacketType _PT, int _RSSI, int IA, byte[] _data)
            {
                pt = _PT;
                rssi = _RSSI;
                instrumentaddress = IA;
                data = _data;
            }

            #endregion
        }
        #endregion

        #region Norvizo_Decoder
        /// <summary>
        /// Parses incoming ASCII-hex messages that begin with 'R': two hex digits each for
        /// instrument address, length and message type, two per payload byte, then four hex digits
        /// of checksum. Partial-frame state lives in fields and carries over between StreamInput
        /// calls.
        /// </summary>
        public class NorvizoDecoder
        {
            #region Norvizo_Decoder Events
            public delegate void NewPacketHandler(Norvizo_RX NewPacket);
            public event NewPacketHandler NewPacketEvent;
            public event PacketErrorHandler PacketErrorEvent;

            public delegate void PacketErrorHandler(NorvizoDecoder.PacketError Error);
            public enum PacketError
            {
                ByteLength,
                ID,
                BadCharacter,
                Address,
                Checksum,
                OutOfSync
            }

            #endregion

            #region Norvizo_Decoder Attributes
            private enum ReceiveState
            {
                Delimiter,
                InstrumentH,
                InstrumentL,
                DataLengthH,
                DataLengthL,
                MessageTypeH,
                MessageTypeL,
                DataH,
                DataL,
                /// <summary>
                /// The parser goes through these in the order Checksum1, Checksum2, Checksum3,
                /// Checksum4, so Checksum1 takes the most significant hex digit whatever the
                /// declaration order.
                /// </summary>
                Checksum4,
                Checksum3,
                Checksum2,
                Checksum1
            };

            private ReceiveState PacketState;
            private Norvizo_RX.PacketType PacketType;
            private int Length;
            private int MessageType;
            /// <summary>
            /// Sum of instrument address, length, message type and payload bytes, compared with the
            /// four hex digits at the end of the message.
            /// </summary>
            private int Checksum;
            /// <summary>
            /// Reset sets it to 0, so the += at the end leaves it equal to the checksum that was
            /// received.
            /// </summary>
            private int AnalyzerChecksum;
            private int ByteCount;
            private int InstrumentAddress;
            private char LSnibble;
            private char MSnibble;
            private int RSSI = -110;
            private System.IO.MemoryStream RF_Data;
            private int MaxLength = 1024;
            private string ChecksumString = "";
            #endregion

            #region Norvizo_Decoder Properties
            /// <summary>
            /// Write-only. Reset sets RSSI back to -110 after every completed or rejected frame, so
            /// a value set here lasts only until then.
            /// </summary>
            public int APIRSSI
            {
                set
                {
                    RSSI = value;
                }
            }
            /// <summary>
            /// Joins the two most recently stored characters, high then low, for parsing with base
            /// 16.
            /// </summary>
            private string BothNibbles
            {
                get
                {
                    string s = "";
                    s += MSnibble;
                    s += LSnibble;
                    return s;
                }
            }
            public int MaxDataLength
            {
                get
                {
                    return MaxLength;
                }
                set
                {
                    MaxLength = value;
                }
            }
            #endregion

            #region Norvizo_Decoder Methods
            public void StreamInput(String SerialStream)
            {
                char[] BufferedFrames = SerialStream.ToCharArray();
                for (int i = 0; i < BufferedFrames.Length; i++)
                {
                    Parser(BufferedFrames[i]);
                }
            }

            /// <summary>
            /// Each byte becomes the char with the same code, 0 to 255, so ASCII input parses the
            /// same as through the string overload.
            /// </summary>
            public void StreamInput(byte[] ByteData)
            {
                for (int i = 0; i < ByteData.Length; i++)
                {
                    Parser((char)ByteData[i]);
                }
            }

            private void Parser(char CurrentByte)
            {
                // Hex digits never include 'R', so an 'R' mid-frame means a new message has
                // started. Reset runs before OutOfSync is raised and sets Delimiter, so the switch
                // below takes this same 'R' as the start of the new frame.
                if ((PacketState != ReceiveState.Delimiter) && (CurrentByte == 'R'))
                {
                    Reset();
                    PacketErrorEvent(PacketError.OutOfSync);
                }
                switch (this.PacketState)
                {
                    case ReceiveState.Delimiter:
                        if (CurrentByte == 'R')
                            this.PacketState = ReceiveState.InstrumentH;
                        break;

                    case ReceiveState.InstrumentH:
                        MSnibble = CurrentByte;
                        PacketState = ReceiveState.InstrumentL;
                        break;

                    case ReceiveState.InstrumentL:
                        LSnibble = CurrentByte;
                        try
                        {
                            // Convert.ToInt32 throws on a non-hex character, which the catch
                            // reports as BadCharacter. The address also seeds Checksum, and
                            // anything above 150 is rejected with Address.
                            InstrumentAddress = Convert.ToInt32(BothNibbles, 16);
                            Checksum = InstrumentAddress;

                            if (InstrumentAddress > 150)
                            {
                                PacketErrorEvent(PacketError.Address);
                                Reset();
                                break;
                            }

                            PacketState = ReceiveState.DataLengthH;
                            break;
                        }
                        catch
                        {
                            PacketErrorEvent(PacketError.BadCharacter);
                            Reset();
                        }
                        break;

                    case ReceiveState.DataLengthH:
                        MSnibble = CurrentByte;
                        PacketState = ReceiveState.DataLengthL;
                        break;

                    case ReceiveState.DataLengthL:
                        LSnibble = CurrentByte;
                        try
                        {
                            // Length counts the message-type byte plus the payload bytes: 3 means
                            // a type and two data bytes. With two hex digits it cannot exceed 255.
                            Length = Convert.ToInt32(BothNibbles, 16);
                            if (Length > MaxLength)
                            {
                                PacketErrorEvent(PacketError.ByteLength);
                                Reset();
                                break;
                            }
                            Checksum += Length;
                            PacketState = ReceiveState.MessageTypeH;
                            break;
                        }
                        catch
                        {
                            PacketErrorEvent(PacketError.BadCharacter);
                            Reset();
                        }
                        break;

                    case ReceiveState.MessageTypeH:
                        MSnibble = CurrentByte;
                        PacketState = ReceiveState.MessageTypeL;
                        break;

                    case ReceiveState.MessageTypeL:
                        LSnibble = CurrentByte;
                        try
                        {
                            MessageType = Convert.ToInt32(BothNibbles, 16);
                            // Casting any int to the enum succeeds, so only Validate rejects an
                            // unknown type.
                            PacketType = (Norvizo_RX.PacketType)MessageType;
                            if (Validate(PacketType) == false)
                            {
                                PacketErrorEvent(PacketError.ID);
                                Reset();
                                break;
                            }
                            Checksum += MessageType;
                            // The message type counts as the first of the Length bytes; Length 0
                            // or 1 goes straight to the checksum with an empty payload.
                            ByteCount++;
                            if (ByteCount >= Length)
                            {
                                PacketState = ReceiveState.Checksum1;
                            }
                            else
                            {
                                PacketState = ReceiveState.DataH;
                            }
                            //there may be some data so initialize the memorystream
                            RF_Data = new System.IO.MemoryStream();
                            break;
                        }
                        catch
                        {
                            PacketErrorEvent(PacketError.BadCharacter);
                            Reset();
                        }
                        break;

                    case ReceiveState.DataH:
                        MSnibble = CurrentByte;
                        PacketState = ReceiveState.DataL;
                        break;

                    case ReceiveState.DataL:
                        LSnibble = CurrentByte;
                        try
                        {
                            // Two hex digits always fit a byte, so Convert.ToByte fails only on a
                            // non-hex character.
                            byte b = Convert.ToByte(BothNibbles, 16);
                            RF_Data.WriteByte(b);
                            Checksum += b;
                            ByteCount++;
                            if (ByteCount >= Length)
                            {
                                PacketState = ReceiveState.Checksum1;
                            }
                            else
                            {
                                PacketState = ReceiveState.DataH;
                            }
                            break;
                        }
                        catch
                        {
                            PacketErrorEvent(PacketError.BadCharacter);
                            Reset();
                        }
                        break;

                    //checksum processing
                    case ReceiveState.Checksum1:
                        // char.ToString keeps the received character, so the four checksum
                        // characters form a hex string such as "00C8".
                        ChecksumString = CurrentByte.ToString();
                        PacketState = ReceiveState.Checksum2;
                        break;

                    case ReceiveState.Checksum2:
                        ChecksumString += CurrentByte.ToString();
                        PacketState = ReceiveState.Checksum3;
                        break;

                    case ReceiveState.Checksum3:
                        ChecksumString += CurrentByte.ToString();
                        PacketState = ReceiveState.Checksum4;
                        break;

                    case ReceiveState.Checksum4:
                        ChecksumString += CurrentByte.ToString();
                        try
                        {
                            // Example: "R0503901020" carries address 5, length 3, type 0x90 and
                            // bytes 0x10 and 0x20; the sum 5 + 3 + 144 + 16 + 32 = 200 = 0xC8 must
                            // arrive as "00C8". The digits are compared as a parsed number, so
                            // upper and lower case hex both match.
                            AnalyzerChecksum += Convert.ToInt32(ChecksumString, 16);
                            if (AnalyzerChecksum == Checksum)
                            {
                                Norvizo_RX NewPacket = new Norvizo_RX(PacketType, RSSI, InstrumentAddress, RF_Data.ToArray());
                                NewPacketEvent(NewPacket);
                                Reset();
                                break;
                            }
                            PacketErrorEvent(PacketError.Checksum);
                            Reset();
                            break;
                        }
                        catch
                        {
                            PacketErrorEvent(PacketError.BadCharacter);
                            Reset();
                        }
                        break;
                }
            }


            /// <summary>
            /// Returns true for exactly the named message types; Null and any unnamed value return
            /// false.
            /// </summary>
            private bool Validate(Norvizo_RX.PacketType PacketType)
            {
                switch (PacketType)
                {
                    case Norvizo_RX.PacketType.Extended_Data_Report:
                        return true;
                    case Norvizo_RX.PacketType.Super_Extended_Data_Report:
                        return true;
                    case Norvizo_RX.PacketType.Full_Data_Report:
                        return true;
                    case Norvizo_RX.PacketType.Program_Parameter_Report:
                        return true;
                    case Norvizo_RX.PacketType.Relay_Configuration:
                        return true;
                    case Norvizo_RX.PacketType.Dissolved_Oxygen_Report:
                        return true;
                    case Norvizo_RX.PacketType.Temperature_Report:
                        return true;
                    case Norvizo_RX.PacketType.Trend_Report:
                        return true;
                    case Norvizo_RX.PacketType.Acknowledge:
                        return true;
                    case Norvizo_RX.PacketType.Negative_Acknowledge:
                        return true;
                    default:
                        return false;
                }
            }
            /// <summary>
            /// Clears the per-frame fields and returns to Delimiter. PacketType, MSnibble, LSnibble
            /// and MaxLength keep their values, and RSSI goes back to -110 even if APIRSSI changed
            /// it.
            /// </summary>
            private void Reset()
            {
                ChecksumString = "";
                ByteCount = 0;
                AnalyzerChecksum = 0;
                InstrumentAddress = 0;
                MessageType = 0;
                Length = 0;
                Checksum = 0;
                PacketState = ReceiveState.Delimiter;
                RSSI = -110;
                if (RF_Data != null)
                    RF_Data.Dispose();
                RF_Data = null;
            }
            #endregion
        }
        #endregion
    }
}
