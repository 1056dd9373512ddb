/*
 * Declares a builder for creating an Anchor. The With methods take actor, storage, anchor, readers
 * and anchors to bind to. Each returns an IAnchorCreateOperation so calls can be chained, and
 * Execute returns the resulting Anchor.
 */
using System;
using System.Collections.Generic;

using Common;
using Common.Collections;
using Security;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Interfaces.Operations
{
    [Common.ObjectFactoryAttribute]
    public interface IAnchorCreateOperation
    {
        IAnchorCreateOperation WithActor(Object argument);

        IAnchorCreateOperation WithStorage(Object argument);
        
        IAnchorCreateOperation WithAnchor(Object argument);

        IAnchorCreateOperation WithReaders(IEnumerable<object> arguments);
        
        IAnchorCreateOperation WithBindToAnchors(IEnumerable<object> arguments);

        Anchor Execute();
    }
}
