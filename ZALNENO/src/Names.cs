namespace ZALNENO
{
    //IMPORTANT –  order cannot be changed since names are stored by index

    //order cannot be changed since current questions table stores names based on index
    public enum Names
    {
        /// <summary>
        /// Numbers come from position alone; inserting or removing a member shifts every later
        /// stored index.
        /// </summary>
        AeratorLow, AeratorHigh, TestLow, TestHigh, CalLow, CalHigh,  // 0-5
        AmpSensor, Low_do, ProbeRange, Power_is_off, Battery, Clock,  // 6-11
        /// <summary>
        /// The future and Space members hold their positions, so new kinds should take one of them
        /// or go after SeineMode.
        /// </summary>
        future1, ProbeTestSanity, ProbeCalSanity, UnlinkedRemote, future2,  // 12-16
        AeratorMid, TestMid, CalMid, IntLowDo,  // 17-20
        BuoyService, CableTemp, CableProbe, ProbeUnstable,  //21-24
        TempRange, WaterInBuoy, RapidDo, Prior24, RunningNoCmd,  // 25-29
        Co2, Barometer, Generator, Space4, Space5,  // 30-34
        Space6, E1, E2, E3, E4, UOV, C1, C2, C3, ERSP, ERCP,  // 35-45
        DigitalInputError, CABL, FirmWareGlitch, Space7,  // 46 - 49
        NorvizoLowDo, NorvizoIntLowDo, NorvizoLowAmps, NorvizoHighAmps, // 50 - 53
        Maintenance, NoPolls, ClockSync, ComError, OutTest, // 54 - 58
        DoReAlarm, SeineMode, Space8, // 59 - 61
    };
    //NOTE – the values of this enum are used in the DB (ProblemType Table)
    //Please do not modify without speaking to the team responsible for the DB
    public enum ProblemType
    {
        /// <summary>
        /// Values are explicit, so members may be listed in any order, but each number must stay
        /// unique and unchanged because it is stored.
        /// </summary>
        LowDo = 0,
        Resets = 4,
        LowBattery = 3,
        System = 2,
        LinePower = 1,

        IntLowDo = 6,
        ProbeRange = 5,
        RapidTrend = 7,
        Prior24 = 8,
        RunNoCmd = 9,
        BuoyService = 10,
        SensorError = 11,
        HighAmps = 12,
        NoPolls = 13,
        MaintTimeout = 14,
        OutTest = 15,
        /// <summary>
        /// none is 16, after every real problem type, not 0.
        /// </summary>
        none = 16
    };
    public enum SystemTypeM
    {
        /// <summary>
        /// Values run 0-3 by position, with Both last.
        /// </summary>
        None,
        Quaroza,
        Norvizo,
        Both
    }
    /// <summary>
    /// The problem group a descriptor bit belongs to; each value is its ProblemType counterpart.
    /// </summary>
    public class PGroup
    {
        public enum ProblemType
        {
            LowDo = ZALNENO.ProblemType.LowDo,
            PowerOff = ZALNENO.ProblemType.LinePower,
            General = ZALNENO.ProblemType.System,
            Battery = ZALNENO.ProblemType.LowBattery,
            Clock = ZALNENO.ProblemType.Resets,
            ProbeRange = ZALNENO.ProblemType.ProbeRange,
            IntLowDo = ZALNENO.ProblemType.IntLowDo,
            RapidDo = ZALNENO.ProblemType.RapidTrend,
            Prior24 = ZALNENO.ProblemType.Prior24,
            RunningNoCmd = ZALNENO.ProblemType.RunNoCmd,
            Service = ZALNENO.ProblemType.BuoyService,
            CableError = ZALNENO.ProblemType.SensorError,
            AeratorAlert = ZALNENO.ProblemType.HighAmps,
            ComError = ZALNENO.ProblemType.NoPolls,
            ConfigInfo = ZALNENO.ProblemType.MaintTimeout,
            OutTest = ZALNENO.ProblemType.OutTest,
            AlertUnk = ZALNENO.ProblemType.none
        }
    }
    /// <summary>
    /// The system a descriptor bit is used by; values match SystemTypeM.
    /// </summary>
    public enum SystemType
    {
        NoneNorvizo = SystemTypeM.Quaroza,
        Norvizo = SystemTypeM.Norvizo,
        Seine = SystemTypeM.Both
    }
}
