namespace Brimeto.Rw.JalneLin.Mainpoints {
	/// <summary>
	/// Enumeration defining the class (type) of the mainpoint
	/// </summary>
	public enum MainpointClass : byte {
		/// <summary>
		/// The horizontal mainpoint class
		/// </summary>
		Horizontal = 1,

		/// <summary>
		/// The vertical mainpoint class
		/// </summary>
		Vertical = 2,

		/// <summary>
		/// The cant mainpoint class
		/// </summary>
		Cant = 3,

		HorizontalAlignment = Horizontal,

		HeightOfAlignment = Vertical,
	}
}
