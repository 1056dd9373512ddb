/*
 * Concrete namespace on Namespace0Z whose IsPreferredRepository answers false for every
 * repository.
 */
using Common;
using DORLERIA.Extensions;
using DORLERIA.Changes;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Namespaces.Implementation;

namespace DORLERIA.Namespaces;
//======================================
//  
//======================================
public class RootNamespace : Namespace0Z {
public RootNamespace() : base() {}

protected override bool IsPreferredRepository(object repository) { return false; }}
