// The rules in Map.cs that building and drawing the map rest on.
using AlriVex;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// Each test builds its MapCore from config-style text pairs, so these expectations also pin the
/// text format of rings and planets.
/// </summary>
public class MapTests {
	static KeyValuePair<string, string> E(string k, string v) => new KeyValuePair<string, string>(k, v);
	/// <summary>
	/// Ring2 is marked hidden, and the level lookup answers only "known", so every other moon here
	/// gets the info made for a level it can't find.
	/// </summary>
	static MapCore Build(params KeyValuePair<string, string>[] planets) =>
		MapCore.Build(new[] { E("Ring1", "100"), E("Ring2", "300, hidden") }, planets,
			k => k == "known" ? new LevelInfo { Found = true, Locked = false, Price = 400, Risk = "C", Text = "Far." } : null);

	[Fact]
	public void BuildPlacesMoonsOnRingsHiddenOrNotAndSkipsUnknownRings() {
		// Lost names ring 7, which doesn't exist, so it is expected to be left out of Planets.
		var m = Build(E("Hub", "center"), E("Known", "2, 90"), E("Lost", "7, 0"), E("Old", "1, 0, Base, star"), E("Shut", "1, 180, circle"));
		Assert.Equal(new[] { 100f }, m.Rings);
		Assert.Equal((390f, 780f), (m.Center, m.Size));
		Assert.Equal(new[] { "Hub", "Known", "Old", "Shut" }, m.Planets.Select(p => p.Name));
		var (hub, known, old, shut) = (m.Planets[0], m.Planets[1], m.Planets[2], m.Planets[3]);
		Assert.Equal((390f, 390f, true), (hub.X, hub.Y, hub.Hub));
		// Known is on ring 2 (300) at 90°, giving (390, 390 + 300) = (390, 690): angles turn
		// clockwise because GUI y points down.
		Assert.Equal(390, known.X, 3); Assert.Equal(690, known.Y, 3); Assert.Equal(16.15f, known.R, 4);
		// Old is on ring 1 (100) at 0°, so x = 390 + 100 = 490.
		Assert.Equal(11.05f, old.R, 4); Assert.Equal(490, old.X, 3);
		Assert.Equal((true, true, true, true, true), (known.Got, old.Base, old.Star, old.Got, shut.Square));
		Assert.Equal((false, true), (shut.Got, shut.Info.Locked));
	}

	[Fact]
	public void HitTestFindsTheWobbledMoonWithinItsRadiusPlusFour() {
		var m = Build(E("Known", "2, 90"));
		var (wx, wy) = m.Wobble(0, 2);
		// HitTest gets the same last argument as Wobble, so both aim at the wobbled moon: 20 px
		// right is a hit and 20.3 is a miss, since Known's radius 16.15 plus 4 is 20.15.
		Assert.Equal(0, m.HitTest(390 + wx + 20, 690 + wy, 2));
		Assert.Equal(-1, m.HitTest(390 + wx + 20.3f, 690 + wy, 2));
	}

	[Fact]
	public void LayoutFitsTheMapAndTabOrCentresThePair() {
		// At 1920x1080 the 993 square is centred: (1920 − 993) / 2 = 463.5 and (1080 − 993) / 2 =
		// 43.5, and the tab starts after a gap of 19.86, which is 2% of 993.
		Assert.Equal((993, 463.5f, 43.5f, 463.5f + 993 + 19.86f, 397), MapCore.Layout(1920, 1080));
		var (side, x, _, tabX, tabW) = MapCore.Layout(1000, 1000);
		Assert.Equal((676, 270), (side, tabW));
		Assert.Equal(20.24f, x, 3);
		// At 1000x1000 the map and tab are centred as a pair: 20.24 + 676 + 13.52 (2% of 676) =
		// 709.76, and 709.76 + 270 leaves 20.24 on the right.
		Assert.Equal(709.76f, tabX, 3);
	}

	[Fact]
	public void CleanDropsTagsAndCarriageReturnsAndFoldsBlankLines() {
		// Four newlines after the \r fold to two, and the outer spaces are trimmed.
		Assert.Equal("A\n\nB c", MapCore.Clean(" <b>A</b>\r\n\n\n\nB <i>c</i> "));
		Assert.Null(MapCore.Clean(null));
	}

	[Fact]
	public void InfoRowsSkipEmptyValues() {
		var m = Build(E("Hub", "center"), E("Known", "2, 90"));
		var pal = new Palette();
		Assert.Equal(new[] { "KNOWN", "RISK LEVEL", "C", "ROUTE PRICE", "400", "STATUS", "UNLOCKED", "Far." },
			MapCore.Info(m.Planets[1], 400, 1, pal).Select(l => l.Text));
		// Hub has no risk or price, so those rows are expected to be absent, and its missing level
		// text gives "No terminal info.".
		Assert.Equal(new[] { "HUB", "STATUS", "LOCKED", "No terminal info." }, MapCore.Info(m.Planets[0], 400, 1, pal).Select(l => l.Text));
	}

	[Fact]
	public void OverBlendsByCoverageAndDiscEdgesAreHalfCovered() {
		// Half of red over blue gives 127 per channel (255 × 0.5 = 127.5, rounded down), coverage
		// 3 acts as full coverage, and a fully transparent source leaves the pixel as it was.
		Assert.Equal(new Rgba(127, 0, 127), Rgba.Over(new Rgba(0, 0, 255), new Rgba(255, 0, 0), .5f));
		Assert.Equal(new Rgba(255, 0, 0), Rgba.Over(new Rgba(0, 0, 255), new Rgba(255, 0, 0), 3));
		Assert.Equal(default, Rgba.Over(default, new Rgba(255, 0, 0, 0), 1));
		var c = new Canvas(11, 11);
		c.Disc(5.5f, 5.5f, 5, new Rgba(255, 255, 255));
		// On an 11x11 disc of radius 5 centred at 5.5, the centre pixel is opaque, pixel (0, 5)
		// has its centre 0.5 exactly on the edge and is half covered, and the corner is outside.
		Assert.Equal((255, 127, 0), (c.Px[5 * 11 + 5].A, c.Px[5 * 11].A, c.Px[0].A));
	}
}
