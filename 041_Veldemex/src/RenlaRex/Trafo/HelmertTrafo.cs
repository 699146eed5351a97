using System;
using System.Collections.Generic;
using RenlaRex;

/***************************************************************
 * Class 'HelmertTrafo'
 * 
 * Computes the Helmert transformation between given Points in an
 * arbitrary coordinate reference system (CRS) and their
 * identical points in another CRS.
 * 
 * ---------------------------------------------------------------
 * Functions:
 * 
 *   		 public HelmertTrafo(List<Point> sysAlt, 
 *   		 		       List<Point> sysNeu, double fixedScale)
 *   Constructor with a fixed scale factor for the transformation.
 * 
 * 		 public HelmertTrafo(List<Point> sysAlt, 
 * 		 			List<Point> sysNeu)
 *   Constructor with no fixed scale factor for the transformation
 *   (the scale factor is computed).
 * 
 *         double Y0
 *   Returns the offset of the origin in y-direction of the CRS1 in 
 *   the CRS2 system.
 * 
 *         double X0
 *   Returns the offset of the origin in x-direction of the CRS1 in 
 *   the CRS2 system.
 * 
 *         double Scale
 *   Returns the scale factor of the transformation.
 * 
 *         double Orientation
 *   Returns the orientation of the x-axis of CRS1 in CRS2.
 * 
 * 	   double StandardDeviationScale
 *   Returns the standard deviation of the scale factor.
 * 
 *   	   double StandardDeviationOrientation
 *   Returns the standard deviation of the orientation.
 * 
 *   	   double [,] Residuals
 *   Returns a double array at which each line contains the
 *   residuals (v_y and v_x) for every point.
 */
namespace RenlaRex.Trafo
{
   /// <summary>
   /// Generic system-point class
   /// </summary>
   public class Point
   {
      /// <summary>
      /// attribute point-ID
      /// </summary>
      public string ID { get; set; }

      /// <summary>
      /// attribute y-coordinate
      /// </summary>
      public double Y { get; set; }

      /// <summary>
      /// attribute x-coordinate
      /// </summary>
      public double X { get; set; }

      /// <summary>
      /// attribute z-coordinate
      /// </summary>
      public double Z { get; set; }

      /// <summary>
      /// attribute description/code
      /// </summary>
      public string Code { get; set; }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="id"></param>
      /// <param name="y"></param>
      /// <param name="x"></param>
      /// <param name="z"></param>
      /// <param name="code"></param>
      public Point(string id, double y, double x, double z, string code)
      {
         ID = id;
         Y = y;
         X = x;
         Z = z;
         Code = code;
      }
   };

   /*
    * We want to find out th transformations 'scale', 'orientation' and
    * translation 'x0' and 'y0' of a coordinate grid into another one. Let 
    * one grid's origin be the ordinate point ([0]0/0).
    *
    * Reference: s. Fischer (1973): Zur rechnerischen Behandlung der 
    * 	Ähnlichkeitstransformation. Zeitschrift für Vermessungswesen,
    * 	98, pp. 421-44
    *
    * Key: Method of Least Squares (MLS)
    */
   public class HelmertTrafo
   {
      // list of old coordinate system points
      List<Point> sysAlt;

      // list of new coordinate system points
      List<Point> sysNeu;

      // list of identical old systam points
      List<Point> sysAltIdent;

      // list of identical new system poitns
      List<Point> sysNeuIdent; 

      // list of those points, that are only in old system
      List<Point> sysAltTrans; 

      // standard deviation of the scale factor
      double s_m = Double.NaN; 

      double scale;

      // standard deviation of orientation
      double s_ori = Double.NaN;

      // orientation angle
      double ori = Double.NaN;

      // y-offset
      double y0 = Double.NaN;

      // x-offset
      double x0 = Double.NaN;
      
      // residuals 'v_y' and 'v_x'
      double [,] residuals = new double [0, 0];


