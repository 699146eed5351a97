/*
 * Wraps the Windows Forms open, save and folder dialogs in one-call static helpers that return the
 * chosen path, or an empty string when the user cancels. Each file helper splits an initial path
 * to seed the dialog's starting folder and file name, ignores any error from that split, and then
 * blocks in ShowDialog. ValidFileLetters checks a name for the characters that Windows reserves in
 * paths.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace SiReferences {
	/// <summary>
	/// Summary description for SiFiles.
	/// </summary>
	public class SiFile
	{
		// show Dialogbox to select File
		// title   : dialog title
		// filter  : string filter = "Beliebige Datei (*)|*|Text-Datei (*.txt)|*.txt|Word-Datei (*.dat)|*.dat"
		// initialPathName: the initial name, returned with a path
		// return  : selected path name
		public static string SelectFileToOpen(string title,string filter,string initialPathName) {
			// The using block disposes the dialog once the chosen name has been read.
			using(OpenFileDialog fd = new OpenFileDialog()) {
				fd.Title = title;
				fd.Filter = filter;
				// Path.GetDirectoryName throws on an empty path or on invalid characters, and the
				// empty catch then leaves the dialog's own defaults in place.
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				// Any result other than OK, such as Cancel, becomes an empty string, so callers
				// test the return value for length zero.
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		/// <summary>
		/// Builds a filter with one entry from the description and the extension, so ("Text",
		/// "txt") gives "Text|*.txt"; ext is expected without a leading point.
		/// </summary>
		public static string SelectFileToOpen(string title,string fileDescr,string ext,string initialPathName) {
			using(OpenFileDialog fd = new OpenFileDialog()) {
				fd.Title = title;
				// DefaultExt is appended when the user types a name without an extension.
				fd.DefaultExt = ext;
				fd.Filter = fileDescr + "|*." + ext;
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		public static string SelectFileToSave(string title,string fileDescr,string ext,string initialPathName) {
			// This overload does not ask before overwriting.
			return SelectFileToSave(title,fileDescr,ext,initialPathName,false);
		}
		public static string SelectFileToSave(string title,string fileDescr,string ext,string initialPathName,bool overwriteprompt) {
			using(SaveFileDialog fd = new SaveFileDialog()) {
				fd.Title = title;
				fd.DefaultExt = ext;
				fd.Filter = fileDescr + "|*." + ext;
				// With overwriteprompt false, an existing file is accepted without a question.
				fd.OverwritePrompt = overwriteprompt;
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		/// <summary>
		/// The helpers with a fixed filter differ only in extension, filter text and title; setting
		/// the title after the initial path does not change the result.
		/// </summary>
		public static string SelectDxfFileToOpen(string initialPathName) {
			using(OpenFileDialog fd = new OpenFileDialog()) {
				fd.DefaultExt = "dxf";
				fd.Filter = "Dxf-Datei|*.dxf";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				fd.Title = "Dxf-Datei laden";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		public static string SelectXmlFileToOpen(string initialPathName){
			using(OpenFileDialog fd = new OpenFileDialog()) {
				fd.DefaultExt = "xml";
				fd.Filter = "XML File|*.xml";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				fd.Title = "Open XML File";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		public static string SelectTTDFileToOpen(string initialPathName){
			using(OpenFileDialog fd = new OpenFileDialog()) {
				fd.DefaultExt = "ttd";
				fd.Filter = "TTD File|*.ttd";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				fd.Title = "Open TTD File";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		public static string SelectXmlOrDxfFileToOpen(string initialPathName) {
			using(OpenFileDialog fd = new OpenFileDialog()) {
				// Two filter entries, and the first one, XML, is selected when the dialog opens,
				// because FilterIndex starts at 1.
				fd.Filter = "Xml-File|*.xml|Dxf-File|*.dxf";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				fd.Title = "Open drawing file";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}		
		public static string SelectXmlFileToSave(string initialPathName){
			using(SaveFileDialog fd = new SaveFileDialog()) {
				fd.DefaultExt = "xml";
				fd.Filter = "XML File|*.xml";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(initialPathName);
					fd.FileName = Path.GetFileName(initialPathName);
				} catch {}
				fd.Title = "Save XML File";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		/// <summary>
		/// Returns false when the text contains any of \ / : * ? " &lt; &gt; |, so a full path with
		/// a folder or drive fails, while empty text passes; a null argument throws on Contains.
		/// </summary>
		public static bool ValidFileLetters(string str) {
			if(str.Contains("\\") || str.Contains("/") || str.Contains(":") ||  str.Contains("*")
			   ||  str.Contains("?") || str.Contains("\"")||  str.Contains("<") ||  str.Contains(">")
			   ||  str.Contains("|"))
				return false;
			return true;
		}
		public static string SelectTrolleyFileToOpen(string fileName){
			using(OpenFileDialog fd = new OpenFileDialog()) {
				fd.DefaultExt = "csv";
				fd.Filter = "Trolley File|*.csv";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(fileName);
					fd.FileName = Path.GetFileName(fileName);
				} catch {}
				fd.Title = "Open Trolley File";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		public static string SelectTrolleyFileToSave(string fileName){
			using(SaveFileDialog fd = new SaveFileDialog()) {
				// Set here explicitly so that the user is asked before an existing file is
				// replaced.
				fd.OverwritePrompt = true;
				fd.DefaultExt = "csv";
				fd.Filter = "Trolley File|*.csv";
				try {
					fd.InitialDirectory = Path.GetDirectoryName(fileName);
					fd.FileName = Path.GetFileName(fileName);
				} catch {}
				fd.Title = "Save Trolley File";
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.FileName;
			}
		}
		/// <summary>
		/// folder preselects the starting folder, and an empty result means the user cancelled, as
		/// with the file helpers.
		/// </summary>
		public static string SelectFolder(string folder, string title) {
			using(FolderBrowserDialog fd = new FolderBrowserDialog()) {
				fd.Description = title;
				fd.SelectedPath = folder;
				if(fd.ShowDialog() != DialogResult.OK) return "";
				return fd.SelectedPath;
			}
		}
	}
}
