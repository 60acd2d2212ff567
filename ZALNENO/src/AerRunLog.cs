/*
 * Holds one 136-byte aerator run log record in unmanaged memory: a timestamp, 64 packed current
 * readings and a position byte that turns the readings into a ring. The caller loads the record
 * with FillFromArray or CopyIn. Reads then take a backward count, Location, which CalcLocation
 * turns into a slot index. Amps, Valid and Mark use that index to unpack the slot's 16-bit word.
 * CopyOut returns the raw bytes, and Dispose frees the block.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
    public class AerRunLog : IDisposable
        {
            /// <summary>
            /// The offsets run without gaps even though they are written in mixed hex and decimal.
            /// The timestamp takes bytes 0–3, AerAmps0 to AerAmps63 take bytes 4–131 two bytes
            /// apart, and AerLocation is byte 132. Only AerAmps0 is public; the other slots are
            /// reached by pointer steps from it.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct _Aerator_Run_Log
            {
                [FieldOffset(0)]
                public DATETIME Datetime;//4
                [FieldOffset(4)]
                public UInt16 AerAmps0;//2
                [FieldOffset(6)]
                UInt16 AerAmps1;//2
                [FieldOffset(8)]
                UInt16 AerAmps2;//2
                [FieldOffset(10)]
                UInt16 AerAmps3;//2
                [FieldOffset(12)]
                UInt16 AerAmps4;//2
                [FieldOffset(14)]
                UInt16 AerAmps5;//2
                [FieldOffset(16)]
                UInt16 AerAmps6;//2
                [FieldOffset(18)]
                UInt16 AerAmps7;//2
                [FieldOffset(20)]
                UInt16 AerAmps8;//2
                [FieldOffset(0x16)]
                UInt16 AerAmps9;//2
                [FieldOffset(0x18)]
                UInt16 AerAmps10;//2
                [FieldOffset(0x1a)]
                UInt16 AerAmps11;//2
                [FieldOffset(0x1c)]
                UInt16 AerAmps12;//2
                [FieldOffset(0x1e)]
                UInt16 AerAmps13;//2
                [FieldOffset(0x20)]
                UInt16 AerAmps14;//2
                [FieldOffset(0x22)]
                UInt16 AerAmps15;//2
                [FieldOffset(0x24)]
                UInt16 AerAmps16;//2
                [FieldOffset(0x26)]
                UInt16 AerAmps17;//2
                [FieldOffset(40)]
                UInt16 AerAmps18;//2
                [FieldOffset(0x2a)]
                UInt16 AerAmps19;//2
                [FieldOffset(0x2c)]
                UInt16 AerAmps20;//2
                [FieldOffset(0x2e)]
                UInt16 AerAmps21;//2
                [FieldOffset(0x30)]
                UInt16 AerAmps22;//2
                [FieldOffset(0x32)]
                UInt16 AerAmps23;//2
                [FieldOffset(0x34)]
                UInt16 AerAmps24;//2
                [FieldOffset(0x36)]
                UInt16 AerAmps25;//2
                [FieldOffset(0x38)]
                UInt16 AerAmps26;//2
                [FieldOffset(0x3a)]
                UInt16 AerAmps27;//2
                [FieldOffset(60)]
                UInt16 AerAmps28;//2
                [FieldOffset(0x3e)]
                UInt16 AerAmps29;//2
                [FieldOffset(0x40)]
                UInt16 AerAmps30;//2
                [FieldOffset(0x42)]
                UInt16 AerAmps31;//2
                [FieldOffset(0x44)]
                UInt16 AerAmps32;//2
                [FieldOffset(70)]
                UInt16 AerAmps33;//2
                [FieldOffset(0x48)]
                UInt16 AerAmps34;//2
                [FieldOffset(0x4a)]
                UInt16 AerAmps35;//2
                [FieldOffset(0x4c)]
                UInt16 AerAmps36;//2
                [FieldOffset(0x4e)]
                UInt16 AerAmps37;//2
                [FieldOffset(80)]
                UInt16 AerAmps38;//2
                [FieldOffset(0x52)]
                UInt16 AerAmps39;//2
                [FieldOffset(0x54)]
                UInt16 AerAmps40;//2
                [FieldOffset(0x56)]
                UInt16 AerAmps41;//2
                [FieldOffset(0x58)]
                UInt16 AerAmps42;//2
                [FieldOffset(90)]
                UInt16 AerAmps43;//2
                [FieldOffset(0x5c)]
                UInt16 AerAmps44;//2
                [FieldOffset(0x5e)]
                UInt16 AerAmps45;//2
                [FieldOffset(0x60)]
                UInt16 AerAmps46;//2
                [FieldOffset(0x62)]
                UInt16 AerAmps47;//2
                [FieldOffset(100)]
                UInt16 AerAmps48;//2
                [FieldOffset(0x66)]
                UInt16 AerAmps49;//2
                [FieldOffset(0x68)]
                UInt16 AerAmps50;//2
                [FieldOffset(0x6a)]
                UInt16 AerAmps51;//2
                [FieldOffset(0x6c)]
                UInt16 AerAmps52;//2
                [FieldOffset(110)]
                UInt16 AerAmps53;//2
                [FieldOffset(0x70)]
                UInt16 AerAmps54;//2
                [FieldOffset(0x72)]
                UInt16 AerAmps55;//2
                [FieldOffset(0x74)]
                UInt16 AerAmps56;//2
                [FieldOffset(0x76)]
                UInt16 AerAmps57;//2
                [FieldOffset(120)]
                UInt16 AerAmps58;//2
                [FieldOffset(0x7a)]
                UInt16 AerAmps59;//2
                [FieldOffset(0x7c)]
                UInt16 AerAmps60;//2
                [FieldOffset(0x7e)]
                UInt16 AerAmps61;//2
                [FieldOffset(0x80)]
                UInt16 AerAmps62;//2
                [FieldOffset(130)]
                UInt16 AerAmps63;//2
                /// <summary>
                /// Only its low six bits are used, as the reference slot for CalcLocation.
                /// </summary>
                [FieldOffset(0x84)]
                public Byte AerLocation;
            }

            /// <summary>
            /// The constructor allocates this block and does not clear it. It holds leftover bytes
            /// until FillFromArray or CopyIn loads a record.
            /// </summary>
            unsafe _Aerator_Run_Log* LogItem;

            public unsafe AerRunLog()
            {
                LogItem = (_Aerator_Run_Log*)Marshal.AllocHGlobal(SizeOf());
            }

            private void Destruct()
            {
                this.ReleaseNative();
            }


            private unsafe void ReleaseNative()
            {
                Marshal.FreeHGlobal((IntPtr)LogItem);
                LogItem = null;
            }

            /// <summary>
            /// 0x88 is 136 bytes: the fields, which end at byte 133, plus three more bytes. All 136
            /// bytes are copied in and out.
            /// </summary>
            public static int SizeOf()
            {
                return 0x88;
            }

            /// <summary>
            /// Counts Location slots backwards from the slot just below AerLocation, wrapping
            /// modulo 64. With AerLocation 5, Location 0 gives slot 4, Location 4 gives slot 0, and
            /// Location 5 gives -1 &amp; 63 = 63. The final &amp; 0x3f keeps any Location,
            /// including negative or large ones, inside slots 0–63.
            /// </summary>
            public unsafe Int32 CalcLocation(Int32 Location)
            {
                return ((0x3f & LogItem->AerLocation) - Location - 1) & 0x3f;
            }

            public unsafe DateTime ReadTime()
            {
                return UTLS.TimeConversion(LogItem->Datetime);
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public unsafe bool TimeValid()
            {
                // Reads the timestamp's first four bytes as one UInt32 in machine byte order and
                // compares its top six bits (26–31) with 12. It does not go through UTLS.
                return ((*(UInt32*)LogItem >> 0x1a & 0x3f) > 12);
            }

            /// <summary>
            /// Each slot packs three fields: bits 0–11 hold the 12-bit reading, bits 12–13 hold
            /// Mark, and bits 14–15 hold the validity code. For a slot holding 0x5123, Amps returns
            /// 0x123 (291), Mark returns 1 and Valid returns true.
            /// </summary>
            public unsafe Int32 Amps(Int32 Location)
            {
                UInt16* p;
                // Pointer arithmetic from AerAmps0 steps two bytes per slot, which matches the
                // spacing of the slot fields. The index is always 0–63, so the read stays within
                // the 64 slots.
                return (*((p = &LogItem->AerAmps0) + CalcLocation(Location)) & 0xfff);
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public unsafe bool Valid(Int32 Location)
            {
                UInt16* p;
                // True only when the top two bits equal exactly 1. Codes 0, 2 and 3 all read as
                // not valid.
                return ((p = &LogItem->AerAmps0)[CalcLocation(Location)] >> 14 & 3) == 1;
            }

            public unsafe Int32 Mark(Int32 Location)
            {
                UInt16* p;
                return (p = &LogItem->AerAmps0)[CalcLocation(Location)] >> 12 & 3;
            }

            /// <summary>
            /// ByteArray must end exactly at offset + 136. The record is copied from offset with no
            /// byte-order change.
            /// </summary>
            public unsafe void FillFromArray(Byte[] ByteArray, Int32 offset)
            {
                if (ByteArray.Length != offset + SizeOf())
                {
                    throw new Exception("Length must be " + SizeOf() + offset);
                }
                System.IntPtr ptr_LogItem = (IntPtr)(LogItem);
                System.Runtime.InteropServices.Marshal.Copy(ByteArray, offset, ptr_LogItem, SizeOf());
            }

            /// <summary>
            /// Works like FillFromArray with offset 0, so the array must be exactly 136 bytes long.
            /// </summary>
            public unsafe void CopyIn(Byte[] ByteArray)
            {
                if (ByteArray.Length != SizeOf())
                {
                    throw new Exception("Length must be " + SizeOf());
                }
                System.IntPtr ptr_LogItem = (IntPtr)(LogItem);
                System.Runtime.InteropServices.Marshal.Copy(ByteArray, 0, ptr_LogItem, SizeOf());
            }

            /// <summary>
            /// Allocates and fills a new 136-byte array on every read. Changes to the result do not
            /// reach the record.
            /// </summary>
            public unsafe Byte[] CopyOut
            {
                get
                {
                    byte[] ByteArray = new byte[SizeOf()];
                    byte[] CopyOut;
                    System.IntPtr ptr_LogItem = (IntPtr)(LogItem);
                    System.Runtime.InteropServices.Marshal.Copy(ptr_LogItem, ByteArray, 0, SizeOf());
                    CopyOut = ByteArray;
                    return CopyOut;
                }
            }


            #region IDisposable Members

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Destruct();
                }
                else
                {
                    ReleaseNative();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion
        }
    }
