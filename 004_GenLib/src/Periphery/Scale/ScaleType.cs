/*
 * Selects the scale model in use; None is the zero value, so a setting that was never set means no
 * scale.
 */
namespace GenLib.Periphery.Scale
{
	public enum ScaleType
	{
		None,
        Demo,
		Elphinestone,
		LoadRite920,
		IconixLC44,
		Vishay1300,
		VishayPM1800,
		BilanciaiD400,
		DigiSensMetiron,
		MobaCG1RS232,
		Avery,
		AveryE1205,
		Rinstrum,
        MettlerToledoIND570,
        NuweighJAC320SB400,
        NuweighJAC350,
        GedgeGS600,
        Cardinal225
    }
}
