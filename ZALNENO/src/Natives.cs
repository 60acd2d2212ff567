using System;
using System.Runtime.InteropServices;

namespace ZALNENO
{
	/// <summary>
	/// Packed time word: seconds in bits 0-5, minutes 6-11, hour 12-16, day 17-21, month 22-25 and
	/// year minus 2000 in 26-31.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public struct DATETIME
	{
		[FieldOffset(0)]
		public UInt32 Word;
	}

	/// <summary>
	/// Live status, 64 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 64)]
	public unsafe struct New_Status
	{
		[FieldOffset(0)]
		public UInt64 ERROR;
		[FieldOffset(8)]
		public UInt64 ALARM;
		[FieldOffset(16)]
		public fixed UInt16 DO[2];
		[FieldOffset(20)]
		public fixed UInt16 WaterTemp[2];
		/// <summary>
		/// One running bit per aerator.
		/// </summary>
		[FieldOffset(24)]
		public UInt16 Runstate;
		[FieldOffset(26)]
		public fixed UInt16 AeratorAmps[12];
		/// <summary>
		/// Test and calibration amps are stored halved.
		/// </summary>
		[FieldOffset(50)]
		public fixed byte TestAmps[2];
		[FieldOffset(52)]
		public fixed byte CalAmps[2];
		[FieldOffset(54)]
		public UInt16 MC_FID;
		/// <summary>
		/// 'M', 'S' or 'n'.
		/// </summary>
		[FieldOffset(56)]
		public byte OperatingMode;
		[FieldOffset(57)]
		public fixed byte BuoyState[2];
		/// <summary>
		/// 0 off, 1 on, 0xF0 error.
		/// </summary>
		[FieldOffset(59)]
		public byte RemoteState;
		[FieldOffset(60)]
		public DATETIME TimeDate;
	}

	/// <summary>
	/// One buoy of the extended status.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 6)]
	public struct ExtBuoy
	{
		[FieldOffset(0)]
		public UInt16 TestAmps;
		[FieldOffset(2)]
		public UInt16 CALAmps;
		[FieldOffset(4)]
		public UInt16 BuoyState;
	}

	/// <summary>
	/// Extended status, 96 bytes. Each aerator word holds amps in bits 0-9, attachments in 10-13
	/// and the running flag in bit 14.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 96)]
	public unsafe struct Extended_Status
	{
		[FieldOffset(0)]
		public UInt64 ERROR;
		[FieldOffset(8)]
		public UInt64 ALARM;
		[FieldOffset(16)]
		public fixed UInt16 DO[2];
		[FieldOffset(20)]
		public fixed UInt16 DampenedDO[2];
		[FieldOffset(24)]
		public fixed Int16 WaterTemp[2];
		[FieldOffset(28)]
		public fixed UInt16 AeratorAmps[12];
		[FieldOffset(52)]
		fixed byte _Buoys[12];
		public ExtBuoy* Buoys { get { fixed (byte* p = _Buoys) return (ExtBuoy*)p; } }
		[FieldOffset(64)]
		public UInt16 MC_FID;
		/// <summary>
		/// Flag bits 0-5.
		/// </summary>
		[FieldOffset(66)]
		public byte Mode;
		[FieldOffset(68)]
		public DATETIME TimeDate;
	}

	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public struct _Alarms
	{
	}

	/// <summary>
	/// One amps log record, 20 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 20)]
	public unsafe struct AMP_LOG
	{
		[FieldOffset(0)]
		public DATETIME TimeDate;
		[FieldOffset(4)]
		public fixed byte AeratorAmps[12];
		[FieldOffset(16)]
		public fixed byte TestAmps[2];
		[FieldOffset(18)]
		public fixed byte CalAmps[2];
	}

	/// <summary>
	/// One ARQ record: flags in bits 0-9.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 2)]
	public struct _ARQinfo
	{
		[FieldOffset(0)]
		public UInt16 BuoyCtrl;
	}

	/// <summary>
	/// Buoy run log, 256 bytes: 64 amp and set point words, then 64 probe millivolt words.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 256)]
	public unsafe struct BuoyRunLog
	{
		[FieldOffset(0)]
		public fixed UInt16 AmpLogSetPoint[64];
		[FieldOffset(128)]
		public fixed UInt16 MVLog[64];
	}

	/// <summary>
	/// Firmware image: 20-byte header, then 112 pages of 4176 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 467732)]
	public struct _File
	{
	}

	/// <summary>
	/// One computer amps log record, 48 bytes: date at 0, twelve aerator words from 4, buoy T at
	/// 28, C at 32, oxygen at 36, temperature at 40 and the unit flag at 44.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 48)]
	public struct COMP_AMP_LOG
	{
	}

	/// <summary>
	/// Bit 15 on, bits 0-14 current.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 2)]
	public struct _CompMotor
	{
	}

	/// <summary>
	/// One oxygen buoy record: eight 16-bit fields.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 16)]
	public struct DOStruct
	{
	}

