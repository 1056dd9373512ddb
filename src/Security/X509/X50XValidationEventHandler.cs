using System;

namespace Security.X509
{
    // declare a validation event handler.
    public delegate void X50XValidationEventHandler(Object sender, X50XValidationEventArgs args);
}
