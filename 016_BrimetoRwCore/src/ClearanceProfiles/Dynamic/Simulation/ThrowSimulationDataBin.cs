/*
 * Collects the left, right, top and bottom throws measured at one reference point of one wagon,
 * each side as its own list of chainage and throw pairs filled during the sweep. When the sweep is
 * done, CreateBinInterpolators turns each side into a linear interpolation over chainage, which
 * the merge in ThrowSimulation evaluates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimeto.Rw.Core.Interpolation.Functions;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Simulation
{
    internal sealed class ThrowSimulationDataBin
        {
            /// <summary>
            /// One list per side, filled separately because Store can skip a side at a step when
            /// neither of its corners projected.
            /// </summary>
            private readonly List<ThrowSimulationDataPoint> _dataL;
            private readonly List<ThrowSimulationDataPoint> _dataR;
            private readonly List<ThrowSimulationDataPoint> _dataT;
            private readonly List<ThrowSimulationDataPoint> _dataB;

            public ThrowSimulationDataBin(string name)
            {
                Name = name;
                _dataL = new List<ThrowSimulationDataPoint>(64);
                _dataR = new List<ThrowSimulationDataPoint>(64);
                _dataT = new List<ThrowSimulationDataPoint>(64);
                _dataB = new List<ThrowSimulationDataPoint>(64);
            }

            public string Name { get; }

            public void StoreLeft(double localChainage, double displacement)
            {
                _dataL.Add(new ThrowSimulationDataPoint(localChainage, displacement));
            }

            public void StoreRight(double localChainage, double displacement)
            {
                _dataR.Add(new ThrowSimulationDataPoint(localChainage, displacement));
            }

            public void StoreTop(double localChainage, double displacement)
            {
                _dataT.Add(new ThrowSimulationDataPoint(localChainage, displacement));
            }

            public void StoreBottom(double localChainage, double displacement)
            {
                _dataB.Add(new ThrowSimulationDataPoint(localChainage, displacement));
            }

            /// <summary>
            /// The order left, right, top, bottom matches the dimension indices the merge uses for
            /// max.
            /// </summary>
            public IInterpolation[] CreateBinInterpolators()
            {
                return new[]
                    {
                        CreateInterpolator(_dataL),
                        CreateInterpolator(_dataR),
                        CreateInterpolator(_dataT),
                        CreateInterpolator(_dataB)
                    };
            }

            private static IInterpolation CreateInterpolator(List<ThrowSimulationDataPoint> data)
            {
                // The lists are sorted in place because the stored chainages are projected corner
                // positions and need not rise in storage order.
                data.Sort((a, b) => a.LocalChainage.CompareTo(b.LocalChainage));
                var capacity = data.Count;
                // At least two throws are required, so every side of every bin must have been
                // filled at two or more steps.
                if (capacity < 2)
                {
                    throw new InvalidOperationException("not enough data");
                }
                double[] xData = new double[capacity + 2];
                double[,] yData = new double[capacity + 2, 1];
                for (var i = 0; i < capacity; i++)
                {
                    xData[i + 1] = data[i].LocalChainage;
                    yData[i + 1, 0] = data[i].Displacement;
                }

                // Index 0 and the last index are padding placed 1 m beyond the first and last
                // chainage, repeating the end values so evaluation just outside the sampled range
                // stays flat.
                xData[0] = xData[1] - 1;
                xData[capacity + 1] = xData[capacity] + 1;
                yData[0, 0] = yData[1, 0];
                yData[capacity + 1, 0] = yData[capacity, 0];
                return new LinearInterpolation(xData, yData);
            }

            /// <summary>
            /// Lists each distinct side count once in ascending order; for example, counts 120,
            /// 120, 118 and 120 read "[118,120]".
            /// </summary>
            public override string ToString()
            {
                // (from) Bin Sizes
                var sortedBinSizes = new[]
                        {
                            _dataL.Count,
                            _dataR.Count,
                            _dataT.Count,
                            _dataB.Count}
                    .Distinct().OrderBy(o => o).ToArray();
                StringBuilder stringBuilder;
                stringBuilder = new StringBuilder()
                    .Append(Name)
                    .Append(" with [")
                    .Append(string.Join(",", sortedBinSizes))
                    .Append("] simulated displacements");
                return stringBuilder.ToString();
            }
        }
}
