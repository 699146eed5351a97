/*
 * Describes one change to a track's collision data: update a named set with its results and
 * clusters, reset one named set, or reset all sets. Instances are created only through the static
 * factories, which turn empty result input into a reset.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Brimeto.Rw.GedoScan2.Core.CollisionTesting;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting
{
	public sealed class TrackCollisionsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// UpdateSingle carries results and clusters; both reset types leave them null and the
		/// colour at its default.
		/// </summary>
		public enum Type
		{
			UpdateSingle,
			ResetSingle,
			ResetAll
		}

		/// <summary>
		/// Builds the clusters from the results itself; an empty array becomes ResetSingle, and a
		/// null array throws.
		/// </summary>
		public static TrackCollisionsChangedEventArgs SetSingle(string name, Color color,
			CollisionTestResultItem[] results)
		{
			ArgumentNullException.ThrowIfNull(results, nameof(results));

			if (results.Length == 0)
				return ResetSingle(name);

			var clusters = CollisionTestResultItem.CreateClusters(results).ToArray();
			return new TrackCollisionsChangedEventArgs(Type.UpdateSingle, name, color, results, clusters);
		}

		/// <summary>
		/// Takes precomputed clusters and resets only when both arrays are empty, so clusters
		/// without results still produce an update.
		/// </summary>
		public static TrackCollisionsChangedEventArgs SetSingle(string name, Color color,
			CollisionTestResultItem[] results, CollisionTestResultItem[] clusters)
		{
			ArgumentNullException.ThrowIfNull(results, nameof(results));
			ArgumentNullException.ThrowIfNull(clusters, nameof(clusters));

			return results.Length == 0 && clusters.Length == 0
				? ResetSingle(name)
				: new TrackCollisionsChangedEventArgs(Type.UpdateSingle, name, color, results, clusters);
		}

		public static TrackCollisionsChangedEventArgs ResetSingle(string name)
		{
			return new TrackCollisionsChangedEventArgs(Type.ResetSingle, name, default(Color), null, null);
		}

		public static TrackCollisionsChangedEventArgs ResetAll()
		{
			return new TrackCollisionsChangedEventArgs(Type.ResetAll, null, default(Color), null, null);
		}

		private TrackCollisionsChangedEventArgs(Type type, string name, Color color,
			CollisionTestResultItem[] results, CollisionTestResultItem[] clusters)
		{
			EventType = type;
			// Null names become empty, so Name is never null, including for ResetAll.
			Name = name ?? string.Empty;
			Color = color;
			Results = results;
			Clusters = clusters;
		}

		public Type EventType { get; }

		public string Name { get; }

		public Color Color { get; }

		public CollisionTestResultItem[] Results { get; }

		public CollisionTestResultItem[] Clusters { get; }
	}
}
