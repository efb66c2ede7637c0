/*
 * Declares the handler signatures for completion, error and progress events. Browsable(false)
 * keeps them out of the designer's property grid.
 */
using System.ComponentModel;

namespace GARLAVIO.Crypto
{
	[Browsable(false)]
	public delegate void EventCompleteEventHandler(object sender, EventComplete e);

	[Browsable(false)]
	public delegate void EventErrorEventHandler(object sender, EventError e);

	[Browsable(false)]
	public delegate void EventPercentCompleteEventHandler(object sender, EventPercentComplete e);
}
