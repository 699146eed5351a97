/*
 * An immutable type, name and value triple read from scan metadata; ToString renders it as "type
 * name = value".
 */
namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin.Main
{
	public class VelnonorAttribute
	{
		public VelnonorAttribute(string type, string name, string value)
		{
			Type = type;
			Name = name;
			Value = value;
		}

		public string Type { get; }
		public string Name { get; }
		public string Value { get; }

		public override string ToString()
		{
			return string.Format(
				"{0} {1} = {2}", Type, Name, Value);
		}
	}
}
