/*
 * Holds 3D points with colours as a list and derives summary points from it: CalcMinMax and Clone
 * fill the bounding corners and box centre, and CalcMinMax also fills the centroid. SortByAngle,
 * ThinPListe and Clone return new lists of copied points and leave this list alone, while MoveXY,
 * PolarXY and RotateXY change the stored points in place and return this list for chaining.
 * ReadTTDFile replaces the contents with records read from a binary file. The summary fields are
 * not serialized, so after deserialization they stay null until CalcMinMax runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace SiGraphic
{
	[Serializable]
	public class PointXYZCList : List<PointXYZC>
	{
		[NonSerialized]
		public PointXYZC Pmin;
		[NonSerialized]
		public PointXYZC Pmax;
		[NonSerialized]
		public PointXYZC Pcen;
		[NonSerialized]
		public PointXYZC Pgravity;

		public PointXYZCList() { }

		/// <summary>
		/// Keeps indices 0, n, 2n… and skips a trailing partial group; with Count 10 and n 3 the
		/// loop needs i &lt; 8, so it copies indices 0, 3 and 6. Index 0 is always kept, which is
		/// why it seeds the bounds. Pgravity is not set on the copy.
		/// </summary>
		public PointXYZCList Clone(int nthPixel = 1)
		{
			PointXYZCList plist = new PointXYZCList();
			if (Count == 0) return plist;
			plist.Pmin = new PointXYZC(this[0]);
			plist.Pmax = new PointXYZC(this[0]);
			for (int i = 0; i < Count - nthPixel + 1; i+=nthPixel)
			{
				PointXYZC p = this[i];
				plist.Pmin.X = Math.Min(p.X, plist.Pmin.X);
				plist.Pmin.Y = Math.Min(p.Y, plist.Pmin.Y);
				plist.Pmin.Z = Math.Min(p.Z, plist.Pmin.Z);
				plist.Pmax.X = Math.Max(p.X, plist.Pmax.X);
				plist.Pmax.Y = Math.Max(p.Y, plist.Pmax.Y);
				plist.Pmax.Z = Math.Max(p.Z, plist.Pmax.Z);
				plist.Add(new PointXYZC(p)); 
			}
			plist.Pcen = new PointXYZC();
			plist.Pcen.X = (plist.Pmin.X + plist.Pmax.X) / 2;
			plist.Pcen.Y = (plist.Pmin.Y + plist.Pmax.Y) / 2;
			plist.Pcen.Z = (plist.Pmin.Z + plist.Pmax.Z) / 2;
			return plist;
		}

		public void CalcMinMax()
		{
			// An empty list returns here and keeps whatever bounds it had before.
			if (Count == 0) return;
			Pmin = new PointXYZC(this[0]);
			Pmax = new PointXYZC(this[0]);
			Pgravity = new PointXYZC(0, 0, 0, Color.Empty);
			foreach (PointXYZC p in this)
			{
				Pmin.X = Math.Min(p.X, Pmin.X);
				Pmin.Y = Math.Min(p.Y, Pmin.Y);
				Pmin.Z = Math.Min(p.Z, Pmin.Z);
				Pmax.X = Math.Max(p.X, Pmax.X);
				Pmax.Y = Math.Max(p.Y, Pmax.Y);
				Pmax.Z = Math.Max(p.Z, Pmax.Z);
				// Coordinates are summed as floats, so large clouds lose precision before the
				// division below.
				Pgravity.X += p.X;
				Pgravity.Y += p.Y;
				Pgravity.Z += p.Z;
			}

			Pcen = new PointXYZC();
			Pcen.X = (Pmin.X + Pmax.X) / 2;
			Pcen.Y = (Pmin.Y + Pmax.Y) / 2;
			Pcen.Z = (Pmin.Z + Pmax.Z) / 2;
			Pgravity.X /= Count;
			Pgravity.Y /= Count;
			Pgravity.Z /= Count;
		}

		/// <summary>
		/// Orders the points by their polar angle around the origin in [0, 2π), using an O(n²)
		/// exchange sort on a copy.
		/// </summary>
		public PointXYZCList SortByAngle(bool posDir, double startAngle)
		{
			startAngle = SiReferences.SiAngle.AddAngle(startAngle);
			List<double> anglist = new List<double>();
			PointXYZCList plist = Clone(1);
			foreach (PointXYZC p in plist)
			{
				double a = Math.Atan2(p.Y, p.X);
				if (a < 0)
				{
					a += 2 * Math.PI;
				}

				anglist.Add(a);
			}

			for (int i = 0; i < plist.Count - 1; i++)
			{
				for (int j = i + 1; j < plist.Count; j++)
				{
					if (anglist[j] < anglist[i])
					{
						PointXYZC pTemp = plist[i];
						plist[i] = plist[j];
						plist[j] = pTemp;
						double aTemp = anglist[i];
						anglist[i] = anglist[j];
						anglist[j] = aTemp;
					}
				}
			}

			if (startAngle == 0)
			{
				if (!posDir)
				{
					plist.Reverse();
				}
				return plist;
			}

			PointXYZCList plist2 = new PointXYZCList();
			// Appending a second copy lets the window below wrap past 2π; indices sindex to sindex
			// + Count − 1 always stay within the doubled list.
			plist.AddRange(plist.Clone(1));
			int sindex = -1; //初めてstartAngleを超えたインデックス
			for (int i = 0; i < anglist.Count; i++)
			{
				if (anglist[i] >= startAngle)
				{
					sindex = i;
					break;
				}
			}

			// If no angle reaches startAngle, the output starts at index 0, the smallest angle.
			sindex = Math.Max(0, sindex);
			for (int i = sindex; i < sindex + this.Count; i++)
			{
				plist2.Add(new PointXYZC(plist[i]));
			}

			if (!posDir)
			{
				plist2.Reverse();
			}

			return plist2;
		}

		/// <summary>
		/// Keeps the first point met in each gridSize × gridSize XY cell, so the order of the list
		/// decides which point survives. The box is clamped to ±maxdist and padded by two cells on
		/// each side.
		/// </summary>
		public PointXYZCList ThinPListe(double gridSize, double maxdist)
		{
			PointXYZCList plist = new PointXYZCList();
			if (Count == 0) return plist;
			CalcMinMax();

			double xmin = Math.Max(Pmin.X, - maxdist) - 2 * gridSize;
			double ymin = Math.Max(Pmin.Y, - maxdist) - 2 * gridSize;
			double xmax = Math.Min(Pmax.X, maxdist) + 2 * gridSize;
			double ymax = Math.Min(Pmax.Y, maxdist) + 2 * gridSize;
			int sizex = 0;
			int sizey = 0;
			try
			{
				sizex = (int)((xmax - xmin) / gridSize);
				sizey = (int)((ymax - ymin) / gridSize);
			}
			catch (Exception)
			{
				return plist;
			}
			if (sizex > 50000000) return plist;
					
			// The grid is handled in strips of divlen rows, so each array has at most 100,000,000
			// cells. Example: sizex 20000 and sizey 12000 give divlen 5000 and divnum 3.
			int divlen = Math.Min(sizey, 100000000  / sizex);
			int divnum = sizey / divlen;
			if (divnum * divlen < sizey) divnum++;

			for (int t = 0; t < divnum; t++)
			{
				bool[,] array = null;
				try
				{
					array = new bool[sizex, divlen];
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
					return plist;
				}
				// Each strip rescans every point and keeps only those whose row falls inside it.
				double sy = ymin + divlen * t * gridSize;
				foreach(PointXYZC p in this)
				{
					int x = (int)((p.X - xmin) / gridSize);
					if (x < 0 || x >= sizex) continue;
					int y = (int)Math.Floor((p.Y - sy) / gridSize);
					if (y < 0 || y >= divlen) continue;
					if (array[x,y] == false)
					{
						array[x, y] = true;
						plist.Add(new PointXYZC(p));
					}
				}
			}
			GC.Collect();
			return plist;

		}

		public void ReadTTDFile(string filename, int nth , ref string errmsg)
		{
			this.Clear();
			errmsg = "";

			FileStream fs = null;
			try
			{
				fs = File.OpenRead(filename);
			}
			catch (Exception ex)
			{
				errmsg = ex.Message;
				return;
			}

			// Each record is 22 bytes. X, Y and Z are floats at offsets 8, 12 and 16, and the
			// brightness is a UInt16 at offset 20 cut to its low byte. A length that is not a
			// multiple of 22 is rejected.
			int fieldSize = 22;
			if (fs.Length / fieldSize * fieldSize != fs.Length)
			{
				errmsg = "Error filelength!";
				fs.Close();
				return;
			}
			int chunk = 100000;

			byte[] buf = new byte[fieldSize * chunk];

			nth = Math.Max(1, nth);
			while (true)
			{
				int onBufRead = fs.Read(buf, 0, fieldSize * chunk);
				if (onBufRead <= 0) break;
				int p = onBufRead / fieldSize;
				// The nth stepping restarts in every chunk of 100,000 records, so record 0 of each
				// chunk is always kept.
				for (int i = 0; i < p - nth + 1; i+=nth)
				{
					PointXYZC pC = new PointXYZC();
					int j = i * fieldSize;
					pC.X = BitConverter.ToSingle(buf, j + 8);
					pC.Y = BitConverter.ToSingle(buf, j + 12);
					pC.Z = BitConverter.ToSingle(buf, j + 16);
					int bright =(byte) BitConverter.ToUInt16(buf, j + 20);
					pC.C = Color.FromArgb(bright, bright, bright);
					this.Add(pC);
				}
			}
			fs.Close();
		}

		public class ZCompareUp : IComparer<PointXYZC>
		{
			public int Compare(PointXYZC it1, PointXYZC it2)
			{
				if (it1.Z > it2.Z)
				{
					return 1;
				}
				else
				{
					if (it1.Z < it2.Z)
					{
						return -1;
					}
				}
				return 0;
			}
		}
		public class ZCompareDown : IComparer<PointXYZC>
		{
			public int Compare(PointXYZC it1, PointXYZC it2)
			{
				if (it1.Z > it2.Z)
				{
					return -1;
				}
				else
				{
					if (it1.Z < it2.Z)
					{
						return 1;
					}
				}
				return 0;
			}
		}
		/// <summary>
		/// Sorts by ascending Z. List.Sort is not stable, so points with equal Z can change order.
		/// </summary>
		public void SortZ()
		{
			Sort(new ZCompareUp());
		}

		public void SortZ(bool down)
		{
			if (!down)
			{
				Sort(new ZCompareUp());
			}
			else
			{
				Sort(new ZCompareDown());
			}
		}

		/// <summary>
		/// Appends copies of at most the first n points of list.
		/// </summary>
		public void AddRange(PointXYZCList list, int n)
		{
			int onAdd = Math.Min(list.Count, n);
			for(int i = 0; i < onAdd; i++)
			{
				Add(new PointXYZC(list[i]));
			}
		}

		public PointXYZCList MoveXY(double dx, double dy)
		{
			foreach(PointXYZC p in this)
			{
				p.MoveXY(dx, dy);
			}
			return this;
		}

		public PointXYZCList PolarXY(double rad, double dist)
		{
			foreach (PointXYZC p in this)
			{
				p.PolarXY(rad, dist);
			}
			return this;
		}

		public PointXYZCList RotateXY(PointXYZC prot, double rad)
		{
			foreach (PointXYZC p in this)
			{
				p.RotateXY(prot, rad);
			}
			return this;
		}
	}

	[Serializable]
	public class PointXYZC
	{
		public float X;
		public float Y;
		public float Z;

		public Color C = Color.Black;

		public PointXYZC() { }

		public PointXYZC(PointXYZC p)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
			C = p.C;
		}

		public PointXYZC(float x, float y, float z, Color c = default)
		{
			X = x;
			Y = y;
			Z = z;
			C = c;
		}

		public PointXYZC(PointF p)
		{
			X = p.X;
			Y = p.Y;
			Z = 0;
			C = Color.Black;
		}

		public double DistanceXYTo(PointXYZC p)
		{
			return Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
		}

		public double DistanceXYZTo(PointXYZC p)
		{
			return Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
		}

		public double AngleXYTo(PointXYZC p)
		{
			return SiReferences.SiAngle.AddAngle(Math.Atan2((float)(p.Y - Y), (float)(p.X - X)));
		}

		public PointXYZC MoveXY(double dx, double dy)
		{
			X += (float)dx;
			Y += (float)dy;
			return this;
		}

		public PointXYZC PolarXY(double rad, double dist)
		{
			X += (float)(dist * Math.Cos(rad));
			Y += (float)(dist * Math.Sin(rad));
			return this;
		}

		/// <summary>
		/// Turns the point counterclockwise by rad around p in the XY plane, leaving Z unchanged.
		/// Around the origin, (1,0) with π/2 gives rx = 0 and ry = 1.
		/// </summary>
		public PointXYZC RotateXY(PointXYZC p, double rad)
		{
			double rx = (X - p.X) * Math.Cos(rad) - (Y - p.Y) * Math.Sin(rad);
			double ry = (Y - p.Y) * Math.Cos(rad) + (X - p.X) * Math.Sin(rad);
			X = (float)(rx + p.X);
			Y = (float)(ry + p.Y);
			return this;
		}

		public PointF PointF
		{
			get { return new PointF(X, Y); }
		}

	}
}
