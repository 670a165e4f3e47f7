namespace FENREREN.Lib.HTTP
{
    /// <summary>
    /// The status line and the body, read as UTF-8 text.
    /// </summary>
    public class Response
    {
        public int status;
        public string message;

        public Response(int status, string message, string text)
        {
            this.status = status;
            this.message = message;
            Text = text;
        }

        public string Text { get; private set; }
    }
}