      /// <summary>
      /// constructor of class 'HelmertTrafo'
      /// </summary>
      /// <param name="sysAlt"></param>
      /// <param name="sysNeu"></param>
      /// <param name="fixedScale"></param>
      public HelmertTrafo(List<Point> sysAlt, List<Point> sysNeu,
                           double fixedScale)
      {
         this.sysAlt = sysAlt;
         this.sysNeu = sysNeu;
         this.scale = fixedScale;
         sysAltIdent = new List<Point> ();
         sysNeuIdent = new List<Point> ();
         sysAltTrans = new List<Point> ();
         calc();
      }


      /// <summary>
      /// constructor of class 'HelmertTrafo'
      /// </summary>
      /// <param name="sysAlt"></param>
      /// <param name="sysNeu"></param>
      public HelmertTrafo(List<Point> sysAlt, List<Point> sysNeu)
         : this (sysAlt, sysNeu, Double.NaN)
      {
      }

      /// <summary>
      /// performs the calculation og the Helmert transformation and
      /// stores the computed parameters in the respective class
      /// attributes
      /// </summary>
      private void calc()
      {
         try
         {
            // flag
            bool found = false;

            // stores the number of identical points
            int numOfIdent = 0;

            // number of unknown parameters
            int numOfReqPara = 4;

            // center y of old system
            double ySchwerAlt = 0;

            // center x of old system	
            double xSchwerAlt = 0;
            
            // center y of new system
            double ySchwerNeu = 0;

            // center x of new system
            double xSchwerNeu = 0;

            // sum of squares
            double zsr = 0;

            for (int i = 0; i < sysAlt.Count; i++)
            {
               for (int j = 0; j < sysNeu.Count; j++)
               {
                  if (sysAlt[i].ID.Equals(sysNeu[j].ID))
                  {
                     sysAltIdent.Add(new Point(sysAlt[i].ID, sysAlt[i].Y,
                           sysAlt[i].X, sysAlt[i].Z, sysAlt[i].Code));
                     sysNeuIdent.Add(new Point(sysNeu[j].ID, sysNeu[j].Y,
                           sysNeu[j].X, sysNeu[j].Z, sysNeu[j].Code));
                     numOfIdent++;
                     found = true;
                     break;
                  }
               }

               if (!found)
                  sysAltTrans.Add(sysAlt[i]);

               found = false;
            }

            for (int i = 0; i < numOfIdent; i++)
            {
               ySchwerNeu += sysNeuIdent[i].Y;
               xSchwerNeu += sysNeuIdent[i].X;

               ySchwerAlt += sysAltIdent[i].Y;
               xSchwerAlt += sysAltIdent[i].X;
            }
            
            // center y of new system
            ySchwerNeu /= numOfIdent;
            
            // center x of new system
            xSchwerNeu	/= numOfIdent;
            
            // center y of old system
            ySchwerAlt /= numOfIdent;
            
            // center x of old system
            xSchwerAlt /= numOfIdent;

            zsr = 0;
   
            // outer cycle to move the centers of both systems into the origin
            for (int i = 0; i < numOfIdent; i++)
            {
               sysNeuIdent[i].Y = sysNeuIdent[i].Y - ySchwerNeu;
               sysNeuIdent[i].X = sysNeuIdent[i].X - xSchwerNeu;

               sysAltIdent[i].Y = sysAltIdent[i].Y - ySchwerAlt;
               sysAltIdent[i].X = sysAltIdent[i].X - xSchwerAlt;
               
               // sum of squares of the old system
               zsr = zsr + (sysAltIdent[i].Y * sysAltIdent[i].Y) +
                     (sysAltIdent[i].X * sysAltIdent[i].X);
            }

            
            // inits matrix A
            Matrix matrixA = new Matrix (2 * numOfIdent, 2);
            
            // init matrix I
            Matrix matrixI = new Matrix(2 * numOfIdent, 1);
            
            // fill matrix I
            for (int i = 0; i < numOfIdent; i++)
            {
               matrixI[2 * i, 0] = -1 * sysNeuIdent[i].Y;
               matrixI[2 * i + 1, 0] = -1 * sysNeuIdent[i].X;
            }

            // fill matrix A
            for (int i = 0; i < numOfIdent; i++)
            {
               matrixA[2 * i, 0] = -1 * sysAltIdent[i].Y;
               matrixA[2 * i, 1] = -1 * sysAltIdent[i].X;
               matrixA[2 * i + 1, 0] = -1 * sysAltIdent[i].X;
               matrixA[2 * i + 1, 1] = sysAltIdent[i].Y;
            }
            
            // findout transposed matrix of A
            Matrix matrixAT = matrixA.Transpose();

            // compute matrix X
            Matrix matrixX = (matrixAT * matrixA).Invert() * (matrixAT
                  * matrixI);

            // findout A and B
            double a = matrixX[0, 0];
            double b = matrixX[1, 0];

            // calc scale
            double s_m_temp = Math.Sqrt(a * a + b * b);

            // if scale is fixed, old y- and x-parameter have to be changed
            if (!Double.IsNaN(scale))
            {
               a = a * scale / s_m_temp;
               b = b * scale / s_m_temp;

               matrixX[0, 0] = a;
               matrixX[1, 0] = b;

               numOfReqPara = 3;
            }
            else
               scale = s_m_temp;

            // calc orientation
            ori = (Math.Atan(b / a));

            if (a < 0)
               ori = ori + Math.PI;
            else if (a >= 0 && ori < 0)
               ori = ori + (2 * Math.PI);
            else if (a.Equals(0) && b.Equals(0))
               ori = 0;

            // find out matrix V
            Matrix matrixV = matrixA * matrixX - matrixI;
            int matrixVLength = 2 * numOfIdent;
            int redundancy = matrixVLength - numOfReqPara;

            if (redundancy > 0)
            {
               Matrix matrixVT = matrixV.Transpose();
               Matrix matrixVTV = matrixVT * matrixV;

               // calc standard deviation
               double vari = Math.Sqrt(matrixVTV[0, 0] / (redundancy));

               s_m = vari / Math.Sqrt(zsr);
               s_ori = vari / s_m_temp / Math.Sqrt(zsr);
            }

            // calc y-offset
            this.y0 = ySchwerNeu - a * ySchwerAlt - b * xSchwerAlt;
            
            // calc x-offset
            this.x0 = xSchwerNeu - a * xSchwerAlt + b * ySchwerAlt;

            // find out residuals
            residuals = new double [numOfIdent, 2];
          
            for (int i = 0; i < numOfIdent; i++)
            {
               residuals[i, 0] = matrixV[2 * i, 0];
               residuals[i, 1] = matrixV[2 * i + 1, 0];
            }
         }
         catch { }
      }

