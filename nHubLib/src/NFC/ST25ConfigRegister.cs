/*
 * Static configuration register numbers; only FTM, at 13, is defined.
 */
namespace nHubLib.NFC;

public enum ST25ConfigRegister
{
	FTM = 13
}
