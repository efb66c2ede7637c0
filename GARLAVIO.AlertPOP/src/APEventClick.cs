/*
 * Key is set only by a constructor, while Handled starts false and stays writable.
 */
namespace GARLAVIO.AlertPOP
{
	public class APEventClick
	{
		private bool _handled = false;
		private object _key = null;

		public APEventClick(object key)
		{
			_key = key;
		}
		/// <summary>
		/// Key stays null here.
		/// </summary>
		public APEventClick(){}

		public bool Handled
		{
			get{return _handled;}
			set{_handled = value;}
		}
		public object Key
		{
			get{return _key;}
		}
	}
}
