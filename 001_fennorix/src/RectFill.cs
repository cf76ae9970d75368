/*
 * Fills an axis-aligned rectangle by calling cb for every grid point row by row, with corners in
 * either order and both edges inclusive.
 */
using System;

namespace fennorix {
	public partial class Primitives {
		public class RectFill {
			static public void draw(int x0, int y0, int x1, int y1, Callback cb, object tag) {
				int x, y, _x = Math.Min(x0, x1), _y = Math.Min(y0, y1), x_ = Math.Max(x0, x1), y_ = Math.Max(y0, y1);
				for (y = _y; y <= y_; y++) for (x = _x; x <= x_; x++) cb(x, y, tag);
			}
		}
	}
}
