/*
 * Serializable weight units for scale readings; Kg is the zero value and therefore the default.
 */
using System;

namespace GenLib.Periphery.Scale
{
    [Serializable]
    public enum UnitOfMessure
    {
        Kg, /* Kilogram */
        Lb, /* Pound */
        Ton, /* American Ton (2000 lbs) */
        Tonne, /* Metric Ton (1000 kgs) */
        Gramme, /* GRAMME */
        Unknown,
        Metric, /* a unit system, weighed in Kg */
        Kilogram = Kg,
        T = Tonne,
        t = Tonne,
    }
}
