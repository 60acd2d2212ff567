/*
 * Wraps a native block of TotalPonds consecutive _DispInfo records allocated through Module1.@new,
 * and gives each record a managed _Access view in Pond that reads and writes its fields through a
 * raw pointer. Whole-block and single-record methods move the raw bytes in and out with
 * Marshal.Copy, so records can be saved or loaded without converting each field. _BitAccess views
 * treat an alarm field as a bit array. Every _Access and _BitAccess holds a pointer into
 * MyDispInfo, so they stay usable only until Dispose releases the block and sets MyDispInfo to
 * null.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	public unsafe class DispInfo : IDisposable
	{
		/// <summary>
		/// Start of the native record array; Pond[i] points at MyDispInfo + i.
		/// </summary>
		public unsafe _DispInfo* MyDispInfo;
		public TimeSpan ClockCheck;
		public int TotalLength;
		public _Access[] Pond;
		public _Descriptor BitInfo;

        /// <summary>
        /// Passed to _Descriptor as the bit count. _BitAccess.IsSet scans 24 bytes, which is 192
        /// bits, and AL_Time uses 192 as a literal limit.
        /// </summary>
        public static int ABits = 192;

        public unsafe DispInfo(int TotalPonds)
        {
            int i;

            // The byte count is TotalPonds * sizeof(_DispInfo). Later pointer arithmetic such as
            // MyDispInfo + i steps by whole records, not bytes.
            MyDispInfo = (_DispInfo*)Module1.@new((uint)(TotalPonds*sizeof(_DispInfo)));
            Pond = new _Access[TotalPonds];
            BitInfo = new _Descriptor(ABits);

            TotalLength = TotalPonds;
            for (i = 0; i < TotalPonds; i++)
            {
                Pond[i] = new _Access(MyDispInfo + i);
                // Zeroes every byte of the record, so each pond starts empty whatever the
                // allocation held.
                Pond[i].ClearAll();
            }
            
        }

        private void Destruct()
        {
            ReleaseNative();
        }
        
        /// <summary>
        /// Frees the block and nulls the pointer. Any Pond entry or _BitAccess made earlier then
        /// points at released memory.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            Module1.delete(MyDispInfo);
            MyDispInfo = null;
        }

        /// <summary>
        /// Total bytes of the block; for example, 3 ponds give three times SizeOfSingle().
        /// </summary>
        public int SizeOf()
		{
			return(TotalLength * sizeof(_DispInfo));
		}

        public static int SizeOfSingle()
        {
            return (sizeof(_DispInfo));
        }

        /// <summary>
        /// Location is a record index, not a byte offset: MyDispInfo + Location advances by
        /// Location whole records. The array must hold exactly one record.
        /// </summary>
        public unsafe void FillFromArraySingle(byte[] ByteArray, int Location)
        {
            if (ByteArray.Length != sizeof(_DispInfo)) throw new Exception("Length must be " + sizeof(_DispInfo));

            IntPtr dest = new IntPtr(MyDispInfo + Location);
            Marshal.Copy(ByteArray, 0, dest, sizeof(_DispInfo));
        }

        public unsafe byte[] ArrayFromStructSingle(int Location)
        {
            byte[] Target = null;

            Target = new byte[sizeof(_DispInfo)];

            IntPtr src = new IntPtr(MyDispInfo + Location);
            Marshal.Copy(src, Target, 0, sizeof(_DispInfo));

            return Target;

        }
        /// <summary>
        /// Overwrites the whole block in one copy. The array length must equal TotalLength records
        /// exactly, or it throws before anything is written.
        /// </summary>
        public unsafe void FillFromArray(byte[] ByteArray,System.Int32 Location)
        {
            if (ByteArray.Length != TotalLength * sizeof(_DispInfo)) throw new Exception("Length must be " + (uint)(TotalLength * sizeof(_DispInfo)));

            IntPtr dest = new IntPtr(MyDispInfo);
            Marshal.Copy(ByteArray, 0, dest, TotalLength * sizeof(_DispInfo));
        }

        public unsafe byte[] ArrayFromStruct()
        {
            byte[] Target = null;

            Target = new byte[TotalLength * sizeof(_DispInfo)];

            IntPtr src = new IntPtr(MyDispInfo);
            Marshal.Copy(src, Target, 0, TotalLength * sizeof(_DispInfo));

            return Target;

        }

        /// <summary>
        /// Reads ClearedAlarms as uints and takes the fifth one (bytes 16 to 19), bits 24 to 27.
        /// For a = 2 it tests bit 26. Because of the &amp; 15 mask, any a from 4 upward returns
        /// false.
        /// </summary>
        public unsafe bool get_NorvizoLow(int Pond, int a)
        {
            return ((((uint*)&MyDispInfo[Pond].ClearedAlarms)[4] >> 24) & 15 & (1u << a)) != 0;
        }
        public unsafe void set_NorvizoLow(int Pond, int a, bool value)
        {
            uint* Temp;
            uint Long;
            // Same uint that get_NorvizoLow reads. Only the low nibble of its top byte is rewritten,
            // and bits 28 to 31, which hold NorvizoHigh, are kept.
            Temp = (uint*)&MyDispInfo[Pond].ClearedAlarms + 4;
            // Example: if the top byte is 0x35, Long is 5. Setting a = 1 makes it 7, and the top
            // byte becomes 0x37.
            Long = *Temp >> 24 & 15;
            if (value)
                Long = Long | 1u << a;
            else
                Long = Long & ~(1u << a);
            *Temp &= 0xF0FFFFFF;
            *Temp |= (Long & 15) << 24;
        }
        [System.Runtime.CompilerServices.IndexerName("NorvizoHigh")]
        public unsafe bool this[int Pond, int a]
        {
            get
            {
                // High nibble (bits 28 to 31) of the same uint that NorvizoLow uses, so a runs from
                // 0 to 3.
                return ((((uint*)&MyDispInfo[Pond].ClearedAlarms)[4] >> 28) & 15 & (1u << a)) != 0;
            }
            set
            {
                uint* Temp;
                uint Long;
                Temp = (uint*)&MyDispInfo[Pond].ClearedAlarms + 4;
                Long = *Temp >> 28 & 15;
                if (value)
                    Long = Long | 1u << a;
                else
                    Long = Long & ~(1u << a);
                *Temp &= 0x0FFFFFFF;
                *Temp |= (Long & 15) << 28;
            }
        }

        /// <summary>
        /// A view over one alarm field of a record. It owns no memory and only reads and writes
        /// through the pointer it was given.
        /// </summary>
        public unsafe class _BitAccess
        {
            private unsafe CombinedAlarms* Ptr;

            public unsafe _BitAccess(CombinedAlarms* ptr)
            {
                Ptr = ptr;
            }

            [System.Runtime.CompilerServices.IndexerName("Bit")]
            public unsafe bool this[int B]
            {
                get
                {
                    // Bit B lives in byte B / 8 at position B % 8. For example, B = 19 tests byte
                    // 2 with mask 8. The byte is only compared with zero, so its sign as an sbyte
                    // does not matter.
                    return (((sbyte*)Ptr)[B / 8] & 1 << B % 8) != 0;
                }
                set
                {
                    if (value)
                        ((sbyte*)Ptr)[B / 8] = (sbyte)(((sbyte*)Ptr)[B / 8] | 1 << B % 8);
                    else
                        ((sbyte*)Ptr)[B / 8] = (sbyte)(((sbyte*)Ptr)[B / 8] & ~(1 << B % 8));
                }
            }

            public unsafe bool IsSet
            {
                get
                {
                    // Scans the first 24 bytes of the field; any nonzero byte means at least one
                    // of the 192 bits is set.
                    for (int i = 0; i < 24; i++)
                        if (((sbyte*)Ptr)[i] != 0)
                            return true;
                    return false;
                }
            }

            /// <summary>
            /// Zeroes the same 24 bytes that IsSet scans: two longs cover bytes 0 to 15, and ints 4
            /// and 5 cover bytes 16 to 23.
            /// </summary>
            public unsafe void Clear()
            {
                ((long*)Ptr)[0] = 0L;
                ((long*)Ptr)[1] = 0L;
                ((int*)Ptr)[4] = 0;
                ((int*)Ptr)[5] = 0;
            }

            public unsafe bool AlarmAlertExists
            {
                get
                {
                    // Gives the same answer as IsSet over the same 24 bytes, but tests them as two
                    // longs and two ints instead of byte by byte.
                    return (((long*)Ptr)[0] != 0L || ((long*)Ptr)[1] != 0L || ((int*)Ptr)[4] != 0 || ((int*)Ptr)[5] != 0);
                }
            }
        }

		/// <summary>
		/// Typed access to one record. Every getter and setter works directly on the native memory,
		/// so changes are visible to the block copies and to other views of the same record.
		/// </summary>
		public unsafe class _Access
		{
			private _DispInfo* PC;

			public _BitAccess AL_Values;
			public _BitAccess AL_OK;
			public _BitAccess AL_IVRSent;
			public _BitAccess AL_TextSent;
			public _BitAccess AL_EmailSent;
			public _BitAccess AL_Set;
			public _BitAccess SentinelEmail;
			public _BitAccess SentinelIVR;

			/// <summary>
			/// Each _BitAccess is bound once to the address of its own alarm field inside this
			/// record.
			/// </summary>
			public unsafe _Access(_DispInfo* Config)
			{
				PC = Config;
				AL_Values = new _BitAccess(&PC->ClearedAlarms);
				AL_OK = new _BitAccess(&PC->AlarmStatus);
				AL_IVRSent = new _BitAccess(&PC->AlarmIVR);
				AL_TextSent = new _BitAccess(&PC->AlarmSentText);
				AL_EmailSent = new _BitAccess(&PC->AlarmSentEmail);
				AL_Set = new _BitAccess(&PC->AlarmSet);
				SentinelEmail = new _BitAccess(&PC->SentinelSet2);
				SentinelIVR = new _BitAccess(&PC->SentinelSetVoice);
			}
			
            /// <summary>
            /// Replaces the whole record. The array must be exactly one record long, or it throws
            /// before copying.
            /// </summary>
            public unsafe byte[] CopyIn
			{
				set
				{
                    if (value.Length != sizeof(_DispInfo)) throw new Exception("Length must be " + sizeof(_DispInfo));

                    IntPtr dest = new IntPtr(PC);
                    Marshal.Copy(value, 0, dest, sizeof(_DispInfo));
				}
			}

			/// <summary>
			/// Returns a copy, so later changes to the record do not show up in the returned array.
			/// </summary>
			public unsafe byte[] CopyOut
			{
				get
				{
					byte[] Target = null;

					Target = new byte[sizeof(_DispInfo)];

					IntPtr src = new IntPtr(PC);
					Marshal.Copy(src, Target, 0, sizeof(_DispInfo));

					return Target;
				}
			}

			public unsafe int get_DO(int Value)
			{
				return PC->NorvizoValue[Value];
			}

			public unsafe int get_DDO(int Value)
			{
				return PC->MossLocalP[Value];
			}

			public unsafe bool ActiveDDO
			{
				get { return PC->ActiveDDO != 0; }
			}

			public unsafe int get_Temp(int Value)
			{
				return PC->Temp[Value];
			}

			public unsafe int get_DO24(int Value)
			{
				return PC->DO24[Value];
			}

			public unsafe void set_DO24(int pos, int value)
			{
				PC->DO24[pos] = value;
			}

			public unsafe int get_Temp24(int Value)
			{
				return PC->Temp24[Value];
			}

			public unsafe void set_Temp24(int pos, int value)
			{
				PC->Temp24[pos] = value;
			}

			/// <summary>
			/// The state is stored as a plain int; the enum cast is applied on read and reversed on
			/// write.
			/// </summary>
			public unsafe BuoyStates get_BuoyState(int Value)
			{
				return (BuoyStates)PC->BuoyState[Value];
			}

			public unsafe void set_BuoyState(int pos, BuoyStates value)
			{
				PC->BuoyState[pos] = (int)value;
			}

			public unsafe int FirmWare
			{
				get
				{
					return PC->FirmWare;
				}
				set
				{
					PC->FirmWare = value;
				}
			}

			public unsafe bool get_DailyCalLogRx(int Value)
			{
				return PC->DailyCalLogRx[Value] != 0;
			}

			public unsafe void set_DailyCalLogRx(int pos, bool value)
			{
				// Convert.ToSByte(bool) stores true as 1 and false as 0; the getters treat any
				// nonzero value as true.
				PC->DailyCalLogRx[pos] = System.Convert.ToSByte(value);
			}

			public unsafe bool get_BuoyLogRx(int Value)
			{
				return PC->BuoyLogRx[Value] != 0;
			}

			public unsafe void set_BuoyLogRx(int pos, bool value)
			{
				PC->BuoyLogRx[pos] = System.Convert.ToSByte(value);
			}

			public unsafe bool get_ConfigRx(int Value)
			{
				return PC->ConfigRx[Value] != 0;
			}

			public unsafe void set_ConfigRx(int pos, bool value)
			{
				PC->ConfigRx[pos] = System.Convert.ToSByte(value);
			}

			public unsafe bool get_SeineSent(int Value)
			{
				return PC->SeineSent[Value] != 0;
			}

			public unsafe void set_SeineSent(int pos, bool value)
			{
				PC->SeineSent[pos] = System.Convert.ToSByte(value);
			}

			public unsafe bool VdataRx
			{
				get
				{
					return PC->VdataRx != 0;
				}
				set
				{
					PC->VdataRx = System.Convert.ToSByte(value);
				}
			}

			public unsafe ushort AeratorBlowAmps(int Aerator)
			{
				return PC->BlowAmps[Aerator];
			}

			public unsafe ushort TestBlowAmps(int Buoy)
			{
				return PC->BlowAmpTest1[Buoy];
			}

			public unsafe ushort CalBlowAmps(int Buoy)
			{
				return PC->BlowAmpCaL1[Buoy];
			}

			/// <summary>
			/// Copies 68 bytes, starting at offset in ByteArray, to byte 1616 of the record. The
			/// array must end exactly where those 68 bytes end; for example, offset 10 needs length
			/// 78.
			/// </summary>
			public unsafe void FillBlowAmpsFromArray(byte[] ByteArray, int offset)
			{
				if (ByteArray.Length != offset + 68) throw new Exception("Length must be " + 68);

                IntPtr dest = new IntPtr((byte*)PC + 1616);
                Marshal.Copy(ByteArray, offset, dest, 68);
			}

			/// <summary>
			/// Formats the integer as d.dd.d. For example, 1234 gives 1 from /1000, 2 from
			/// %1000/100, 3 from %100/10 and 4 from %10, which is "1.23.4".
			/// </summary>
			public unsafe string FirmWareString
			{
				get
				{
					string FirmWare = "";

                    FirmWare += (char)(this.PC->FirmWare / 1000 + '0');
                    FirmWare += '.';
                    FirmWare += (char)(this.PC->FirmWare % 1000 / 100 + '0');
                    FirmWare += (char)(this.PC->FirmWare % 100 / 10 + '0');
                    FirmWare += '.';
                    FirmWare += (char)(this.PC->FirmWare % 10 + '0');

					return FirmWare;
				}
			}
			/// <summary>
			/// Read-only view that casts the stored InDockStatus value at Value to
			/// ExtStatus.AttachStates.
			/// </summary>
			[System.Runtime.CompilerServices.IndexerName("AttachState")]
			public unsafe ExtStatus.AttachStates this[int Value]
			{
				get
				{
					return (ExtStatus.AttachStates)(PC->InDockStatus[Value]);
				}
			}

			public int SizeOfItem
			{
				get
				{
					return (sizeof(_DispInfo));
				}
			}

			/// <summary>
			/// Zeroes 12 Indicator and 12 Amps entries, 2 TestAmps and 2 CalAmps entries, and rssi.
			/// Every other field is left unchanged.
			/// </summary>
			public unsafe void CleanUnused()
			{
				for (int i = 0; i < 12; i++)
				{
					PC->Indicator[i] = 0;
					PC->Amps[i] = 0;
				}

				for (int i = 0; i < 2; i++)
				{
					PC->TestAmps[i] = 0;
					PC->CalAmps[i] = 0;
				}

				PC->rssi = 0;
			}

			public unsafe bool Power
			{
				get
				{
					return PC->MainInfo.iPower != 0;
				}
			}

			public unsafe bool Alert
			{
				get
				{
					return PC->MainInfo.iAlert != 0;
				}
				set
				{
					PC->MainInfo.iAlert = System.Convert.ToSByte(value);
				}
			}

			public unsafe bool Alarm
			{
				get
				{
					return PC->MainInfo.iAlarm != 0;
				}
				set
				{
					PC->MainInfo.iAlarm = System.Convert.ToSByte(value);
				}
			}

			public unsafe bool CommunicationError
			{
				get
				{
					return (PC->MainInfo.iCommunicationsError != 0);
				}
				set
				{
					PC->MainInfo.iCommunicationsError = System.Convert.ToSByte(value);
				}
			}

			public unsafe bool Maintenance
			{
				get
				{
					return PC->MainInfo.iMaint != 0;
				}
			}

			public unsafe bool Seine_Mode
			{
				get
				{
					return PC->MainInfo.iSeineMode != 0;
				}
			}

			public unsafe bool Generator
			{
				get
				{
					return PC->MainInfo.iGenerator != 0;
				}
			}

			public unsafe bool Buoy1IsOff
			{
				get
				{
					return PC->MainInfo.Buoy1IsOff != 0;
				}
			}

			public unsafe bool Buoy2IsOff
			{
				get
				{
					return PC->MainInfo.Buoy2IsOff != 0;
				}
			}

			/// <summary>
			/// PollStack holds the last 64 poll results from SetPollStatus, with a set bit meaning
			/// no answer. With 16 bits set the result is (48 * 100) / 64 = 75. With no bits set it
			/// is 100.
			/// </summary>
			public unsafe int PollPercent
			{
				get
				{
                    int i;
					int Count = 0;

					for (i = 0; i < 64; i++)
						if ((PC->PollStack & 1L << i) != 0) Count++;

					if (Count == 64)
						return 0;
					else
						return ((64 - Count) * 100 / 64);
				}
			}

			public unsafe void Indicators(int Aerator,UTLS.IndicatorColors Value)
			{
				PC->Indicator[Aerator] = (int)Value;
			}

			public unsafe UTLS.IndicatorColors Indicators(int Aerator)
			{
				return (UTLS.IndicatorColors)(PC->Indicator[Aerator]);
			}

			public unsafe bool Relay_State(int Aerator)
			{
				return PC->RelayState[Aerator] != 0;
			}

			/// <summary>
			/// Shifting left drops the oldest result from bit 63 and puts the new one in bit 0,
			/// which is set only when the poll went unanswered. Call it once per poll so the 64
			/// bits stay the latest 64 polls.
			/// </summary>
			public unsafe void SetPollStatus(bool Answered)
			{
				PC->PollStack <<= 1;

				if (!Answered)
					PC->PollStack |= 1L;
			}

			public unsafe int AeratorAmps(int Aerator)
			{
				return PC->Amps[Aerator];
			}

			/// <summary>
			/// Returns a new two-element copy; writing to it does not change the record.
			/// </summary>
			public unsafe int[] TestAmps
			{
				get
				{
					int[] Temp = null;

					Temp = new int[2];

					Temp[0] = PC->TestAmps[0];
					Temp[1] = PC->TestAmps[1];

					return Temp;
				}
			}

			public unsafe int[] Calamps
			{
				get
				{
					int[] Temp = null;

					Temp = new int[2];

					Temp[0] = PC->CalAmps[0];
					Temp[1] = PC->CalAmps[1];

					return Temp;
				}
			}

			public unsafe int RSSI
			{
				get
				{
					return PC->rssi;
				}
			}

			public unsafe int RssiAverage
			{
				get
				{
                    int i;
					int Total = 0;

					for (i = 0; i < 10; i++)
						Total += PC->LastRssi[i];

					// Integer division truncates; for example, a total of 655 gives 65.
					return (Total / 10);
				}
			}

			public unsafe int ClockDiscrepancy
			{
				get
				{
					return PC->Discrepancy;
				}
			}

			public unsafe void ReAlarmed(int Buoy,bool value)
			{
				PC->ReAlarmed[Buoy] = System.Convert.ToSByte(value);
			}

			public unsafe bool ReAlarmed(int Buoy)
			{
				return PC->ReAlarmed[Buoy] != 0;
			}

			public unsafe void LastDoAlarmValue(int Buoy,int value)
			{
				PC->DoAlarmedValue[Buoy] = value;
			}

			public unsafe int LastDoAlarmValue(int Buoy)
			{
				return (PC->DoAlarmedValue[Buoy]);
			}

			public unsafe void LastIntDoAlarmValue(int Buoy,int value)
			{
				PC->DoIntAlarmedValue[Buoy] = value;
			}

			public unsafe int LastIntDoAlarmValue(int Buoy)
			{
				return (PC->DoIntAlarmedValue[Buoy]);
			}

			public unsafe void DailyTextSent(int Hour,bool value)
			{
				PC->DailyTextSent[Hour] = System.Convert.ToSByte(value);
			}

			public unsafe bool DailyTextSent(int Hour)
			{
				return PC->DailyTextSent[Hour] != 0;
			}

			public unsafe void OneTimeTextSent(int Hour,bool value)
			{
				PC->OneTimeTextSent[Hour] = System.Convert.ToSByte(value);
			}

			public unsafe bool OneTimeTextSent(int Hour)
			{
				return PC->OneTimeTextSent[Hour] != 0;
			}

			/// <summary>
			/// Both directions go through UTLS.TimeConversion; the setter writes into the Poll
			/// field by address.
			/// </summary>
			public unsafe System.DateTime LastPoll
			{
				get
				{
					return (UTLS.TimeConversion(PC->Poll));
				}
				set
				{
					UTLS.TimeConversion(value,&PC->Poll);
				}
			}

			public unsafe System.DateTime Maint_Time
			{
				get
				{
					return (UTLS.TimeConversion(PC->MaintEnds));
				}
				set
				{
					UTLS.TimeConversion(value,&PC->MaintEnds);
				}
			}

			public unsafe System.DateTime Seine_Time
			{
				get
				{
					return (UTLS.TimeConversion(PC->SeineEnds));
				}
				set
				{
					UTLS.TimeConversion(value,&PC->SeineEnds);
				}
			}

            public unsafe void AL_Time(int Location,System.DateTime Value)
			{
				// The uint cast turns a negative Location into a large value, so both negative
				// indexes and indexes of 192 or more are ignored.
				if((uint)Location >= 192) return;

				UTLS.TimeConversion(Value,&(PC->AlarmDate[Location]));
			}

			public unsafe System.DateTime AL_Time(int Location)
			{
				return(UTLS.TimeConversion(PC->AlarmDate[Location]));
			}

			public unsafe void ClearAll()
			{
                uint i;
				// Zeroes the record one byte at a time over its full size, which includes every
				// alarm bit field.
				for(i = 0 ; i < sizeof(_DispInfo) ; i++) ((sbyte*)PC)[i] = 0;
			}
		}

		#region IDisposable Members
		/// <summary>
		/// Both branches end in ReleaseNative, because Destruct only calls it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposing){Destruct();}
			else{
                ReleaseNative();
			}
		}

		public void Dispose()
		{            
			Dispose(true);
			// Skips finalization once the native block has been released here.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
