/*
 * Clears every subkey below two fixed HKEY_LOCAL_MACHINE keys; the second key is tried only if the
 * first one succeeds.
 */
namespace Brimeto.Rw.IO.RegistryWin
{
	public static class RegistryClearBT
	{
		public static bool ClearBTConnections()
		{
			return RegistryAccess.HKLM_DeleteAllSubKeys(@"Software\Microsoft\Bluetooth\Serial\Ports") &&
				   RegistryAccess.HKLM_DeleteAllSubKeys(@"Software\Microsoft\Bluetooth\Device");
		}
	}
}
