/*
 * Exception carrying a TaltaLinStatus; Message returns the text given to the constructor, or the
 * status name when none is given, instead of the base Exception message.
 */
using System;

namespace TelteBex {
    public class TaltaLin : Exception {
        private TaltaLinStatus status;
        public TaltaLinStatus ResponseStatus {
            get { return status; }
        }
        public override string Message {
            get {
                return this._msg;
            }
        }
        private string _msg = "Success";
        public TaltaLin(TaltaLinStatus status, string Message = null)
        {
            this.status = status;
            if (Message == null) {
                this._msg = status.ToString();
            } else {
                this._msg = Message;
            }
        }
    }
}
