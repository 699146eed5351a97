/*
 * Adds a z coordinate to the two-dimensional point type and provides 3D moves, turns about the
 * three coordinate axes through a given centre, and 3D distance. Each rotation works in one
 * coordinate plane: it shifts the point so the centre lies at the origin, applies the plane
 * rotation and shifts back, leaving the third coordinate unchanged. The methods change the point
 * itself and return it, so calls can be chained.
 */
using System;


namespace ZalvaVia
{
/// <summary>
/// erweitert eine SiPoint-Klasse auf eine 3-dimensionale Punktklasse
/// </summary>
	[Serializable]
	public class SiPoint3d : SiPoint
	{
		double z;
		
		
    
	/// <summary>
	/// Konstruktor mit (0,0,0)
	/// </summary>
	public SiPoint3d()
	{ 
		z = 0;
	}

		/// <summary>
	/// Constructor aus einem SiPoint3d
	/// </summary>
	public SiPoint3d(SiPoint3d p): base(new SiPoint(p.X,p.Y))
	{
		z=p.Z;
	}
		
	/// <summary>
	/// baut eine Kopie des Punkte auf
	/// </summary>
	/// <returns></returns>
	public SiPoint3d Clone()
	{
		return new SiPoint3d(this);
	}

	/// <summary>
	/// Constructor aus Zahlenangabe
	/// </summary>
	/// <param name="xin"></param>
	/// <param name="yin"></param>
	/// <param name="zin"></param>
	public SiPoint3d(double xin, double yin, double zin = 0)
	{
		X = xin;
		Y = yin;
		z = zin;
	}

	/// <summary>
	/// Verschiebung des Punktes um (dx,dy,dz)
	/// </summary>
	/// <param name="dx"></param>
	/// <param name="dy"></param>
	/// <param name="dz"></param>
	/// <returns></returns>
	public SiPoint3d Move(double dx, double dy, double dz)
	{
		X += dx;
		Y += dy;
		Z += dz;
		return this;
	}
		/// <summary>
		/// Punktdrehung um eine Z-Achse und um einen Punkt p in rad
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
	public SiPoint3d RotateZ(SiPoint3d p, double rad)
	{
		// Counter-clockwise turn in the x–y plane; about (0,0,0), rad = π/2 takes (1,0,z) to about
		// (0,1,z).
		double pr = (X-p.X) * Math.Cos(rad) - (Y-p.Y) * Math.Sin(rad);
		double pr1 = (Y-p.Y) * Math.Cos(rad) + (X-p.X) * Math.Sin(rad);
		X = pr + p.X;
		Y = pr1 + p.Y;
		return this;
	}
        /// <summary>
        /// Punktdrehung um eine Y-Achse und um einen Punkt p in rad
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public SiPoint3d RotateY(SiPoint3d p, double rad)
	{
		// Same pattern in the x–z plane; Y is left unchanged.
		double pr = (X-p.X) * Math.Cos(rad) - (Z-p.Z) * Math.Sin(rad);
		double pr1 = (Z-p.Z) * Math.Cos(rad) + (X-p.X) * Math.Sin(rad);
		X = pr + p.X;
		Z = pr1 + p.Z;
		return this;
	}
		/// <summary>
		/// Punktdrehung um eine X-Achse und um einen Punkt p in rad
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public SiPoint3d RotateX(SiPoint3d p, double rad)
	{
		// Here Z acts as the first axis and Y as the second, so rad = π/2 takes (x,0,1) to about
		// (x,1,0).
		double pr = (Z-p.Z) * Math.Cos(rad) - (Y-p.Y) * Math.Sin(rad);
		double pr1 = (Y-p.Y) * Math.Cos(rad) + (Z-p.Z) * Math.Sin(rad);
		Z = pr + p.Z;
		Y = pr1 + p.Y;
		return this;
	}


	/// <summary>
	/// Abstand zu einem anderen Punkt
	/// </summary>
	/// <param name="p"></param>
	/// <returns></returns>
		public double DistanceTo(SiPoint3d p)
		{
			// Full three-dimensional Euclidean distance; from (0,0,0) to (1,2,2) it gives 3.
			return Math.Sqrt((p.X-X)*(p.X-X)+(p.Y-Y)*(p.Y-Y)+(p.Z-Z)*(p.Z-Z));
		}

		public double Z
		{
			get {return z;}
			set {z=value;}
		}
		/// <summary>
		/// Single-precision copy of Z, which loses digits that float cannot hold.
		/// </summary>
		public float Zf
		{
			get {return (float)Z;}
		}
		
	}
}
