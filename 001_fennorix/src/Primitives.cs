/*
 * Rasterizes shapes on an integer grid without holding any pixels. Each routine works out the
 * points of a line, a flood-filled region or an ellipse outline and passes every point to a
 * caller-supplied Callback, along with an opaque tag that is handed on unchanged. Callers plot,
 * collect or test points inside that callback. Flood fill also asks a CheckCallback whether a
 * point belongs to the region.
 */
using System;
using System.Collections;

namespace fennorix {
	public partial class Primitives {
		public delegate void Callback(int x, int y, object tag);

		public class Line {
			public abstract class ILine { public abstract void draw(int x0, int y0, int x1, int y1, Callback cb, object tag); }

			/// <summary>
			/// Integer Bresenham stepping along the major axis: one coordinate advances on every
			/// point, and the other only when the error term i is positive. Both endpoints are
			/// emitted, max(dx,dy)+1 points in all; e.g. (0,0)-(3,1) has i=-1,1,-3,-1 at the points
			/// (0,0),(1,0),(2,1),(3,1).
			/// </summary>
			private class BresenhamLine : ILine {
				public override void draw(int Ax, int Ay, int Bx, int By, Callback cb, object tag) {
					int dy = Math.Abs(By - Ay);
					int dx = Math.Abs(Bx - Ax);
					
					// Step directions are +1 toward a larger or equal coordinate, so endpoints
					// given in reverse are walked from A back to B.
					int sx = -1; if (Ax <= Bx) sx = -sx;
					int sy = -1; if (Ay <= By) sy = -sy;

					if (dx >= dy) {
						int d = 2 * dy;
						int di = 2 * dy - 2 * dx;
						int i = 2 * dy - dx;
						for (; dx >= 0; dx--) {
							cb(Ax, Ay, tag);
							if (i > 0) {
								Ax = Ax + sx;
								Ay = Ay + sy;
								i = i + di;
							} else {
								Ax = Ax + sx;
								i = i + d;
							}
						}
					} else {
						int d = 2 * dx;
						int di = 2 * dx - 2 * dy;
						int i = 2 * dx - dy;
						for (; dy >= 0; dy--) {
							cb(Ax, Ay, tag);
							if (i > 0) {
								Ax = Ax + sx;
								Ay = Ay + sy;
								i = i + di;
							} else {
								Ay = Ay + sy;
								i = i + d;
							}
						}
					}
				}
			}

			/// <summary>
			/// Creates a new BresenhamLine on every access; it has no fields, so each draw call is
			/// independent.
			/// </summary>
			static public ILine defaultLine { get { return new BresenhamLine(); } }
			
			static public void draw(int x0, int y0, int x1, int y1, Callback cb, object tag) {
				defaultLine.draw(x0, y0, x1, y1, cb, tag);
			}
		}

		public class FloodFill {
			/// <summary>
			/// hash maps an x to the list of y values already visited. A point is recorded before
			/// ccb is asked, so a rejected point is never asked about again. The loop handles the
			/// y-1 neighbour by iterating and recurses on x+1, x-1 and y+1. It stops at the first
			/// visited or rejected point in the column.
			/// </summary>
			static public void _drawSafe(Hashtable hash, int x, int y, CheckCallback ccb, Callback cb, object tag) {
				while (true) {
					ArrayList row = (ArrayList)hash[x];
					if (row == null) {
						row = new ArrayList();
						row.Add(y);
						hash[x] = row;
					} else {
						if (row.Contains(y)) break;
						row.Add(y);
					}
					if (!ccb(x, y, tag)) break;
					cb(x, y, tag);
					_drawSafe(hash, x + 1, y, ccb, cb, tag);
					_drawSafe(hash, x - 1, y, ccb, cb, tag);
					_drawSafe(hash, x, y + 1, ccb, cb, tag);
					y--;
				}
			}

			public delegate bool CheckCallback(int x, int y, object tag);

			static public void drawSafe(int x, int y, CheckCallback ccb, Callback cb, object tag) {
				_drawSafe(new Hashtable(), x, y, ccb, cb, tag);
			}
			
			/// <summary>
			/// Keeps no visited set, so cb must make ccb return false for the point it has just
			/// drawn; otherwise neighbours keep visiting each other again.
			/// </summary>
			static public void draw(int x, int y, CheckCallback ccb, Callback cb, object tag) {
				if (ccb(x, y, tag)) {
					int x0 = x + 1;
					int x1 = x - 1;
					do {
						cb(x, y, tag);
						draw(x0, y, ccb, cb, tag);
						draw(x1, y, ccb, cb, tag);
						draw(x, y + 1, ccb, cb, tag);
						y -= 1;
					} while (ccb(x, y, tag));
				}
			}
		}

		public class Ellipse {
			static public void draw(int x0, int y0, int x1, int y1, Callback cb, object tag) {
				int a, b, a2, b2, xx, yy, yt, xt, tmp;

				int y = Math.Min(y0, y1);
				int h = Math.Max(y0, y1);
				int x = Math.Min(x0, x1);
				int w = Math.Max(x0, x1);
				// Integer halving gives the semi-axes and centre, so an odd extent loses its last
				// column or row; e.g. box (0,0)-(5,2) gives a=2, b=1, centre (2,1), and x=5 is
				// never drawn.
				w = (w - x) / 2;
				int x2 = w + x;
				h = (h - y) / 2;
				int y2 = h + y;
				a = w;
				b = h;
				a2 = a * a;
				b2 = b * b;
				int thr = a2 * 4;
				// A zero semi-axis draws nothing, so a box narrower than 2 in either direction
				// emits no points.
				if ((a != 0 && b != 0)) {
					yt = b2 * 2 + (1 - b * 2) * a2;
					tmp = a2 * b;
					if (tmp >= 0) {
						// First pass starts at the top and bottom and walks x outward from the
						// centre, plotting four mirrored points each step and moving y one step
						// inward whenever the error yt is non-negative; at the start px equals nx,
						// so those points are reported twice.
						int px = x2, nx = x2, py = y2 + b, ny = y2 - b;
						int dyt = (1 - b) * thr, dxt = b2 * 6;
						for (xt = tmp, xx = 0; xx <= xt; ) {
							cb(px, py, tag);
							cb(nx, py, tag);
							cb(px, ny, tag);
							cb(nx, ny, tag);
							if (yt >= 0) {
								yt += dyt;
								py--;
								dyt += thr;
								ny++;
								xt -= a2;
							}
							yt += dxt;
							px++;
							nx--;
							dxt += 4 * b2;
							xx += b2;
						}
					}
					yy = b2 << 2;
					xt = a2 * 2 + (1 - a * 2) * b2;
					tmp = b2 * a;
					if (tmp >= 0) {
						// Second pass starts at the left and right extremes and walks y outward,
						// moving x inward whenever xt is non-negative.
						int px = x2 + a, nx = x2 - a, py = y2, ny = y2;
						int dxt = (1 - a) * yy, dyt = a2 * 6;
						for (yt = tmp, xx = 0; xx <= yt; ) {
							cb(px, py, tag);
							cb(nx, py, tag);
							cb(px, ny, tag);
							cb(nx, ny, tag);
							if (xt >= 0) {
								xt += dxt;
								px--;
								dxt += yy;
								nx++;
								yt -= b2;
							}
							xt += dyt;
							py++;
							ny--;
							dyt += thr;
							xx += a2;
						}
					}
				}
			}
		}
	}
}
