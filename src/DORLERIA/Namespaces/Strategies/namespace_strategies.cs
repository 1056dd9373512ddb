/*
 * Conflict strategies that compare two change radicals, ra and rb, and choose skip, update or
 * replace. Default decides by change time, Copy by change time and content digest, Update is Copy
 * without its delete conversion, and Force always replaces. MergeDirectories is false only for
 * Default.
 */
using System;
using DORLERIA.Changes;
using DORLERIA.Streams;
using Common;

namespace DORLERIA.Namespaces.Strategies {
//=====================================================
// 
//=====================================================
public class DefaultNamespaceComparerStrategy : NamespaceComparerStrategy {
public override bool MergeDirectories { get {return false; } }

/// <summary>
/// Equal times skip; a newer ra updates, or skips when rb is a namespace; an older ra or a missing
/// time replaces. E.g. ra 10, rb 5, rb a file gives update; ra 5, rb 10 gives replace.
/// </summary>
public override NamespaceComparerActionCode ResolveConflict(ChangeRadical ra,  ChangeRadical rb) {
	NamespaceComparerActionCode actcode;
	if(ra.ChangeTime.HasValue && rb.ChangeTime.HasValue) {
		if(ra.ChangeTime.Value == rb.ChangeTime.Value)
			actcode = NamespaceComparerActionCode.skip;
		else
		if( ra.ChangeTime.Value > rb.ChangeTime.Value)
			if(rb.Kind==Template.Namespace)
				actcode = NamespaceComparerActionCode.skip;
			else
				actcode = NamespaceComparerActionCode.update;
		else
			actcode = NamespaceComparerActionCode.replace;
	} else
		actcode = NamespaceComparerActionCode.replace;
	return actcode; }}}

namespace DORLERIA.Namespaces.Strategies {
//=====================================================
// 
//=====================================================
public class CopyNamespaceComparerStrategy : NamespaceComparerStrategy {
public override bool MergeDirectories { get {return true; } }

public override NamespaceComparerActionCode ResolveConflict(ChangeRadical ra,  ChangeRadical rb) {
	// With UseNonExactTimes, only digests decide; otherwise digests are compared only when both
	// times are present and equal, and every other case replaces.
	if(UseNonExactTimes)
		return AreEqualContents(ra.Content as IStreamContent,rb.Content as IStreamContent) 
		? NamespaceComparerActionCode.skip 
		: NamespaceComparerActionCode.replace;
	else
	if(ra.ChangeTime.HasValue && rb.ChangeTime.HasValue) {
		if(ra.ChangeTime.Value == rb.ChangeTime.Value)
			return AreEqualContents(ra.Content as IStreamContent,rb.Content as IStreamContent) 
			? NamespaceComparerActionCode.skip 
			: NamespaceComparerActionCode.replace;
		return NamespaceComparerActionCode.replace;
	}
	return NamespaceComparerActionCode.replace; }

/// <summary>
/// Only delete is converted: to pass when node b exists, to none when b is the null node; the else
/// binds to the inner if.
/// </summary>
public override NamespaceComparerActionCode ConvertAction(NamespaceComparerActionCode action, INamespaceNode a,  INamespaceNode b) {
	if(action==NamespaceComparerActionCode.delete)
	if(!b.IsNull)
		action = NamespaceComparerActionCode.pass;
	else
		action = NamespaceComparerActionCode.none;
	return action; }

/// <summary>
/// Content that is not IStreamContent arrives as null and counts as different; dynamic content
/// computes its digest first, and a missing digest also counts as different.
/// </summary>
private bool AreEqualContents(IStreamContent a, IStreamContent b) {
	if(a==null || b==null) 
		return false;
	if(a.IsDynamic) 
		a.CalculateDigest();
	if(b.IsDynamic) 
		b.CalculateDigest();
	if(a.OriginalDigest==null || b.OriginalDigest==null)
		return false;
	return (new ByteArrayComparer()).Equals(a.OriginalDigest,b.OriginalDigest); }}}


namespace DORLERIA.Namespaces.Strategies {
//=====================================================
// 
//=====================================================
public class UpdateNamespaceComparerStrategy : CopyNamespaceComparerStrategy {
/// <summary>
/// Leaves every action as given, so deletes are not converted as in Copy.
/// </summary>
public override NamespaceComparerActionCode ConvertAction(NamespaceComparerActionCode action, INamespaceNode a,  INamespaceNode b) {
	return action; }}}

namespace DORLERIA.Namespaces.Strategies {
//=====================================================
// 
//=====================================================
public class ForceNamespaceComparerStrategy : NamespaceComparerStrategy {
public override bool MergeDirectories { get {return true; } }

public override NamespaceComparerActionCode ResolveConflict(ChangeRadical ra,  ChangeRadical rb) {
	return NamespaceComparerActionCode.replace; }}}
