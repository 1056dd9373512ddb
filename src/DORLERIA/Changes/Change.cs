/*
 * Models a tree of changes. Each Change has a name validated for its kind, a ChangeRadical holding
 * kind, times, content and author, and child changes kept in a ChangeCollection. The fluent With
 * methods replace R with the radical returned by its own With methods and return the same object,
 * except WithName, which returns a copy of the whole subtree. Freeze marks the collection and all
 * children frozen, after which adding elements or calling WithDisposition throws.
 */
using DORLERIA.Extensions;
using DORLERIA.Validation;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Changes;

public class Change : IChangeContainer
{
    private readonly ChangeCollection _elements;

    public String Name { get; }

    public DateTime? ChangeTime => this.R.ChangeTime;

    public DateTime? Incarnation => this.R.Incarnation;

    public Template Kind => this.R.Kind;

    public Object Content => this.R.Content;

    public ChangeRadical R { get; private set; }

    public IEnumerable<Change> Elements => _elements;

    public Boolean IsFrozen => _elements.IsFrozen;

    public ChangeDisposition Disposition { get; set; }

    public IEnumerable<String> BindingSource { get; set; }

    public Object UserData { get; set; }

    private Change()
    {
        _elements = new ChangeCollection();
    }

    public Change(String name, Template kind): this()
    {
        // The name is checked against the rules for the given kind, and whatever the validator
        // returns is stored.
        this.Name = this.ValidateName(kind, name);
        this.R = new ChangeRadical(kind);
    }

    public Change(String name, ChangeRadical r): this()
    {
        this.Name = this.ValidateName(r.Kind, name);
        this.R = r;
    }

    public void Freeze()
    {
        _elements.Freeze();
    }

    /// <summary>
    /// The copy shares the same radical and BindingSource and copies the disposition; children and
    /// UserData are not copied. WithDisposition runs on the new, unfrozen object, so cloning a
    /// frozen change works.
    /// </summary>
    public Change Clone(String? name = null)
    {
        Change r = (new Change((name ?? Name), this.R)).WithDisposition(this.Disposition);
        r.BindingSource = BindingSource;

        return r;
    }

    /// <summary>
    /// depth counts levels of children: 0 copies none, and 1 copies direct children without their
    /// own children. Example: depth 1 on A→B→C gives A'→B'.
    /// </summary>
    public Change Clone(Int32 depth, String? name = null)
    {
        return this.Clone(name).WithElements(depth > 0 ? CloneElements(depth - 1) : null);
    }

    public IEnumerable<Change> CloneElements(Int32 depth)
    {
        foreach (Change e in this.Elements)
        {
            yield return e.Clone(depth);
        }
    }

    public Change WithIncarnation(DateTime? j)
    {
        this.R = this.R.WithIncarnation(j);
        return this;
    }

    public Change WithChangeTime(DateTime? t)
    {
        this.R = this.R.WithChangeTime(t);
        return this;
    }

    public Change WithContent(Object content)
    {
        this.R = this.R.WithContent(content);
        return this;
    }

    public Change WithAuthor(Object author)
    {
        this.R = this.R.WithAuthor(author);
        return this;
    }

    /// <summary>
    /// Clears both times on the radical in one step.
    /// </summary>
    public Change WithNoTimes()
    {
        this.R = this.R.WithChangeTime(null).WithIncarnation(null);
        return this;
    }

    /// <summary>
    /// int.MaxValue copies the whole subtree under the new name and leaves this change untouched.
    /// </summary>
    public Change WithName(String name)
    {
        return this.Clone(int.MaxValue, name);
    }

    public Change WithKind(Template kind)
    {
        this.R = this.R.WithKind(kind);
        return this;
    }

    public Change WithRadical(ChangeRadical r)
    {
        this.R = r;
        return this;
    }

    /// <summary>
    /// Null is rejected here, and a frozen collection throws from Add; duplicate names are not
    /// checked.
    /// </summary>
    public void AddElement(Change child)
    {
        if (child == null)
        {
            throw new ArgumentNullException("child");
        }
        _elements.Add(child);
    }

    public Change WithElement(Change argument)
    {
        this.AddElement(argument);
        return this;
    }

    public Change WithDisposition(ChangeDisposition d)
    {
        if (this.IsFrozen)
        {
            throw new InvalidOperationException("E2922-04: change-set is frozen.");
        }
        this.Disposition = d;
        return this;
    }

    /// <summary>
    /// Attributes use attribute-name rules, delete accepts either form, and every other kind uses
    /// file-name rules.
    /// </summary>
    private String ValidateName(Template kind, String name)
    {
        switch (kind)
        {
            case Template.attribute:
                return FileNameValidator.ValidateAttributeName(name);

            case Template.delete:
                return FileNameValidator.ValidateAttributeOrFileName(name);

            default:
                return FileNameValidator.ValidateFileName(name);
        }
    }
}

/// <summary>
/// The list is created on the first Add, so an empty collection allocates none.
/// </summary>
class ChangeCollection : IEnumerable<Change>
{
    private static readonly Change[] _emptyset = new Change[0];

    private List<Change> _changes;

    public Int32 Count => _changes == null ? 0 : _changes.Count;

    public Boolean IsFrozen { get; private set; }

    public void CheckCanModify()
    {
        if (this.IsFrozen)
        {
            throw new InvalidOperationException("E2882-03: change collection is frozen.");
        }
    }

    public void Add(Change c)
    {
        this.CheckCanModify();
        if (_changes == null)
        {
            _changes = new List<Change>();
        }
        _changes.Add(c);
    }

    /// <summary>
    /// Removes every child with the same name, then appends the new one, so its position moves to
    /// the end.
    /// </summary>
    public void Replace(Change newchild)
    {
        this.CheckCanModify();
        if (_changes != null)
        {
            _changes.RemoveAll(e => (e.Name == newchild.Name));
        }
        this.Add(newchild);
    }

    public Boolean Remove(Change toremove)
    {
        Boolean result = false;

        this.CheckCanModify();
        if (_changes != null)
        {
            result = _changes.Remove(toremove);
        }

        return result;
    }

    /// <summary>
    /// The flag is set before recursing, and freezing cannot be undone.
    /// </summary>
    public void Freeze()
    {
        if (!IsFrozen)
        {
            this.IsFrozen = true;

            if (_changes != null)
            {
                foreach (Change d in _changes)
                {
                    d.Freeze();
                }
            }
        }
    }

    /// <summary>
    /// Uses an empty array's enumerator when no list has been created yet.
    /// </summary>
    public IEnumerator<Change> GetEnumerator() => (_changes == null) ?
        (_emptyset.OfType<Change>().GetEnumerator()) :
        (_changes.GetEnumerator());

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
        (_changes == null) ? (_emptyset.GetEnumerator()) : (_changes.GetEnumerator());
}
