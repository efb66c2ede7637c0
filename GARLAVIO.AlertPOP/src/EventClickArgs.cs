namespace GARLAVIO.AlertPOP
{
	/// <summary>
	/// Class for supplement the data of the IMPopUp box click event.
	/// </summary>
	public class APEventClickArgs 
	{
		private bool _handled;
		private object _id;
		private object _key;

		public APEventClickArgs(object imPopId)
		{
			_id = imPopId;
		}
		public APEventClickArgs(object imPopId, object key)
		{
			_key = key;
			_id = imPopId;
		}
		public  APEventClickArgs()
		{
		}
		/// <summary>
		/// Whether handling the current message.
		/// </summary>
		/// <value>Boolean</value>
		public bool Handled
		{
			get{return _handled;}
			set{_handled = value;}
		}
		/// <summary>
		/// Get current Id.
		/// </summary>
		/// <value>Type : object</value>
		public object Id
		{
			get{return _id;}
		}
		/// <summary>
		/// Get current key.
		/// </summary>
		/// <value>Type : object</value>
		public object Key
		{
			get{return _key;}
		}
	}
	/// <summary>
	/// Class for supplement the data of the IMPopUp box events.
	/// </summary>
	public class APEventArgs 
	{
		private object _id;
		
		public APEventArgs(object imPopId)
		{
			_id = imPopId;
		}
		public APEventArgs()
		{
		}
		/// <summary>
		/// Current id for the window
		/// </summary>
		/// <value>Type : object</value>
		public object Id
		{
			get{return _id;}
		}
	}

}
