using System;

namespace Dazzle.Model
{
    /// <summary>
    /// STFMessage is a record holding the data of a message exchanged with the store.
    /// </summary>
    public class STFMessage
    {
        /// <summary>
        /// Plain record; all strings may be null and ErrCode defaults to 0 when not set.
        /// </summary>
        public String SecondaryToken;

        public String ShareFileData;

        public String UserName;
        public String DisplayName;
        public String Address;

        /// <summary>
        /// Error message and code sent from the server
        /// </summary>
        public String ErrMsg;
        /// <summary>
        /// Code paired with ErrMsg.
        /// </summary>
        public int ErrCode;
    }
}
