/*
 * Replacement for the common types of the absent survey engine (SurvComCE.CCommon): a 3D
 * coordinate and the reader of the design files into element lists. The file layouts are the
 * ones part 044 writes (AlignmentExport, AstCalcAlignment): .tdt eight columns (station, east,
 * north, bearing in gon, element code, length or parameter, start and end radius), .hdt three
 * columns (station, height, radius) after a count line, .udt six columns (station, lateral
 * distance and cant left, lateral distance and cant right, element code), .spa three columns
 * (station, widening left and right). Numbers are read with a point or a comma as separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SurvComCE.CAlignmStruct;

namespace SurvComCE.CCommon
{
    public class Coo3D
    {
        public double dEast;
        public double dNorth;
        public double dHeight;
    }

    public class AlignmentdataHandling
    {
        public List<HorAlignment> HorizontalAlignmentList = new List<HorAlignment>();
        public List<VertAlignment> VertikalAlignmentList = new List<VertAlignment>();
        public List<CantAlignment> CantAlignmentList = new List<CantAlignment>();

        public void GetHorizontalAlignmentListFromTDT(string file)
        {
            HorizontalAlignmentList = ReadTdt(file);
        }

        public void GetVerticalAlignmentListFromHDT(string file)
        {
            VertikalAlignmentList = ReadHdt(file);
        }

        public void GetCantAlignmentListFromUDT(string file)
        {
            CantAlignmentList = ReadUdt(file);
        }

        internal static double Num(string s)
        {
            return double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static List<string[]> Rows(string file, int columns)
        {
            var rows = new List<string[]>();
            foreach (var line in File.ReadAllLines(file))
            {
                var t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == columns)
                    rows.Add(t);
            }
            return rows;
        }

        /// <summary>
        /// Reads the horizontal elements; zero-length straights (such as the all-zero first line)
        /// are left out.
        /// </summary>
        internal static List<HorAlignment> ReadTdt(string file)
        {
            var list = new List<HorAlignment>();
            foreach (var t in Rows(file, 8))
            {
                var e = new HorAlignment(Num(t[0]), Num(t[1]), Num(t[2]), Num(t[3]) * Math.PI / 200.0,
                    (AlignmentElement)int.Parse(t[4], CultureInfo.InvariantCulture), Num(t[5]), Num(t[6]), Num(t[7]));
                if (e.Element == AlignmentElement.EQULITYLONG || e.Element == AlignmentElement.EQULITYSHORT)
                {
                    e.Parameter = e.Length;
                    e.Length = 0;
                }
                if (e.Element == AlignmentElement.LINE && e.Length == 0)
                    continue;
                list.Add(e);
            }
            return list;
        }

        internal static List<VertAlignment> ReadHdt(string file)
        {
            var list = new List<VertAlignment>();
            foreach (var t in Rows(file, 3))
                list.Add(new VertAlignment(Num(t[0]), Num(t[1]), Num(t[2])));
            return list;
        }

        internal static List<CantAlignment> ReadUdt(string file)
        {
            var list = new List<CantAlignment>();
            foreach (var t in Rows(file, 6))
                list.Add(new CantAlignment(Num(t[0]), Num(t[2]), Num(t[1]), Num(t[4]), Num(t[3]),
                    (AlignmentElement)int.Parse(t[5], CultureInfo.InvariantCulture)));
            return list;
        }

        internal static List<GaugeExpansion> ReadSpa(string file)
        {
            var list = new List<GaugeExpansion>();
            foreach (var t in Rows(file, 3))
                list.Add(new GaugeExpansion { Station = Num(t[0]), ExpansionLeft = Num(t[1]), ExpansionRight = Num(t[2]) });
            return list;
        }
    }
}
