/*
 * Declares the parsed forms for naming a cube adapter and for a status command aimed at one.
 */
namespace QUASADEX.Commands.Cube.Adapter
{
    /// <summary>
    /// The adapter is named either by a network endpoint template or by a translated identifier.
    /// </summary>
    [Common.SyntaxSpecification(@"
        (
            CubeNetworkEndPointTemplate . Adapter = $ .
        |   
            identifier-with-suffix . Adapter = Translate($) .
        )
    ")]
    public class CubeAdapterReference
    {
        public object Adapter;
    }
    /// <summary>
    /// The adapter, as a translated identifier or a long, must come first. Labels and COMPONENT may
    /// then follow in any order.
    /// </summary>
    [Common.SyntaxSpecification(@"
        (
            identifier-with-suffix . Adapter = Translate($) .
        |
            number . Adapter = MakeLong($) .
        )
        {
            LabelSyntax . WithAction($) .
        |
            COMPONENT identifier-with-suffix . Component = Translate($) .
        }
    ")]
    public class CubeAdapterStatusCommand : CubeAdapterCommand
    {
        /// <summary>
        /// Actions stays null until WithAction first runs. It then creates the list, appends each
        /// label and returns the instance.
        /// </summary>
        public System.Collections.Generic.List<object> Actions;
        public CubeAdapterStatusCommand WithAction(object action)
        {
            Actions = Actions ?? new System.Collections.Generic.List<object>();
            Actions.Add(action);
            return this;
        }
        public object Adapter;
        public object Component;
    }
}
