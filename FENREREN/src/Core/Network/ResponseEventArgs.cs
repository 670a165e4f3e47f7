using System;

namespace FENREREN.Core.Network
{
	/// <summary>
	/// Http responses are sent back to http client as ResponseEventArgs type which cantain dictionary objects.
	/// </summary>
	public class ResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Property names mirror the response fields, so renaming them changes what gets filled.
        /// </summary>
        public ResponseEventArgs() { }
		public string error                         { get; set; }
		public string exception                     { get; set; }
		public string status                        { get; set; }
		public string[] messaages                   { get; set; }
	}
}
