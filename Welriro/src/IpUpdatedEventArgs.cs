/*
 * Carries the client address read from the server reply to IpUpdated handlers; Address is set
 * after construction.
 */
using System;

namespace Welriro
{
	public class IpUpdatedEventArgs : EventArgs
	{
		#region Fields

		private string _address;

		#endregion

		#region Properties

		public string Address
		{
			get { return _address; }
			set { _address = value; }
		}

		#endregion

		#region Ctor
		public IpUpdatedEventArgs()
		{
		}
		#endregion
	}
}