	/// <summary>
	/// Live readings, 68 bytes: aerator amps from 2, test at 26, cal at 30, battery at 34, blow
	/// amps from 36, test blow at 60, cal blow at 64.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 68)]
	public struct VDATA
	{
	}

	/// <summary>
	/// Temp words at 0 and 2, RealTemp words at 4 and 6.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public struct TempAdjustment
	{
	}

	/// <summary>
	/// Alarm limits, 34 bytes; checksum at 32.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 34)]
	public struct LimitSettings
	{
	}

	/// <summary>
	/// Controller settings, 220 bytes; checksum at 216.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 220)]
	public struct LocalSettings
	{
	}

	/// <summary>
	/// One pond record, 424 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 424)]
	public struct _PondConfig
	{
	}

	/// <summary>
	/// One descriptor int per status bit.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public struct _BitPtr
	{
	}

	[StructLayout(LayoutKind.Explicit, Size = 2)]
	public struct SETPOINT
	{
	}

	/// <summary>
	/// Time in bits 0-14, enabled in bit 15.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 2)]
	public struct TP
	{
	}

	/// <summary>
	/// Maximum rise in bits 0-6, enabled in bit 7.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 1)]
	public struct DAMPEN
	{
	}

	/// <summary>
	/// One aerator: four set points, then its options word.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public struct PERIOD
	{
	}

	/// <summary>
	/// Set points, 176 bytes: periods from 4, aerators from 12, tractor set points from 162,
	/// dampen bytes from 168 and the checksum at 172.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 176)]
	public struct SETPOINTSETTINGS
	{
	}

	/// <summary>
	/// Low in bits 0-9, Mid in 10-19, High in 20-29.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public struct AMPLIMIT
	{
	}

	/// <summary>
	/// Set point byte, then reset byte.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 2)]
	public struct LIMIT
	{
	}

	/// <summary>
	/// Main settings: aerator limits from 8, test limits at 56, cal limits at 64, limits from 72
	/// to 89, checksum over the first 92 bytes at 92.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 94)]
	public struct MAINSETTINGS
	{
		[FieldOffset(92)]
		public UInt16 CRC;
	}

	/// <summary>
	/// Pick-and-choose settings, 72 bytes, checksum over the first 70 bytes at 70.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 72)]
	public unsafe struct PickAndChooseSettings
	{
		[FieldOffset(0)]
		public fixed UInt16 BuoyServiceTempsetPointProbeTempSetpoints[2];
		[FieldOffset(4)]
		public fixed UInt16 CableTempsetPoint[2];
		[FieldOffset(8)]
		public fixed UInt16 CableProbesetPoint[2];
		[FieldOffset(12)]
		public fixed UInt16 ProbeUnstablesetPoint[2];
		[FieldOffset(16)]
		public fixed UInt16 ProbeMVsetPoint[4];
		[FieldOffset(24)]
		public fixed UInt16 TempsetPoint[2];
		[FieldOffset(28)]
		fixed byte _LowDOTestPeriod[8];
		public TP* LowDOTestPeriod { get { fixed (byte* p = _LowDOTestPeriod) return (TP*)p; } }
		[FieldOffset(36)]
		fixed byte _LowDOsetPoint[4];
		public LIMIT* LowDOsetPoint { get { fixed (byte* p = _LowDOsetPoint) return (LIMIT*)p; } }
		[FieldOffset(40)]
		fixed byte _IntLowDOsetPoint[4];
		public LIMIT* IntLowDOsetPoint { get { fixed (byte* p = _IntLowDOsetPoint) return (LIMIT*)p; } }
		[FieldOffset(44)]
		fixed byte _ReAlarmSetpoint[4];
		public LIMIT* ReAlarmSetpoint { get { fixed (byte* p = _ReAlarmSetpoint) return (LIMIT*)p; } }
		[FieldOffset(48)]
		public LIMIT DoTrend;
		[FieldOffset(50)]
		public LIMIT Prior24Temp;
		[FieldOffset(52)]
		public LIMIT Prior24Do;
		[FieldOffset(54)]
		public fixed byte TestDrop[2];
		[FieldOffset(56)]
		public fixed byte CalSlopeChange[2];
		[FieldOffset(58)]
		fixed byte _TempDampenRiseRate[4];
		public DAMPEN* TempDampenRiseRate { get { fixed (byte* p = _TempDampenRiseRate) return (DAMPEN*)p; } }
		/// <summary>
		/// Write_ flags, bits 0-21.
		/// </summary>
		[FieldOffset(64)]
		public Int32 Rigging;
		[FieldOffset(70)]
		public UInt16 crc;
	}

	/// <summary>
	/// Start minute, then end minute.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public struct TimerPeriod
	{
	}

	/// <summary>
	/// Three periods. Eight of these end by byte 96 of TIMERS.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public struct OOP_TIMER
	{
	}

