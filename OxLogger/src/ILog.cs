/*
 * Declares write-only message properties for four severity levels.
 */
namespace OxLogger
{
	public interface ILog
	{
		string InfoMessage { set; }

		string WarningMessage { set; }

		string ErrorMessage { set; }

		string CriticalMessage { set; }
	}
}
