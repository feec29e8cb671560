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
        Cardinal225,
        // The names the weighbridge module uses for the same models.
        Elphinstone = Elphinestone,
        LoadRiteLR920 = LoadRite920,
        LoadIndicator = IconixLC44,
        VishayD1300 = Vishay1300,
        CustomGeneral = Avery,
        CustomPT200 = AveryE1205,
        CustomGedgeVQ600 = GedgeGS600,
        CustomSR920 = Rinstrum,
        CustomIND570 = MettlerToledoIND570,
        CustomJAC320SB400 = NuweighJAC320SB400,
        CustomJAC350 = NuweighJAC350,
        CustomCI225 = Cardinal225,
        Bilanciai_DFront = BilanciaiD400
    }
}
