/*
 * Declares an event handler signature that receives a StringChangedEvent argument.
 */
namespace OxLogger
{
	public delegate void StringChangedHandler(object sender, StringChangedEvent args);
}
