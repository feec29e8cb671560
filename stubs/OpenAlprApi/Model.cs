/*
 * Stand-in for the OpenALPR cloud client's response model: the plates found, each with its
 * confidence and the four corners of its box.
 */
using System.Collections.Generic;
using System.Linq;

namespace OpenAlprApi.Model
{
    public class Coordinate
    {
        public int? X { get; set; }
        public int? Y { get; set; }
        public override string ToString() => $"({X},{Y})";
    }

    public class PlateDetails
    {
        public string Plate { get; set; }
        public decimal? Confidence { get; set; }
        public List<Coordinate> Coordinates { get; set; }
        public override string ToString() => $"{Plate} {Confidence} [{string.Join(" ", Coordinates)}]";
    }

    public class InlineResponse200
    {
        public List<PlateDetails> Results { get; set; }
        public override string ToString() => string.Join("\n", Results.Select(r => r.ToString()));
    }
}
