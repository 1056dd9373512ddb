// ==========================================================================
// CUBE.Database.CanonicalAccessControl
// ==========================================================================

namespace Cube.Database
{
   using System;
   using System.Collections.Generic;
   using System.IO;
   using System.Linq;
   using System.Security.Cryptography;
   using System.Text;
   using Interface;

   /// <summary>
   /// CUBE canonical access control (CACL).
   /// </summary>
   /// <remarks>
   /// The CACL defining CUBE permissions.  Reader and Writer permissions are
   /// not well-defined in CUBE 1 and so may be defined how the operator sees fit.
   /// </remarks>
   public class CanonicalAccessControl
   {
      // ---------------------------------------------------------------------
      // set of indexes
      class IndexSet : SortedSet<int> {}

      // permission
      enum Permission : int
      { R = 0, W = 1, O = 2 }

      // ---------------------------------------------------------------------
      // field
      private readonly SortedList<String, int>             _names;
      /// <summary>
      /// _names maps each name to its index and _strings maps back, so the two must stay in step;
      /// every write to one is matched in the other.
      /// </summary>
      private readonly Dictionary<int, String>             _strings;
      /// <summary>
      /// For each permission, the sorted set of indexes of the names that hold it.
      /// </summary>
      private readonly Dictionary<Permission, IndexSet>    _permissions;

      // frozen data with sha256
      private byte[]                         _frozendata;
      /// <summary>
      /// _frozenkey is the SHA-256 of _frozendata, which is the UTF-8 bytes of EncodeString; Freeze
      /// sets both.
      /// </summary>
      private byte[]                         _frozenkey;


      // ---------------------------------------------------------------------
      // properties
      public byte[] Key                      { get { Freeze();
                                                     // Each read re-freezes, so the key reflects the
                                                     // current contents, and from then on AddName throws.
                                                     return _frozenkey; } }
      public int    ID                       { get; set; }
      public bool   IsDefault                { get; private set; }
      
      /// <summary>
      /// Each access parses fresh text declaring one name at index 0 with owner permission, so
      /// callers never share an instance.
      /// </summary>
      static public CanonicalAccessControl Anonymous
                 =>  new CanonicalAccessControl("acl: anonymous +O 0") {IsDefault=true};

      static public CanonicalAccessControl Nobody
                 =>  new CanonicalAccessControl("acl: nobody +O 0") {IsDefault=true};

      // ---------------------------------------------------------------------
      // construction
      private CanonicalAccessControl()
      {
         // Lookups ignore case, and NormalizeName also trims and lower-cases names before they are
         // stored.
         _names       = new SortedList<string,int>( StringComparer.InvariantCultureIgnoreCase );
         _strings     = new  Dictionary<Int32,String>{};
         _permissions = new  Dictionary<Permission, IndexSet>{};
      }

      public CanonicalAccessControl(params AccessControl[] arguments) : this()
      {
         // All names from every argument are gathered first, then AssignIndexes renumbers them in
         // sorted order, and only then are permissions resolved to indexes. This order keeps any
         // stored index from being made stale by the renumbering. Example: names bob and alice
         // become alice 0 and bob 1.
         foreach (var ac in arguments)
           LoadNames(ac);
         AssignIndexes();
         foreach (var ac in arguments)
           LoadPermissions(ac);
      }

      public CanonicalAccessControl(String text, int id = 0) : this()
      {
         // Parsed text keeps the order in which names appear, since AddName numbers each new name
         // by the current count.
         ParseText(text); ID = id;
      }

      public CanonicalAccessControl(Stream textstream) : this()
      {
         ParseText(new StreamReader(textstream).ReadToEnd());
      }

      // ---------------------------------------------------------------------
      // access checker
      public bool CheckWriteAccess(IEnumerable<String> names)
      {
        return CheckAccess(Permission.W,names);
      }

      public bool CheckReadAccess(IEnumerable<String> names)
      {
        return CheckAccess(Permission.R,names);
      }

      public bool CheckOwnerAccess(IEnumerable<String> names)
      {
        return CheckAccess(Permission.O,names);
      }

      public AccessControl GetAccess()
      {
        return new AccessControl {
          Readers = GetPermissionNames(Permission.R),
          Writers = GetPermissionNames(Permission.W),
           Owners = GetPermissionNames(Permission.O)
        };
      }

      public override string ToString()
      {
         return "CACL(" + EncodeString() + ")";
      }

      /// <summary>
      /// A name passes if it holds pmin or any higher permission (R &lt; W &lt; O), so an owner
      /// passes write and read checks. The result is true if any one known name passes; an empty
      /// list, or one with only unknown names, gives false. Names are matched ignoring case, but
      /// they are not trimmed.
      /// </summary>
      private bool CheckAccess(Permission pmin, IEnumerable<String> names)
      {
         int  index;
         bool result = false;

         foreach (var item in names)
         {
           if ( _names.TryGetValue(item, out index) )
           { // check for item-permission constraint
             // -----------------------------------
             for( var p = pmin; p <= Permission.O; p++ )
             {
               if ( _permissions.TryGetValue(p, out IndexSet ips ) )
               {
                 if ( ips.Contains(index) )
                 {
                   result=true; break;
                 }
               }
             }
           } // if (_names.TryGetValue(item, out index))
         }
         return result;
      }

      // ---------------------------------------------------------------------
      // internal constraint
      private void LoadNames(AccessControl acl)
      {
         AddNames(acl.Readers);
         AddNames(acl.Writers);
         AddNames(acl.Owners);
      }

