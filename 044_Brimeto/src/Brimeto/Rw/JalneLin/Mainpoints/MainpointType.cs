/*
 * Mainpoint types carry explicit integer codes, so stored or exchanged values must keep their
 * numbers rather than their declaration order. The codes -7 to -1 and 0 come before the positive
 * element codes, and the positive range has gaps.
 */
namespace Brimeto.Rw.JalneLin.Mainpoints {
	/// <summary>
	/// Enumeration defining the type of the mainpoint.
	/// </summary>
	public enum MainpointType {
		UNBEKANNT = -7,
		UEENDE = -6,
		UEBEGINN = -5,
		GRADENDE = -4,
		GRADBEGINN = -3,
		ACHSENDE = -2,
		ACHSBEGINN = -1,
		/// <summary>
		/// NONE is 0, so a default-initialised MainpointType is NONE.
		/// </summary>
		NONE = 0,
		/// <summary>
		/// Alignment Element End: Anfang Bogen
		/// </summary>
		BA = 1,
		/// <summary>
		/// Alignment Element End: Ende Bogen
		/// </summary>
		BE = 2,
		/// <summary>
		/// Alignment Element End: Anfang Überhöhung
		/// </summary>
		UA = 3,
		/// <summary>
		/// Alignment Element Befconehle State: Ende Ueberhöhung
		/// </summary>
		UE = 4,
		/// <summary>
		/// Alignment Element Befconehle State: Anfang Überhöhung Bogen
		/// </summary>
		UAB = 5,
		/// <summary>
		/// Alignment Element Befconehle State: Ende Ueberhöhung Bogen
		/// </summary>
		UEB = 6,
		/// <summary>
		/// Alignment Element Befconehle State: Richtpunkt
		/// </summary>
		RP = 7,
		/// <summary>
		/// Alignment Element Befconehle State: Kreismittelpunkt
		/// </summary>
		KS = 8,
		/// <summary>
		/// Alignment Element Befconehle State: Anfang Überh. Gerade
		/// </summary>
		UAS = 9,
		/// <summary>
		/// Alignment Element Befconehle State: Ende Überh. Gerade
		/// </summary>
		UES = 10,
		/// <summary>
		/// Alignment Element Befconehle State: Anfang Übehöhung Linie
		/// </summary>
		UAC = 11,
		/// <summary>
		/// Alignment Element Befconehle State: Ende Überhöhung Linie
		/// </summary>
		UEC = 12,
		/// <summary>
		/// Alignment Element Befconehle State: Bogenweite
		/// </summary>
		BW = 13,
		/// <summary>
		/// Alignment Element Befconehle State: Anfang abh. Überhöhungsrampe
		/// </summary>
		AA = 14,
		/// <summary>
		/// Alignment Element Befconehle State: Ende abh. Überhöhungsrampe
		/// </summary>
		AE = 15,
		/// <summary>
		/// Alignment Element Befconehle State: Nullwinkel
		/// </summary>
		NW = 16,
		/// <summary>
		/// Alignment Element Befconehle State: Gradientenanfang
		/// </summary>
		RA = 17,
		/// <summary>
		/// Alignment Element Befconehle State: Gradientenende
		/// </summary>
		RE = 18,
		/// <summary>
		/// Alignment Element Befconehle State: Gradientenanfang
		/// </summary>
		RAB = 19,
		/// <summary>
		/// Alignment Element Befconehle State: Gradientenende
		/// </summary>
		REB = 20,
		/// <summary>
		/// Alignment Element Befconehle State: Anfang Übeh. S-Kurve
		/// </summary>
		UAss = 21,
		/// <summary>
		/// Alignment Element Befconehle State: Ende Übeh. S-Kurve
		/// </summary>
		UEss = 22,
		/// <summary>
		/// Code 23 is not assigned and the sequence resumes at 24, so arithmetic over neighbouring
		/// codes does not hold across this gap.
		/// </summary>
		RAss = 24,
		REss = 25,
		UAs = 26,
		UEs = 27,
		RAs = 28,
		REs = 29,
		UAwb = 30,
		UEwb = 31,
		RAwb = 32,
		REwb = 33,
		/// <summary>
		/// Codes 34 to 40 are unassigned; this group continues at 41.
		/// </summary>
		UAbs = 41,
		UEbs = 42,
		RAbs = 43,
		REbs = 44,
		RAsins = 45,
		REsins = 46,
		RAcoss = 47,
		REcoss = 48,
		/// <summary>
		/// A separate block from 194 to 200 closes the enum, and 200 is the largest code.
		/// </summary>
		NWoA = 194, // null-angle: beginning, distinguished due to reference rail methodology
		BasisW = 195,
		Schere = 196, // beginn of scissers-crossing within track (latter start allways with BASISW)
		UAcp = 197, // ueberhoehungsanfang des parabolischen Teils der Rampe
		UEcp = 198, // ueberhoehungsende des parabolischen Teils der Rampe
		UAwc = 199, // begin of the constant part of the bending radius, e.g. of a cloid
		UEwc = 200, // end of `` ''
		NO_MAINPOINT = NONE
	}
}
