/*
 * Exception that carries an integer error code, set only by its constructor, alongside the
 * message.
 */
using System;

namespace ManagedSteam.Exceptions {
	[Serializable]
	public class TxnException : Exception {
		private int errorCode;

		public int ErrorCode {
			get { return this.errorCode; }
		}

		public TxnException(int code, string message)
			: base(message) {
			this.errorCode = code;
		}
	}
}
