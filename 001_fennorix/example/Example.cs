using System;

namespace fennorix {
	// Draws each primitive onto a character grid through the callback, then prints the grid.
	class Example {
		static void Main() {
			char[,] grid = new char[12, 44];
			Primitives.RectFill.draw(0, 0, 43, 11, (x, y, tag) => grid[y, x] = '.', null);
			// The tag handed to draw comes back to the callback: here, the character to plot.
			Primitives.Callback plot = (x, y, tag) => grid[y, x] = (char)tag;
			Primitives.FloodFill.CheckCallback empty = (x, y, tag) => x >= 0 && y >= 0 && x < 44 && y < 12 && grid[y, x] == '.';

			Primitives.Line.draw(0, 11, 9, 0, plot, '/');
			Primitives.Rectangle.draw(11, 1, 20, 10, plot, '#');
			Primitives.RectFill.draw(22, 1, 27, 10, plot, '=');
			Primitives.Ellipse.draw(30, 0, 42, 10, plot, 'o');
			// drawSafe keeps its own set of visited pixels; draw relies on its callback painting,
			// so that a painted pixel fails the check.
			Primitives.FloodFill.drawSafe(36, 5, empty, plot, '~');
			Primitives.FloodFill.draw(15, 5, empty, plot, '+');

			for (int y = 0; y < 12; y++) {
				for (int x = 0; x < 44; x++) Console.Write(grid[y, x]);
				Console.WriteLine();
			}
		}
	}
}
