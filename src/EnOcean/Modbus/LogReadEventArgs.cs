using System;

namespace Nortaza.Gateway.EnOcean.Modbus
{

    /// <summary>
    /// Represents data that describe a log read event.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class LogReadEventArgs : EventArgs
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="LogReadEventArgs"/> class.
        /// </summary>
        public LogReadEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the last rx log time.
        /// </summary>
        /// <value>
        /// The rx log time.
        /// </value>
        public DateTime RxLogTime { get; set; }

        /// <summary>
        /// Gets or sets the last tx log time.
        /// </summary>
        /// <value>
        /// The tx log time.
        /// </value>
        public DateTime TxLogTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the log should be read again.
        /// </summary>
        /// <value>
        ///   <c>true</c> if log should be read again; otherwise, <c>false</c>.
        /// </value>
        public bool ReadAgain { get; set; }

    }

}
