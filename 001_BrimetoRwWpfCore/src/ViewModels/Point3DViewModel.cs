/*
 * Exposes a 3D point both as a whole and as separate X, Y and Z values for binding. Whichever side
 * changes, the related names are notified so the two views stay in step.
 */
using System;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Wpf.Core.ViewModels;

public class Point3DViewModel : ViewModelBase
{
	private Point3D _point;

	public Point3DViewModel()
	{
	}

	public Point3DViewModel(Point3D point)
	{
		_point = point;
	}

	public Point3DViewModel(double x, double y, double z)
	{
		_point = new Point3D(x, y, z);
	}

	public Point3D Point
	{
		get => _point;
		set
		{
			if (_point != value)
			{
				_point = value;
				OnPropertyChanged();
				//change x, y, z cooredinates
				OnPropertyChanged("X");
				OnPropertyChanged("Y");
				OnPropertyChanged("Z");
			}
		}
	}

	public double X
	{
		get => _point.X;
		set
		{
			// The comparison uses double.Equals, so NaN counts as equal to NaN and setting NaN
			// again raises nothing.
			if (!_point.X.Equals(value))
			{
				// The point is rebuilt from the new X and the current Y and Z, then both X and
				// Point are announced.
				_point = new Point3D(value, Y, Z);
				OnPropertyChanged();
				OnPropertyChanged("Point");
			}
		}
	}

	public double Y
	{
		get => _point.Y;
		set
		{
			if (!_point.Y.Equals(value))
			{
				_point = new Point3D(X, value, Z);
				OnPropertyChanged();
				OnPropertyChanged("Point");
			}
		}
	}

	public double Z
	{
		get => _point.Z;
		set
		{
			if (!_point.Z.Equals(value))
			{
				_point = new Point3D(X, Y, value);
				OnPropertyChanged();
				OnPropertyChanged("Point");
			}
		}
	}

	public override string ToString()
	{
		return _point.ToString();
	}
}
