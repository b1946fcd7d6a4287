/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace IxneVia.Client.API
{
	public delegate void APIAction();
}
