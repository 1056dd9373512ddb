/*
 * Pairs a write context with the change radical recorded for it.
 */
using Common;
using DORLERIA.Changes;
using DORLERIA.Interfaces;

namespace DORLERIA.Namespaces;

internal class Notification {
public WriteContext Write {get;}
public ChangeRadical R {get;}
public Notification(WriteContext write, ChangeRadical r) {
	Write = write;
	R = r; }}
