/*
 * Listener options; Tree is a shared instance that includes children.
 */
namespace DORLERIA.Namespaces;
//======================================
//  
//======================================
public class NotifyOptions {
public bool IncludeChildren {get; set;}
public NotifyOptions() {}

public static readonly NotifyOptions Tree = new NotifyOptions() { IncludeChildren = true }; }
