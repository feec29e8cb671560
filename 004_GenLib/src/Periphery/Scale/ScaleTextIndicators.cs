/*
 * Indicators known here only by model name. They send one text reading per line, which the general
 * text parser of ScaleAvery reads (number, unit, gross/net and motion words); each keeps its own
 * name and ScaleType.
 */
using GenLib.Periphery.DataSource;

namespace GenLib.Periphery.Scale
{
    public class ScaleElphinstone : ScaleAvery
    {
        public ScaleElphinstone(DataProvider provider) : base(provider, "Elphinstone", ScaleType.Elphinestone) { }
    }

    public class ScaleLoadRiteLR920 : ScaleAvery
    {
        public ScaleLoadRiteLR920(DataProvider provider) : base(provider, "LoadRite LR920", ScaleType.LoadRite920) { }
    }

    public class ScaleIconixLC44 : ScaleAvery
    {
        public ScaleIconixLC44(DataProvider provider) : base(provider, "Iconix LC44", ScaleType.IconixLC44) { }
    }

    public class ScaleDigiSensMetiron : ScaleAvery
    {
        public ScaleDigiSensMetiron(DataProvider provider) : base(provider, "DigiSens Metiron", ScaleType.DigiSensMetiron) { }
    }

    public class ScaleNuweighJAC320SB400 : ScaleAvery
    {
        public ScaleNuweighJAC320SB400(DataProvider provider) : base(provider, "Nuweigh JAC320/SB400", ScaleType.NuweighJAC320SB400) { }
    }

    public class ScaleNuweighJAC350 : ScaleAvery
    {
        public ScaleNuweighJAC350(DataProvider provider) : base(provider, "Nuweigh JAC350", ScaleType.NuweighJAC350) { }
    }
}