      /// <summary>
      /// Returns 'y0'.
      /// </summary>
      /// <returns>
      /// 'y0'
      /// </returns>
      public double Y0
      {
         get
         {
            return y0;
         }
      }
      
      /// <summary>
      /// Returns 'x0'.
      /// </summary>
      /// <returns>
      /// 'x0'
      /// </returns>
      public double X0
      {
         get
         {
            return x0;
         }
      }

      /// <summary>
      /// Returns 'scale'.
      /// </summary>
      /// <returns>
      /// 'scale'
      /// </returns>
      public double Scale
      {
         get
         {
            return scale;
         }
      }

      /// <summary>
      /// Returns 'ori'.
      /// </summary>
      /// <returns>
      /// 'ori'
      /// </returns>
      public double Orientation
      {
         get
         {
            return ori;
         }
      }

      /// <summary>
      /// Returns 's_m'.
      /// </summary>
      /// <returns>
      /// 's_m'
      /// </returns>
      public double StandardDeviationScale
      {
         get
         {
            return s_m;
         }
      }

      /// <summary>
      /// Returns 's_ori'.
      /// </summary>
      /// <returns>
      /// 's_ori'
      /// </returns>
      public double StandardDeviationOrientation
      {
         get
         {
            return s_ori;
         }
      }

      /// <summary>
      /// Returns 'residuals'.
      /// </summary>
      /// <returns>
      /// 'residuals'
      /// </returns>
      public double[,] Residuals
      {
         get
         {
            return residuals;
         }
      }
   }
}
