/*
 * Checks the drawing primitives by recording, in order, the pixels each one plots through its
 * callback. The tests cover line endpoints and pixel count, rectangle outline and fill against a
 * reference box, ellipse bounds and point symmetry, and the flood-fill region with both the
 * visited-set variant and the paint-based one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fennorix;
using Xunit;

namespace tests {
	public class PrimitivesTests {
		// The pixels that draw plots through its callback, in order.
		static List<(int, int)> Plot(Action<Primitives.Callback> draw) {
			List<(int, int)> points = new List<(int, int)>();
			// The tag is ignored here; only the coordinates are recorded.
			draw((x, y, tag) => points.Add((x, y)));
			return points;
		}

		/// <summary>
		/// Box yields by x and then by y, the same order that OrderBy gives tuples, so sequences
		/// can be compared directly.
		/// </summary>
		static IEnumerable<(int, int)> Box(int x0, int y0, int x1, int y1) {
			for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) yield return (x, y);
		}

		[Theory]
		[InlineData(0, 0, 7, 3)]
		[InlineData(1, 0, 3, 6)]
		[InlineData(7, 5, 0, 1)]
		public void LinePlotsBothEndsAndOnePixelAStep(int x0, int y0, int x1, int y1) {
			// The third case runs right to left and upwards, so the test checks that direction
			// does not matter.
			List<(int, int)> points = Plot(cb => Primitives.Line.draw(x0, y0, x1, y1, cb, null));
			Assert.Equal((x0, y0), points[0]);
			Assert.Equal((x1, y1), points[points.Count - 1]);
			// There is one pixel per step along the longer axis; for (1,0) to (3,6) that is 6 + 1
			// = 7 pixels.
			Assert.Equal(Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0)) + 1, points.Count);
		}

		[Fact]
		public void RectangleDrawsTheOutlineAndRectFillTheBoxEachPixelOnce() {
			// The corners are given in reverse; the 5 by 4 outline has 20 - 6 = 14 pixels, and a
			// duplicate would break the sequence match.
			Assert.Equal(Box(1, 1, 5, 4).Where(p => p.Item1 == 1 || p.Item1 == 5 || p.Item2 == 1 || p.Item2 == 4),
				Plot(cb => Primitives.Rectangle.draw(5, 4, 1, 1, cb, null)).OrderBy(p => p));
			// A zero-width rectangle must give its single column of 4 pixels once each, not once
			// for each side.
			Assert.Equal(Box(2, 0, 2, 3), Plot(cb => Primitives.Rectangle.draw(2, 0, 2, 3, cb, null)).OrderBy(p => p));
			Assert.Equal(Box(1, 0, 4, 3), Plot(cb => Primitives.RectFill.draw(4, 3, 1, 0, cb, null)).OrderBy(p => p));
		}

		[Fact]
		public void EllipseLiesInItsBoxSymmetricAboutItsCentre() {
			// The box spans x 0 to 10 and y 2 to 8 with centre (5,5), so each point (x,y) needs
			// its mirror (10 - x, 10 - y).
			List<(int, int)> points = Plot(cb => Primitives.Ellipse.draw(10, 2, 0, 8, cb, null));
			Assert.All(points, p => {
				Assert.InRange(p.Item1, 0, 10);
				Assert.InRange(p.Item2, 2, 8);
				Assert.Contains((10 - p.Item1, 10 - p.Item2), points);
			});
			Assert.Contains((0, 5), points);
			Assert.Contains((5, 2), points);
			// A box only one pixel wide is expected to plot nothing.
			Assert.Empty(Plot(cb => Primitives.Ellipse.draw(0, 0, 1, 8, cb, null)));
		}

		[Fact]
		public void FloodFillFillsExactlyTheWalledRegionOnce() {
			string[] rows = {
				"########",
				"#...#..#",
				"#.#.#..#",
				"#...####",
				"#####..#",
			};
			(int, int)[] region = { (1, 1), (1, 2), (1, 3), (2, 1), (2, 3), (3, 1), (3, 2), (3, 3) };
			// Only rows is read here and never changed, so drawSafe must stop revisits itself; the
			// region is the 8 dots ringing the '#' at (2,2), while the dots beyond the wall at x =
			// 4 stay out.
			Assert.Equal(region, Plot(cb => Primitives.FloodFill.drawSafe(2, 1, (x, y, tag) => rows[y][x] == '.', cb, null)).OrderBy(p => p));

			// A mutable copy is made because draw needs its callback to paint 'o', so that a
			// painted pixel fails the check.
			char[][] grid = rows.Select(r => r.ToCharArray()).ToArray();
			Assert.Equal(region, Plot(cb => Primitives.FloodFill.draw(2, 1, (x, y, tag) => grid[y][x] == '.', (x, y, tag) => { grid[y][x] = 'o'; cb(x, y, tag); }, null)).OrderBy(p => p));
		}
	}
}
