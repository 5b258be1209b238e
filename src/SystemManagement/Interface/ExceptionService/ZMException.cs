using System;

namespace CyreZo
{
	/// <summary>
	/// An error of the connection manager, with its code.
	/// </summary>
	public class ZMException : Exception
	{
		private int code;

		public ZMException(int code, string message, Exception inner) : base(message, inner)
		{
			this.code = code;
		}

		public int Code
		{
			get{return code;}
		}
	}
}
