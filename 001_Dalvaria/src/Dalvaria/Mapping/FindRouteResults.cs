/*
 * A planned route as the navigator hands it on: its turns, the lat/long rectangle around it and
 * the points of its line.
 */
using System;
using Cydelio;

namespace Dalvaria.Mapping
{
    public class FindRouteResults : EventArgs
    {
        public mvTurn[] Turns;
        public mvLatLongRect LatLongRect;
        public mvLatLongPos[] Points;
    }
}
