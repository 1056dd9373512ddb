/*
 * Wraps a target object together with a method or a field/property member as an invocable
 * reference. Prepare converts the arguments at once through RuntimeArgumentConverter and returns a
 * delegate that performs the call or assignment later. Conversion errors therefore surface during
 * preparation, while invocation errors surface when the delegate runs.
 */
using System;
using System.Linq;
using System.Reflection;

using Common;

using QUASADEX.Language.Converters;

namespace QUASADEX.Language
{
    public class ObjectMethodReference : QUASADEX.Interfaces.IObjectInvoke
    {
        private readonly MethodInfo _method;
        private readonly object _obj;

        public ObjectMethodReference(object obj, MethodInfo method)
        {
            _method = method;
            _obj = obj;
        }

        public Func<object> Prepare(IExecutionContext ec, object[] arguments)
        {
            arguments = RuntimeArgumentConverter.ConvertArguments(ec, _method.GetParameters(), arguments);
            return () => 
            {
                try
                {
                    // The arguments were already converted against the method's parameters before
                    // the delegate was built. A count mismatch is logged with the method and
                    // target type names and then rethrown unchanged.
                    return _method.Invoke(_obj, arguments);
                }
                catch (TargetParameterCountException x)
                {
                    Common.Log.CreateError().WithHeader("E2059-18: method " + _method.Name.Quote(QuoteFormat.General) + " on " + _obj.GetType().Name.SQLIDQuote() + " failed [" + x.GetType().Name + "]:").WithExceptionData(x).Submit();
                    throw;
                }
            };
        }
    }

    public class ObjectPropertyReference : QUASADEX.Interfaces.IObjectInvoke
    {
        private object Target { get; }
        private FieldOrPropertyMember Member { get; }

        public ObjectPropertyReference(object to, FieldOrPropertyMember member)
        {
            Target = to ?? throw new ArgumentNullException();

            Member = member ?? throw new ArgumentNullException();
        }

        public Func<object> Prepare(IExecutionContext ec, object[] arguments)
        {
            // Only the first argument is used, and an empty array makes First throw. The delegate
            // assigns the member on Target and returns null.
            var argument = RuntimeArgumentConverter.ConvertArgument(ec, arguments.First());
            return () =>
            {
                Member.SetValue(Target, argument);
                return null;
            };
        }
    }
}
