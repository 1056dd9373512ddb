/*
 * Holds one untyped content object and has no behavior of its own.
 */
namespace QUASADEX.Commands {
    public class CommandTemplate {
        public object Content;
    }
}
