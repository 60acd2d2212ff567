/*
 * BuoyStates gives fixed numeric codes to buoy states, listed out of numeric order, and ItemType
 * ranks None 0, Alert 1 and Alarm 2.
 */
using System;							//ZALNENO Module Settings

namespace ZALNENO
{
	public enum BuoyStates
	{
		ProbeCheck = 50,
		RockStep8 = 27,
		RockStep7 = 26,
		RockStep6 = 25,
		RockStep5 = 24,
		RockStep4 = 23,
		RockStep3 = 22,
		RockStep2 = 21,
		RockStep1 = 20,
		PostRunC = 12,
		testC = 10,
		WaitC = 9,
		runC = 8,
		startC = 6,
		testT = 5,
		WaitT = 4,
		runT = 3,
		startT = 1,
		stop = 0,
		CalTimeout = 14,
		TestTimeout = 13,
		PostRunPause = 11,
		RelayCal = 7,
		RelayTest = 2
	}

	public enum ItemType
	{
		None = 0,
		Alarm = 2,
		Alert = 1
	}
}
