/*
 * Outlines an axis-aligned rectangle through cb, with corners in either order.
 */
using System;

namespace fennorix {
	public partial class Primitives {
		public class Rectangle {
			static public void draw(int x0, int y0, int x1, int y1, Callback cb, object tag) {
				int x, y, _x = Math.Min(x0, x1), _y = Math.Min(y0, y1), x_ = Math.Max(x0, x1), y_ = Math.Max(y0, y1);
				// Draws the full-height side columns, then the top and bottom rows without their
				// corners. The guards keep a zero-width or zero-height box from repeating points,
				// so (3,3)-(3,3) yields one call.
				for (y = _y;     y <= y_;     y++) { cb(_x, y, tag); if (x_ - _x > 0) cb(x_, y, tag); }
				for (x = _x + 1; x <= x_ - 1; x++) { cb(x, _y, tag); if (y_ - _y > 0) cb(x, y_, tag); }
			}
		}
	}
}
