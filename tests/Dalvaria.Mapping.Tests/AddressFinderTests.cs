/*
 * The map control's address finder behind the licence check, on the fixture suburb.
 */
using System;
using System.Linq;
using Cydelio;
using Dalvaria.Mapping;
using Xunit;

public class AddressFinderTests
{
    [Fact]
    public void Parse_Find_ReverseFind_AndStreetNameOnly()
    {
        // Each test builds its own form, control and synchronisation context, and disposes them at
        // the end.
        using (var site = new MapSite())
        {
            AddressFinder finder = site.Map.AddressFinder;
            // Parsing splits the unit "3" from the number "12" at the slash, and shortens "Street"
            // to the type "St".
            mvAddressMatch parsed = finder.Parse("3/12 King Street, Fairview NSW");
            Assert.Equal(new[] { "3", "12", "King", "St", "Fairview", "NSW" },
                new[] { parsed.sPrefix, parsed.sNumber, parsed.sStreetName, parsed.sStreetType, parsed.sLocality, parsed.sState });

            mvAddressMatch found = finder.Find("12 King St, Fairview NSW", null, true).Single();
            Assert.Equal(100, found.nRank);
            Assert.Equal(-33.8553, found.oPt.nLat, 6);
            // Longitude is only checked to lie within a range, while latitude is matched exactly.
            Assert.InRange(found.oPt.nLong, 151.2053, 151.2073);
            // Another locality is no exact match, but a close one.
            Assert.Empty(finder.Find("12 King St, Elsewhere NSW", null, true));
            // Passing false as the third argument allows close matches. The wrong locality then
            // still finds the house, but ranked 90 instead of 100.
            Assert.Equal(90, finder.Find("12 King St, Elsewhere NSW", null, false).Single().nRank);

            // A reverse lookup from the matched point gives the same house back.
            mvAddressMatch back = finder.Find(found.oPt).Single();
            Assert.Equal("12 King St", back.sNumber + " " + back.sStreetName + " " + back.sStreetType);

            mvLatLongPos centre;
            Assert.Equal("Park Ave", finder.FindStreetNameOnly(new mvLatLongPos(-33.8530, 151.2108), out centre));
            Assert.Equal(151.2107, centre.nLong, 6);

            // The second lookup starts before the first is done; each callback gets its own.
            mvAddressMatch[] async = null, async2 = null;
            // Results come back through callbacks. Pump runs the message loop until both callbacks
            // are set, or for 3 s.
            finder.FindAsyn("50 Hill Rd Fairview", null, r => async = r);
            finder.FindAsyn("12 King St Fairview", null, r => async2 = r);
            Assert.True(MapSite.Pump(3000, () => async != null && async2 != null));
            Assert.Equal("50 Hill", async.Single().sNumber + " " + async.Single().sStreetName);
            Assert.Equal("12 King", async2.Single().sNumber + " " + async2.Single().sStreetName);
        }
    }

    [Fact]
    public void AddressNotInTheData_GivesNoMatch()
    {
        using (var site = new MapSite())
        {
            AddressFinder finder = site.Map.AddressFinder;
            // An unknown number on a known street gets no match, and so does a known number on an
            // unknown street, even when close matches are allowed.
            Assert.Empty(finder.Find("999 King St, Fairview NSW", null, false));
            Assert.Empty(finder.Find("12 Nowhere St, Fairview NSW", null, false));
            Assert.Empty(finder.Find(new mvLatLongPos(-33.90, 151.30)));
            mvLatLongPos centre;
            // With no street near the point, the result is null and centre is mvLatLongPos.Empty.
            Assert.Null(finder.FindStreetNameOnly(new mvLatLongPos(-33.8530, 151.2090), out centre));
            Assert.Equal(mvLatLongPos.Empty, centre);
        }
    }
}
