/*
 * Holds one recognition outcome: either Error is set, or the plate text, its confidence and its
 * corner points as filled in by a provider.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ANPRLib
{
    public class AnprResult
    {
        public string Error { get; set; }

        public string PlateNumber { get; set; }

        public decimal Confidence { get; set; }

        public List<Point> Coordinates { get; } = new List<Point>();

        public override string ToString() => $"[PlateNum: \"{PlateNumber}\", Confidence: {Confidence}]";
    }
}
