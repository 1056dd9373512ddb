/*
 * Wraps one argument of type T in a handle, and when the handle closes the argument is disposed if
 * it implements IDisposable.
 */
using System;

using QUASADEX.StereoTypes;

namespace QUASADEX.Handles
{
  public class GenericHandle<T>
    : Handle
  {
    readonly T _argument;

    public GenericHandle( IExecutionTarget target, T argument )
      : base( target )
    {
      _argument = argument;
    }


    public override StereoType GetKind() => new GenericHandleStereoType();


    protected override object BuildDisplayName() => "GenericHandle(" + typeof(T).Name + ")";

    protected override void Closing()
    {
      // A null argument fails the is test and is skipped. Disposal comes before base.Closing, so
      // the argument goes before the dependencies close.
      if( _argument is IDisposable )
      {
        ( (IDisposable) _argument ).Dispose();
      }

      base.Closing();
    }
  }
}
