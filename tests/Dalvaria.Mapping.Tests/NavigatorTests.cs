/*
 * The map control's navigator behind the licence check, on the fixture suburb: stop order, route
 * turns, progress along the route as the vehicle moves, and arrival.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydelio;
using Dalvaria.Mapping;
using Xunit;

public class NavigatorTests
{
    [Fact]
    public void Route_OptimisedStops_Turns_ProgressAndArrival()
    {
        using (var site = new MapSite())
        {
            Navigator nav = site.Map.Navigator;
            AddressFinder finder = site.Map.AddressFinder;
            // Exact matching plus Single() means each stop address must match exactly once in the
            // fixture data.
            foreach (string stop in new[] { "5 George St", "90 Queen St", "50 Harbour Rd", "95 George St", "50 Hill Rd" })
                nav.WayPoints.Add(finder.Find(stop + " Fairview NSW", null, true).Single());
            FindRouteResults ready = null;
            nav.RouteReady += (s, e) => ready = (FindRouteResults)e;
            // Passing true lets the route reorder the stops. The result arrives through the
            // message loop, which is why Pump waits for RouteReady.
            nav.BeginFindRoute(true);
            Assert.True(MapSite.Pump(5000, () => ready != null));

            // Nearest next stop along the streets, from the first.
            Assert.Equal(new[] { "5 George", "50 Harbour", "50 Hill", "95 George", "90 Queen" },
                nav.WayPoints.Select(w => w.sNumber + " " + w.sStreetName));
            mvTurn[] turns = nav.RouteTurns;
            // Each turn type is shown without its "mvNAVTURN_" prefix. The list ends with the
            // arrival on Queen St.
            Assert.Equal(new[] { "LEFT Harbour Rd", "LEFT King St", "LEFT Hill Rd", "LEFT George St", "UTURN George St", "RIGHT Hill Rd", "RIGHT Queen St", "DESTINATION_STRAIGHT Queen St" },
                turns.Select(t => t.eTurnType.ToString().Substring("mvNAVTURN_".Length) + " " + t.sStreetName));
            // The leg lengths add up to the whole route, 3200 to 3300 m.
            Assert.InRange(turns.Sum(t => t.nMetresFromLastTurn), 3200, 3300);
            // The route's bounds are the same fixture-suburb corners as the entire-map view.
            Assert.Equal(-33.8508, nav.RouteRect.oTopLeft.nLat, 6);
            Assert.Equal(151.2053, nav.RouteRect.oTopLeft.nLong, 6);
            Assert.Equal(-33.8598, nav.RouteRect.oBottomRight.nLat, 6);
            Assert.Equal(151.2161, nav.RouteRect.oBottomRight.nLong, 6);

            // 100 m down Harbour Rd: the next turn is into King St, 400 m ahead.
            int updates = 0;
            nav.ProgressUpdated += (s, e) => updates++;
            // 100 / 111319.49 turns 100 m into degrees of latitude. Subtracting moves the fix
            // south, matching heading 180 down Harbour Rd.
            var fix = new mvGPSPos { oPt = new mvLatLongPos(-33.8508 - 100 / 111319.49, 151.2053), nHeading = 180 };
            nav.GpsPosCalibrated = fix;
            nav.GpsPos = fix;
            // ProgressUpdated is raised through the message loop, so Pump waits until it has fired
            // at least once.
            Assert.True(MapSite.Pump(2000, () => updates > 0));
            Assert.Equal(mvNavigateTurnType.mvNAVTURN_LEFT, nav.NextTurn.Value.eTurnType);
            Assert.Equal("King St", nav.NextTurn.Value.sStreetName);
            Assert.InRange(nav.DistToNextTurn, 395, 405);
            // The distance left to the destination is checked within a 100 m window.
            Assert.InRange(nav.GetRouteProgress().nMetresToDest, 3050, 3150);

            // Along Queen St to 20 m before the last stop: arrival, and the route is cancelled.
            bool arrived = false;
            nav.DestinationReached += (s, e) => arrived = true;
            mvLatLongPos dest = nav.WayPoints.Last().oPt;
            foreach (double back in new[] { 100.0, 50, 20 })
            {
                // back / 92430 turns metres into degrees of longitude, placing the fixes 100, 50
                // and 20 m east of the last stop. Heading 270 faces west towards it.
                fix = new mvGPSPos { oPt = new mvLatLongPos(dest.nLat, dest.nLong + back / 92430), nHeading = 270 };
                nav.GpsPosCalibrated = fix;
                nav.GpsPos = fix;
            }
            // No Pump runs between the fixes and this check. So DestinationReached is raised while
            // GpsPos is being set.
            Assert.True(arrived);
            // After arrival there is no next turn, because the route has been cancelled.
            Assert.Null(nav.NextTurn);
        }
    }

    [Fact]
    public void Arrival_WhenAFixLandsExactlyOnTheLastStop()
    {
        using (var site = new MapSite())
        {
            Navigator nav = site.Map.Navigator;
            foreach (string stop in new[] { "50 Hill Rd", "90 Queen St" })
                nav.WayPoints.Add(site.Map.AddressFinder.Find(stop + " Fairview NSW", null, true).Single());
            bool ready = false, arrived = false;
            nav.RouteReady += (s, e) => ready = true;
            nav.DestinationReached += (s, e) => arrived = true;
            // Passing false keeps the stops in the given order.
            nav.BeginFindRoute(false);
            Assert.True(MapSite.Pump(5000, () => ready));
            mvLatLongPos dest = nav.WayPoints.Last().oPt;
            foreach (double back in new[] { 50.0, 0 })
            {
                var fix = new mvGPSPos { oPt = new mvLatLongPos(dest.nLat, dest.nLong + back / 92430), nHeading = 270 };
                nav.GpsPosCalibrated = fix;
                nav.GpsPos = fix;
                // A fix 50 m out does not count as arrival, but a fix exactly on the stop does.
                Assert.Equal(back == 0, arrived);
            }
        }
    }

    [Fact]
    public void Optimise_GivesEachStopItsPlace_AndNoStopsGiveNone()
    {
        using (var site = new MapSite())
        {
            // The first two points are the suburb's corners. The third shares the first point's
            // longitude.
            var stops = new[] { new mvLatLongPos(-33.8508, 151.2053), new mvLatLongPos(-33.8598, 151.2161), new mvLatLongPos(-33.8553, 151.2053) };
            mvOptimisePos[] order = site.Map.Navigator.Optimise(stops, 5);
            // nOptimisedPos gives each input its place in the order. The first point stays 0, the
            // third becomes 1 and the second comes last.
            Assert.Equal(new[] { 0, 2, 1 }, order.Select(o => o.nOptimisedPos));
            // The results keep the input points in their original order, carrying each one's
            // optimised place alongside.
            Assert.Equal(stops, order.Select(o => o.oPt));
            // With no stops, the result is empty.
            Assert.Empty(site.Map.Navigator.Optimise(new mvLatLongPos[0], 5));
        }
    }
}
