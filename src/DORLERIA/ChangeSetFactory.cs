/*
 * Static builders that make Change trees from path strings or lists of path names. Most overloads
 * split the path into its last name and its container, create a Change for that name with a
 * Template kind or a ChangeRadical, and then call PrependPath with the container so the leaf sits
 * below its path. Delete over a list of names instead builds the nesting itself with WithElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORLERIA.Content;
using DORLERIA.Changes;
using DORLERIA.Extensions;

namespace DORLERIA
{
  public static class ChangeSetFactory
  {
    public static ChangeSet CreateChangeSet()
    {
      return new ChangeSet().WithRandomID();
    }

    // more conveniently: pathNames => Change(new PathInfo(pathNames), ...)
    public static Change Change(IEnumerable<string> pe, ChangeRadical r)
    {
      var pp = new PathInfo(pe);
      return new Change(pp.Name, r).PrependPath(pp.Container);
    }

    // more conveniently: pathNames => Change(new PathInfo(pathNames), ...)
    public static Change Change(IEnumerable<string> pe, Template kind)
    {
      var pp = new PathInfo(pe);
      return new Change(pp.Name, kind).PrependPath(pp.Container);
    }

    public static Change Change(string name, ChangeRadical r)
    {
      return new Change(name, r);
    }

    public static Change Directory(string rn,
      DateTime? changetime = null)
    {
      var pp = rn.SplitPathInfo();
      return new Change(pp.Name, Template.directory).
        WithChangeTime(changetime).PrependPath(pp.Container);
    }

    // If content implements IProvideChangeTime, its change-time and incarnation are used.
    public static Change File(string rn, object content = null, DateTime? changetime = null, DateTime? incarnation = null)
    {
      // Content that provides its own times overrides both the changetime and the incarnation
      // arguments, even when the caller passed values for them.
      var cp = content as Content.IProvideChangeTime;
      if (cp != null)
      {
        changetime = cp.ChangeTime;
        incarnation = cp.Incarnation;
      }

      var pp = rn.SplitPathInfo();
      return new Change(pp.Name, Template.file).
        WithContent(content).WithIncarnation(incarnation).WithChangeTime(changetime).PrependPath(pp.Container);
    }

    public static Change Delete(string rn)
    {
      var pp = rn.SplitPathInfo();
      return new Change(pp.Name, Template.delete).
        PrependPath(pp.Container);
    }

    public static Change Delete(IEnumerable<string> path)
    {
      Change change = null;
      // Walks the names from last to first. The last name becomes the delete change, and each
      // earlier name wraps the result as an Any change. For ["a","b","c"] this gives Any a
      // containing Any b containing delete c; an empty path returns null.
      foreach (var pn in path.Reverse())
      {
        if (change == null) change = new Change(pn, Template.delete);
        else change = Any(pn).WithElement(change);
      }
      return change;
    }

    public static Change Attribute(string rn, object content = null)
    {
      var pp = rn.SplitPathInfo();
      var change = new Change(pp.Name, Template.attribute).WithContent(content).
              PrependPath(pp.Container);
      return change;
    }

    public static Change Attribute(AttributeName aname, object content = null)
    {
      return Attribute(aname.PathName, content);
    }

    public static Change Any(string rn, Template kind = Template.invalid)
    {
      var pp = rn.SplitPathInfo();
      // A kind whose numeric value is zero is replaced by Template.any.
      kind = kind == 0 ? Template.any : kind;
      var change = new Change(pp.Name, kind ).PrependPath(pp.Container);
      return change;
    }

    internal static Change Change(PathInfo path, ChangeRadical r)
    {
      return new Change(path.Name, r).PrependPath(path.Container);
    }
  }
}
