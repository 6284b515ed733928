namespace ValtaTo.Common
{
    /// <summary>
    /// Puts Indent in front of every line written with WriteLine.
    /// </summary>
    public class StreamIndentedWriter : StreamEscapedWriter
    {
        public StreamIndentedWriter(string path)
            : base(path, false)
        {
        }

        public string Indent { get; set; } = "";

        public override void WriteLine(string value)
        {
            base.WriteLine(Indent + value);
        }
    }
}