      private void LoadPermissions(AccessControl acl)
      {
         AddPermission(Permission.R, acl.Readers);
         AddPermission(Permission.W, acl.Writers);
         AddPermission(Permission.O, acl.Owners );
      }

      private void AssignIndexes()
      {
         var index = 0;
         // ToList takes a snapshot because assigning _names[key] while enumerating the keys would
         // invalidate the enumerator. The loop rewrites both maps so indexes run 0..n-1 in sorted
         // name order.
         foreach (var key in _names.Keys.ToList() )
         {
           _strings[index] = key;
           _names[key] = index++; // { name:i }
         }
      }

      // ---------------------------------------------------------------------
      private void Load(AccessControl acl)
      {
         LoadNames(acl);
         AssignIndexes();
         LoadPermissions(acl);
      }

      private void AddName(String name)
      {
         if (_frozendata!=null)
         {
            throw new InvalidOperationException("E2831-14: CACL is frozen.");
         }
         name = NormalizeName( name );
         // A new name takes the next free index, so indexes stay contiguous from 0 in insertion
         // order; a repeat, in any case, is ignored.
         if (!_names.ContainsKey( name ))
         { // add new name
           // ------------
           int index = _names.Count;
           _names.Add(name, index);
           _strings.Add(index, name);
         }
      }

      private void AddNames(IEnumerable<String> namelist)
      {
        if ( namelist != null ) foreach ( var e in namelist.Select( e => NormalizeName(e) ) )
        {
          AddName(e);
        }
      }

      private string NormalizeName(string name)
      {
         return name.Trim().ToLower();
      }

      private void AddPermission(Permission p, int index)
      {
         if (!_permissions.TryGetValue(p, out IndexSet iset ) )
         {
            _permissions[p] = iset = new IndexSet();
         }
         if (!iset.Contains(index)) iset.Add(index);
      }

      private void AddPermission(Permission p, IEnumerable<String> namelist)
      {
        if ( namelist != null ) foreach ( var e in namelist.Select( e => NormalizeName(e) ) )
        {
          // The indexer throws KeyNotFoundException for a name not loaded by LoadNames, so names
          // must be loaded and indexed before permissions.
          var index = _names[e];
          AddPermission(p, index);
        }
      }

      // ---------------------------------------------------------------------
      /// <summary>
      /// Converts the CACL object into its string representation.
      /// </summary>
      public string EncodeString()
      {
         var s = new StringBuilder();
         s.Append("acl:");
         // Names come out in index order, so each name's position matches the index that
         // it was given.
         foreach ( var name in _strings.OrderBy( e => e.Key ).Select( e => e.Value ) )
         {
            s.Append(" ");
            s.Append(name);
         }
         // Each permission is written as '+' with its enum name, R, W or O, followed by its
         // indexes in ascending order; the groups follow the dictionary's enumeration order.
         // Example: names alice and bob, with bob reading and alice owning, give 'acl: alice bob
         // +R 1 +O 0' if R was added first, and ParseText reads this back.
         foreach ( var p in _permissions )
         {
            s.Append(" +");
            s.Append(p.Key);
            foreach ( var e in p.Value )
            {
              s.Append(" ");
              s.Append(e);
            }
         }
         return s.ToString();
      }

      public Stream EncodeStream()
      {
         Freeze();
         return new MemoryStream(_frozendata);
      }

      private void ParseText(string text)
      {
         // Words are split on single spaces with empty entries dropped. Null or blank text yields
         // no words, so no 'acl:' check runs and the ACL stays empty.
         string[]  words      = ( string.IsNullOrWhiteSpace(text) ) ? new string[0] : text.Split( new[]{' '},StringSplitOptions.RemoveEmptyEntries );
         Permission? state    = null;   // null=names, N=permission mode
         bool        first    = true;

         foreach ( var w in words )
         {
            var word = w;
            // A leading '$' is removed from every word, including the prefix and the '+' words.
            if ( word.StartsWith("$") ) word = word.Substring(1);

            if ( first )
            { // "acl:" must precede
              // ------
              first=false;
              if ( word != "acl:" ) throw new Exception("expected 'acl:' prefix.");
            }
            else if ( word.StartsWith("+") )
            { // permission mode
              // ---------------
              if (!Enum.TryParse<Permission>(word.Substring(1), out var more_permission))
                 throw new ArgumentException("bad permission prefix.");
              state = more_permission;
            }
            else if ( !state.HasValue )
            { // name
              AddName(word);
            }
            else
            { // name index
              int index;
              if (!int.TryParse(word, out index))
                 throw new ArgumentException("expected numeric index.");
              
              // An index must refer to a name already declared, counted in declaration order from
              // 0.
              if (index < 0 || index >= _names.Count )
                  throw new IndexOutOfRangeException("name index is out of range.");

              AddPermission( state.Value, index );
            }
         } // each (word in words)
      }

      private void Freeze()
      {
         // Recomputes both values on every call, so they describe the current contents.
         _frozendata = Encoding.UTF8.GetBytes(EncodeString());
         _frozenkey  = SHA256.Create().ComputeHash(_frozendata);
      }

      private string[] GetPermissionNames(Permission permission)
      {
         // Lists only the exact permission, not higher ones, so GetAccess puts an owner only under
         // Owners even though CheckAccess grants it read and write. An absent permission gives an
         // empty array.
         return _permissions.Where(e=>e.Key==permission).SelectMany(e=>e.Value).Select(i=> _strings[i]).ToArray();
      }
   }
}
