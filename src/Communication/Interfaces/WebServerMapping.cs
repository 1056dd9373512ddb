namespace Communication.Interfaces
{
    /// <summary>
    /// A web session manager assigns mapping values of this type to web sessions..   This enables
    /// a proxy (for example FOBX-> FOSPX) to select a possible session,
    /// </summary>
    public class WebServerMapping
    {
        /// <summary>
        /// ServerIdentifier is the value returned by Enlist, and Priority is copied from the
        /// manifest.
        /// </summary>
        public string URL;

        public byte[] ServerIdentifier;

        public Communication.Interfaces.WebSessionSupport SessionSupport;

        public double Priority;
    }
}
