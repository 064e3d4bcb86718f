/*
 * Dynamic configuration register numbers for GPO_Ctrl_Dyn, EH_CTRL_Dyn and MB_CTRL_Dyn; the gaps
 * between them are undefined.
 */
namespace nHubLib.NFC;

public enum ST25DynamicConfigRegister
{
	GPO_Ctrl_Dyn = 0,
	EH_CTRL_Dyn = 2,
	MB_CTRL_Dyn = 13
}
