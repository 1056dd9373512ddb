/*
 * Carries a URL to translate and a FromSession flag that is false by default.
 */
namespace QUASADEX.Commands.Session
{
    public class SessionUrlTranslateCommand
    {
        public string URL;

        public bool FromSession = false;
    }
}
