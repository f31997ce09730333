/*
 * Supplies the application's full and compact names through IAppNames.
 */
using driver_config_common;

namespace Elvotra
{
	public class TPPNames : IAppNames
	{
		public string AppName { get; } = "EVDARIA Production Programmer";
		public string AppNameCompact { get; } = "EVDARIA/GardeTro";
	}
}