	/// <summary>
	/// Eight timers, aerator flag bytes at 96 to 107, checksum over the first 108 bytes at 108.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 110)]
	public struct TIMERS
	{
		[FieldOffset(108)]
		public UInt16 CRC;
	}

	/// <summary>
	/// 192 alarm and alert bits.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	public struct CombinedAlarms
	{
	}

	[StructLayout(LayoutKind.Explicit, Size = 9)]
	public struct _MainInfo
	{
		[FieldOffset(0)]
		public sbyte iPower;
		[FieldOffset(1)]
		public sbyte iAlert;
		[FieldOffset(2)]
		public sbyte iAlarm;
		[FieldOffset(3)]
		public sbyte iCommunicationsError;
		[FieldOffset(4)]
		public sbyte iMaint;
		[FieldOffset(5)]
		public sbyte iSeineMode;
		[FieldOffset(6)]
		public sbyte iGenerator;
		[FieldOffset(7)]
		public sbyte Buoy1IsOff;
		[FieldOffset(8)]
		public sbyte Buoy2IsOff;
	}

	/// <summary>
	/// One pond's display and alarm state. A VDATA-shaped block lands at 1616, so its blow amps
	/// are BlowAmps, BlowAmpTest1 and BlowAmpCaL1.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 1684)]
	public unsafe struct _DispInfo
	{
		[FieldOffset(0)]
		public CombinedAlarms ClearedAlarms;
		[FieldOffset(24)]
		public CombinedAlarms AlarmStatus;
		[FieldOffset(48)]
		public CombinedAlarms AlarmIVR;
		[FieldOffset(72)]
		public CombinedAlarms AlarmSentText;
		[FieldOffset(96)]
		public CombinedAlarms AlarmSentEmail;
		[FieldOffset(120)]
		public CombinedAlarms AlarmSet;
		[FieldOffset(144)]
		public CombinedAlarms SentinelSet2;
		[FieldOffset(168)]
		public CombinedAlarms SentinelSetVoice;
		[FieldOffset(192)]
		fixed byte _AlarmDate[768];
		public DATETIME* AlarmDate { get { fixed (byte* p = _AlarmDate) return (DATETIME*)p; } }
		[FieldOffset(960)]
		public DATETIME Poll;
		[FieldOffset(964)]
		public DATETIME MaintEnds;
		[FieldOffset(968)]
		public DATETIME SeineEnds;
		/// <summary>
		/// One bit per poll, set when unanswered.
		/// </summary>
		[FieldOffset(972)]
		public Int64 PollStack;
		[FieldOffset(980)]
		public Int32 FirmWare;
		[FieldOffset(984)]
		public Int32 rssi;
		[FieldOffset(988)]
		public Int32 Discrepancy;
		[FieldOffset(992)]
		public fixed Int32 LastRssi[10];
		[FieldOffset(1032)]
		public fixed Int32 Indicator[12];
		[FieldOffset(1080)]
		public fixed Int32 Amps[12];
		[FieldOffset(1128)]
		public fixed Int32 TestAmps[2];
		[FieldOffset(1136)]
		public fixed Int32 CalAmps[2];
		[FieldOffset(1144)]
		public fixed Int32 NorvizoValue[2];
		[FieldOffset(1152)]
		public fixed Int32 MossLocalP[2];
		[FieldOffset(1160)]
		public fixed Int32 Temp[2];
		[FieldOffset(1168)]
		public fixed Int32 BuoyState[2];
		[FieldOffset(1176)]
		public fixed Int32 DoAlarmedValue[2];
		[FieldOffset(1184)]
		public fixed Int32 DoIntAlarmedValue[2];
		[FieldOffset(1192)]
		public fixed Int32 DO24[24];
		[FieldOffset(1288)]
		public fixed Int32 Temp24[24];
		[FieldOffset(1384)]
		public _MainInfo MainInfo;
		[FieldOffset(1396)]
		public fixed sbyte RelayState[12];
		[FieldOffset(1408)]
		public fixed byte InDockStatus[12];
		[FieldOffset(1420)]
		public fixed sbyte DailyTextSent[24];
		[FieldOffset(1444)]
		public fixed sbyte OneTimeTextSent[24];
		[FieldOffset(1468)]
		public fixed sbyte ReAlarmed[2];
		[FieldOffset(1470)]
		public fixed sbyte DailyCalLogRx[2];
		[FieldOffset(1472)]
		public fixed sbyte BuoyLogRx[2];
		[FieldOffset(1474)]
		public fixed sbyte ConfigRx[2];
		[FieldOffset(1476)]
		public fixed sbyte SeineSent[2];
		[FieldOffset(1478)]
		public sbyte ActiveDDO;
		[FieldOffset(1479)]
		public sbyte VdataRx;
		[FieldOffset(1652)]
		public fixed UInt16 BlowAmps[12];
		[FieldOffset(1676)]
		public fixed UInt16 BlowAmpTest1[2];
		[FieldOffset(1680)]
		public fixed UInt16 BlowAmpCaL1[2];
	}
}
