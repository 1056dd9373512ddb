/*
 * Brings a database schema in line with a SqlSchemaTemplate through an ISqlSchemaHost. Before any
 * caller template is processed, Prepare runs a built-in template for the appschemaversion and
 * componentversion bookkeeping tables; only after that are checksums recorded and version
 * differences acted on. Each template is split into tables and procedure-like objects: missing
 * objects are created, changed tables need a matching XML upgrade script, and changed procedures,
 * functions and views are reinstalled with the update flag. CheckOnly runs the same comparisons
 * and counts but skips installs, upgrade scripts and version writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using Common.Data.Installer;

namespace Common.Data
{
  public class SqlSchemaInstaller
  {
    #region Construction and Destruction

    /// <summary>
    /// The host is required; the affected list lives as long as the installer and gathers entries
    /// across every Install call.
    /// </summary>
    public SqlSchemaInstaller(ISqlSchemaHost host)
    {
      Host = host ?? throw new ArgumentNullException(nameof(host));
      _affected = new List<SqlSchemaObject>();
    }

    public override string ToString()
    {
      return GetType().Name;
    }

    #endregion


    #region Properties
    /// <summary>
    /// When set, objects are still compared, counted and listed in AffectedObjects, but no install,
    /// upgrade or version-write SQL is sent to the host.
    /// </summary>
    public bool CheckOnly { set; get; }

    /// <summary>
    /// Queries ClassTrace on each access rather than caching the answer.
    /// </summary>
    protected bool Verbose
    {
      get { return ClassTrace.IsTraceEnabled(typeof(SqlSchemaInstaller)); }
    }

    /// <summary>
    /// Exposes the live list, which includes objects recorded in CheckOnly mode; tables upgraded by
    /// script are not listed, since only InstallObject adds entries.
    /// </summary>
    public IEnumerable<SqlSchemaObject> AffectedObjects {
      get { return _affected; }
    }

    protected ISqlSchemaHost Host { get; }

    #endregion




    #region Helpers

    protected void Trace(string message)
    {
      if (Verbose)
        Log.Debug("[{0,-30}] {1}", this, message);
    }

    #endregion


    #region Methods

    /// <summary>
    /// Runs the bookkeeping template while _appschemaready is still false, so that pass only
    /// creates missing tables and neither reads nor writes component versions; the flag is set only
    /// after InstallTemplate returns, so a failure leaves the installer unprepared and the next
    /// Install retries.
    /// </summary>
    public void Prepare()
    {
      InstallTemplate(new SqlSchemaInstallerTemplate());
      _appschemaready = true;
    }

    /// <summary>
    /// Calls Prepare on first use, so the bookkeeping tables are handled before any component
    /// version is read.
    /// </summary>
    public SqlSchemaInstallerResult Install(SqlSchemaTemplate template)
    {
      ValidateAppSchema();

      var r = InstallTemplate(template);

      return r;
    }

    #endregion



    #region Internals
    /// <summary>
    /// Set only while InstallTemplate runs, for the error message in InstallObject.
    /// </summary>
    SqlSchemaTemplate _currentemplate;
    private readonly List<SqlSchemaObject> _affected;

    private void ValidateAppSchema()
    {
      if (_appschemaready) return;
      Prepare();
    }

    bool _appschemaready = false;

    /// <summary>
    /// Counts creates and updates across all templates since construction and is never reset.
    /// </summary>
    int _changecount = 0;

    /// <summary>
    /// Per-template working state: the OR of all object types seen, the objects split into tables
    /// and procedure-like lists in template order, and the counters filled in by InstallTables and
    /// InstallProcedures.
    /// </summary>
    class TemplateElements
    {
      public SqlSchemaObjectType sotypes;
      public List<SqlSchemaObject> tables = new List<SqlSchemaObject>();
      public List<SqlSchemaObject> procedures = new List<SqlSchemaObject>();
      public SqlSchemaTemplate template;
      public int createcount;
      public int updatecount;
    }

    /// <summary>
    /// Objects whose type the host rejects are collected and reported together in one exception
    /// after the loop; a supported type outside the four known values throws at once.
    /// </summary>
    private TemplateElements LoadElements(SqlSchemaTemplate template)
    {
      var spec = new TemplateElements();
      spec.template = template;
      var ukstype = new List<string>();

      foreach (var sobj in template.Objects)
      {
        var sotype = sobj.ObjectType;
        // E.g. a template with one table and one view ends with sotypes table|view, which is 1|8 =
        // 9.
        spec.sotypes |= sotype;

        // check feature support
        if (!Host.IsSchemaObjectTypeSupported(sotype))
        {
          ukstype.Add(sobj.Name.SQLIDQuote());
          continue;
        }
        switch (sotype)
        {
          case SqlSchemaObjectType.table:
            spec.tables.Add(sobj);
            break;

          case SqlSchemaObjectType.procedure:
          case SqlSchemaObjectType.function:
          case SqlSchemaObjectType.view:
            spec.procedures.Add(sobj);
            break;

          default:
            throw new NotSupportedException($"E3756-15: SQL installer object-type {sotype} was not supported.");
        }
      }
      // Thrown before anything is installed, so an unsupported type leaves the database untouched
      // by this template.
      if (ukstype.Any()) throw new NotSupportedException($"E2635-05: database [{Host}] does not support schema object-types: {ukstype.ToSeparatorList()}.");

      return spec;
    }

    /// <summary>
    /// Within one template, tables are handled before its procedures, functions and views; counts
    /// and the template's name and version go into the returned result.
    /// </summary>
    private SqlSchemaInstallerResult InstallTemplate(SqlSchemaTemplate template)
    {
      TemplateElements elements;
      SqlSchemaInstallerResult r = new SqlSchemaInstallerResult();
      try
      {
        _currentemplate = template;


        // Throws if any object type is unsupported, before any object is checked or installed.
        elements = LoadElements(template);

        // check feature support
        if (!Host.IsSchemaObjectTypeSupported(elements.sotypes))
          throw new NotSupportedException($"E2635-05: database [{Host}] does not support schema object types ({elements.sotypes}).");


        // create tables..
        InstallTables(elements);

        // create procedures..
        InstallProcedures(elements);


        // Counts are reported in CheckOnly mode too, then describing what would have changed.
        r.NumberOfElementsCreated = elements.createcount;
        r.NumberOfElementsUpdated = elements.updatecount;
        r.Application = template.ApplicationName;
        r.Version = template.Version;


        // The application version row and the summary log are written only for real runs.
        if (!CheckOnly)
        {
          UpdateApplicationVersion(template);

          if (Verbose && (elements.createcount > 0 || elements.updatecount > 0))
            Log.CreateDebug().WithHeader("S2042-02: database schema {0} version {1} installed ({2} creates, {3} updates)", template.ApplicationName.Quote(),
              template.Version.Quote(), elements.createcount, elements.updatecount).Submit();
        }
      }
      finally
      {
        // Cleared even when installation throws, so the field never outlives the call.
        _currentemplate = null;
      }

      return r;
    }

    /// <summary>
    /// A missing table is created and counted as a create. An existing table is compared only after
    /// Prepare has run; if its recorded checksum differs, the template's XML must hold a script
    /// from the recorded checksum to the new one, otherwise the installer throws instead of
    /// recreating the table.
    /// </summary>
    private void InstallTables(TemplateElements elements)
    {
      SqlSchemaTemplate tpx = elements.template;

      foreach (var sobj in elements.tables)
      {
        // check object existence
        Trace($"checking table {sobj.Name.Quote()} ...");
        if (!IsObjectInstalled(sobj))
        {
          InstallObject(sobj, false);
          UpdateComponentVersion(tpx, sobj);
          elements.createcount++;
          _changecount++;
          // Skips the version comparison for a table that was just created.
          continue;
        }

        if (_appschemaready)
        {
          if (!IsObjectVersionEqual(tpx, sobj))
          {
            // there is an update script available?
            var dbver = ReadInstalledObjectVersion(tpx, sobj.Name);
            // The lookup key runs from the old checksum to the new one: a table recorded as A and
            // now defined as B needs an element with PreviousVersion A and NewVersion B.
            var sql = UpdateScriptInquiry.TryGetUpdateScript(tpx, sobj.Name, dbver, sobj.Checksum);
            if (sql != null)
            {
              // The script is logged even in CheckOnly mode; only its execution is skipped.
              Log.CreateDebug().WithHeader($"R5135-02: search table update script for {sobj.Name.Quote()} version {dbver} -> {sobj.Checksum} ...")
                .WithData(sql).Submit();

              // run upgrade script..
              if (!CheckOnly)
                Host.InstallUpgradeScript(sql);

              // Recording the new checksum stops the same script from matching on the next run.
              UpdateComponentVersion(tpx, sobj);
              elements.updatecount++;
              _changecount++;
            }
            else
            {
              throw new SqlSchemaInstallerException($"E2127-09: schema object {sobj.Name.Quote()} is incompatible in database [{Host}]");
            }
          }
        }
      }
    }

    /// <summary>
    /// Unlike tables, a changed procedure, function or view is reinstalled from its full definition
    /// with update set to true, so no upgrade script is needed.
    /// </summary>
    private void InstallProcedures(TemplateElements elements)
    {
      foreach (var sobj in elements.procedures)
      {
        // check object existence
        Trace($"checking procedure {sobj.Name.Quote()} ...");
        if (!IsObjectInstalled(sobj))
        {
          InstallObject(sobj, false);
          UpdateComponentVersion(elements.template, sobj);
          elements.createcount++;
          _changecount++;
          continue;
        }

        if (_appschemaready)
        {
          if (!IsObjectVersionEqual(elements.template, sobj))
          {
            InstallObject(sobj, true);
            UpdateComponentVersion(elements.template, sobj);
            elements.updatecount++;
            _changecount++;
          }
        }
      }
    }

    /// <summary>
    /// Replaces the template's row by delete then insert, because app is the primary key; both
    /// statements share one command and its parameters.
    /// </summary>
    private void UpdateApplicationVersion(SqlSchemaTemplate template)
    {
      if (!_appschemaready) return;

      if (CheckOnly) return;

      // Because _changecount spans all templates, Prepare creating both tables on an empty
      // database leaves it at 2, so the first caller template's row is written even if that
      // template changed nothing.
      if (_changecount > 0)
      {
        using (var dbx = Host.GetConnection())
        {
          using (var dbm = dbx.CreateCommand())
          {
            dbm.AddParameter("@app", template.ApplicationName);
            dbm.AddParameter("@version", template.Version);

            dbm.CommandText = "DELETE FROM appschemaversion WHERE app = @app";
            dbm.ExecuteNonQuery();

            dbm.CommandText = "INSERT INTO appschemaversion(app, version) VALUES (@app, @version)";
            dbm.ExecuteNonQuery();
          }
        }
      }
    }

    /// <summary>
    /// Stores the object's SQL checksum as its version for this application, replacing any earlier
    /// row, with both statements in one command text.
    /// </summary>
    private void UpdateComponentVersion(SqlSchemaTemplate template, SqlSchemaObject sobject)
    {
      if (!_appschemaready) return;

      if (CheckOnly) return;

      using (var dbx = Host.GetConnection())
      {
        using (var dbm = dbx.CreateCommand())
        {
          dbm.AddParameter("@app", template.ApplicationName);
          dbm.AddParameter("@component", sobject.Name);
          dbm.AddParameter("@checksum", sobject.Checksum);

          dbm.CommandText =
              "DELETE FROM componentversion WHERE app = @app AND component = @component; " +
              "INSERT INTO componentversion(app, component, version) VALUES (@app, @component, @checksum)";
          dbm.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// A missing or NULL version row counts as equal, so an object whose version was never recorded
    /// is not updated, only left as it is.
    /// </summary>
    private bool IsObjectVersionEqual(SqlSchemaTemplate template, SqlSchemaObject sobject)
    {
      string dbver = ReadInstalledObjectVersion(template, sobject.Name);
      if (dbver == null) return true;

      return sobject.Checksum.Equals(dbver);
    }

    /// <summary>
    /// Uses a fresh connection from the host on each call and returns null when no row exists or
    /// the stored version is NULL.
    /// </summary>
    private string ReadInstalledObjectVersion(SqlSchemaTemplate template, string name)
    {
      string r = null;
      using (var dbx = Host.GetConnection())
      {
        using (var dbm = dbx.CreateCommand())
        {
          dbm.AddParameter("@app", template.ApplicationName);
          dbm.AddParameter("@component", name);

          dbm.CommandText = "SELECT version FROM componentversion WHERE app = @app AND component = @component";

          using (var dbr = dbm.ExecuteReader())
          {
            if (!dbr.Read())
              r = null;
            else if (dbr.IsDBNull(0))
              r = null;
            else
              r = dbr.GetString(0);
          }
        }
      }

      return r;
    }

    private bool IsObjectInstalled(SqlSchemaObject so)
    {
      return Host.IsSchemaObjectInstalled(so.ObjectType, so.Name);
    }

    /// <summary>
    /// The object joins AffectedObjects before the CheckOnly return and before the host call, so it
    /// is listed even when not installed or when installation fails.
    /// </summary>
    private void InstallObject(SqlSchemaObject so, bool update)
    {
      _affected.Add(so);

      if (CheckOnly) return;

      try
      {
        Trace($"install {so.Name.Quote()} ...");

        Host.InstallSchemaObject(so.ObjectType, so.Name, so.SQL, update);
      }
      catch (Exception error)
      {
        if (Verbose) Log.CreateWarning().WithEventCode(this, nameof(InstallObject)).WithHeader("W2042-03: SQL schema object {0} installation error:\n{1}", so.Name.Quote(), error.ToSummaryString()).Submit();
        // Wraps any host failure with the object name and the template's type name; this needs
        // _currentemplate, which is set only inside InstallTemplate.
        throw new SqlSchemaInstallerException($"E2042-03: schema template {_currentemplate.GetType().FullName.SQLIDQuote()} object {so.Name.Quote()} installation error.", error);
      }
    }
    #endregion

  }

  /// <summary>
  /// Raised for changed tables with no upgrade script and for wrapped host installation failures.
  /// </summary>
  public class SqlSchemaInstallerException : Exception
  {
    public SqlSchemaInstallerException(string message, Exception inner = null) : base(message, inner) { }
  }

  /// <summary>
  /// Filled by InstallTemplate for one template; in CheckOnly mode the counts describe what would
  /// change.
  /// </summary>
  public class SqlSchemaInstallerResult
  {
    public int NumberOfElementsCreated;
    public int NumberOfElementsUpdated;
    public string Application;
    public string Version;
  }

  /// <summary>
  /// Built-in template for the two bookkeeping tables: appschemaversion keyed by application, and
  /// componentversion keyed by application and component, holding each object's checksum.
  /// </summary>
  class SqlSchemaInstallerTemplate : SqlSchemaTemplate
  {
    public SqlSchemaInstallerTemplate()
    {
      this.ApplicationName = "SqlSchemaInstaller";
      this.Version = "1.0.1994";

      this.AddObject(new SqlSchemaObject(SqlSchemaObjectType.table, "appschemaversion", @"
                (
                    app varchar(64) primary key, 
                    version varchar(64)
                )
            "));

      this.AddObject(new SqlSchemaObject(SqlSchemaObjectType.table, "componentversion", @"
                (
                    app varchar(64), 
                    component varchar(64), 
                    version varchar(64), 
                    constraint componentversion_PK primary key(app, component)
                )
            "));

    }
  }
}
