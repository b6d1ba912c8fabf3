/*
 * Says whether file naming targets a single file or a sequence; zero means Unset.
 */
namespace RenreVia.Base
{
	public enum FileNameProviderModes
	{
		Unset = 0,
		SingleFile = 1,
		Sequence = 2
	}
}
