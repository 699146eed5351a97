/*
 * Lays out up to five elements by the constraints "North", "South", "East", "West" and "Center"
 * (any other constraint counts as Center): North and South take their preferred height across the
 * full width, West and East their preferred width between them, and Center the rest.
 */
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms
{
	/// <summary>
	/// Parts are stored by constraint key, so adding a second element under the same constraint
	/// replaces the first.
	/// </summary>
	public class BorderLayout : ILayoutManager
	{
		public const string North = "North";
		public const string South = "South";
		public const string East = "East";
		public const string West = "West";
		public const string Center = "Center";

		private readonly Dictionary<string, ILayoutable> parts = new Dictionary<string, ILayoutable>();
		/// <summary>
		/// The area comes from SetLocation and SetSize and is read only by Layout, so both should
		/// be set before Layout is called.
		/// </summary>
		private Point location;
		private Size size;

		public void AddLayoutable(ILayoutable l, object constraints)
		{
			// A null or non-string constraint gives a null key, and that also falls through to
			// Center.
			string key = constraints as string;
			if (key != North && key != South && key != East && key != West)
				key = Center;
			parts[key] = l;
		}

		public void RemoveLayoutable(ILayoutable l)
		{
			// Iterates over a copy because removing entries while enumerating the dictionary
			// itself would throw; every key holding l is removed.
			foreach (KeyValuePair<string, ILayoutable> kv in new List<KeyValuePair<string, ILayoutable>>(parts))
				if (kv.Value == l)
					parts.Remove(kv.Key);
		}

		public void RemoveAll()
		{
			parts.Clear();
		}

		/// <summary>
		/// Returns null when no element sits under the key.
		/// </summary>
		private ILayoutable Part(string key)
		{
			ILayoutable l;
			return parts.TryGetValue(key, out l) ? l : null;
		}

		public Size GetMinimumSize()
		{
			return Sum(p => p.GetMinimumSize());
		}

		public Size GetMaximumSize()
		{
			// The layout sets no upper bound on its size.
			return new Size(int.MaxValue, int.MaxValue);
		}

		public Size GetPreferredSize()
		{
			return Sum(p => p.GetPreferredSize());
		}

		/// <summary>
		/// Width is the widest of North, South and the sum of the middle row; height is North plus
		/// South plus the tallest middle part. For North 100x20, South 80x10, West 30x50 and Center
		/// 60x40, the result is 100x80.
		/// </summary>
		private Size Sum(Func<ILayoutable, Size> get)
		{
			Size n = Part(North) != null ? get(Part(North)) : Size.Empty;
			Size s = Part(South) != null ? get(Part(South)) : Size.Empty;
			Size w = Part(West) != null ? get(Part(West)) : Size.Empty;
			Size e = Part(East) != null ? get(Part(East)) : Size.Empty;
			Size c = Part(Center) != null ? get(Part(Center)) : Size.Empty;
			int width = Math.Max(Math.Max(n.Width, s.Width), w.Width + c.Width + e.Width);
			int height = n.Height + s.Height + Math.Max(c.Height, Math.Max(w.Height, e.Height));
			return new Size(width, height);
		}

		/// <summary>
		/// Parts take their share in the order North, South, West, East, then Center, and each is
		/// clipped to what is left. With a height of 100, North 30 and South 80, South gets 70 and
		/// Center gets a height of 0.
		/// </summary>
		public void Layout()
		{
			int top = location.Y, bottom = location.Y + size.Height;
			int left = location.X, right = location.X + size.Width;
			ILayoutable p;
			if ((p = Part(North)) != null)
			{
				int h = Math.Min(p.GetPreferredSize().Height, bottom - top);
				Place(p, left, top, right - left, h);
				top += h;
			}
			if ((p = Part(South)) != null)
			{
				int h = Math.Min(p.GetPreferredSize().Height, bottom - top);
				Place(p, left, bottom - h, right - left, h);
				bottom -= h;
			}
			if ((p = Part(West)) != null)
			{
				int w = Math.Min(p.GetPreferredSize().Width, right - left);
				Place(p, left, top, w, bottom - top);
				left += w;
			}
			if ((p = Part(East)) != null)
			{
				int w = Math.Min(p.GetPreferredSize().Width, right - left);
				Place(p, right - w, top, w, bottom - top);
				right -= w;
			}
			if ((p = Part(Center)) != null)
				Place(p, left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Layout runs after the location and size are set, so a nested layout fills the new area.
		/// </summary>
		private static void Place(ILayoutable p, int x, int y, int w, int h)
		{
			p.SetLocation(new Point(x, y));
			p.SetSize(new Size(w, h));
			p.Layout();
		}

		public void SetSize(Size s)
		{
			size = s;
		}

		public void SetLocation(Point p)
		{
			location = p;
		}
	}
}
