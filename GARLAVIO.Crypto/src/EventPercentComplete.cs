/*
 * Carries the caller's key and a whole-number percentage, rounded by the engine, to progress
 * handlers.
 */
namespace GARLAVIO.Crypto
{
	public class EventPercentComplete
	{
		private object _key;
		private int _percent;

		public EventPercentComplete(object key, int percent)
		{
			_key		= key;
			_percent	= percent;
		}

		public object Key
		{
			get
			{
				return _key;
			}
		}

		public int Percent
		{
			get
			{
				return _percent;
			}
		}
	}
}
