/*
 * Serializable data holder with a success flag, a numeric return code, a message and a reserved
 * string, each a plain get/set over a private field. DebuggerStepThrough makes the debugger step
 * over these accessors instead of into them.
 */
using System;

namespace TelteBex {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.SerializableAttribute()]
    public class ServiceResult {

        private bool successField;

        private int retCodeField;

        private string retMsgField;

        private string reservedField;

        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }

        public int RetCode {
            get {
                return this.retCodeField;
            }
            set {
                this.retCodeField = value;
            }
        }

        public string RetMsg {
            get {
                return this.retMsgField;
            }
            set {
                this.retMsgField = value;
            }
        }

        public string Reserved {
            get {
                return this.reservedField;
            }
            set {
                this.reservedField = value;
            }
        }

    }
}
