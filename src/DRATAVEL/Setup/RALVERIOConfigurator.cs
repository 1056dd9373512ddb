/*
 * Runs an interactive console setup as an event-driven state machine in which each nested class is
 * a state and queued events move the configurator between states. Start queues a StartEvent, which
 * enters Preparation from the initial state. Preparation leads to Assessment, which runs an
 * assessment generator asynchronously and routes its result to either the setup menu or the main
 * menu. Input states prompt through the console helper, and the reply comes back as an InputEvent
 * whose Assess method picks the next state, or null to prompt again. Actions run inside
 * ActionRunning, and Start callers stay queued until a conclusive state completes them.
 */
using DRATAVEL.Setup.Data;
using DRATAVEL.Setup.Abstract;
using DRATAVEL.Setup.Actions;
using Common;
using Common.Stateful;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DRATAVEL.Setup
{
    /// <summary>
    /// RALVERIO configurator.
    /// </summary>
    class RALVERIOConfigurator: Abstract.ConfiguratorBase
    {
      // Base classes
      
      class IntermediateState: StateBase {}
      /// <summary>
      /// States that end a run. Entering one completes every queued Start caller with Error, which
      /// is null unless a subclass such as Failed overrides it.
      /// </summary>
      class ConclusiveState: StateBase {
        public virtual System.Exception Error { get { return null; }}
      }

      /// <summary>
      /// Base for every state that asks the console for a line. InputStateEnter builds the prompt
      /// from the Get methods, and ProcessInput hands the reply to Assess. Returning true moves to
      /// next, while false with a null next makes the same state object prompt again.
      /// </summary>
      abstract class InputState: IntermediateState { // user input dialogs
        public abstract bool Assess(RALVERIOConfigurator cc, InputEvent e, out StateBase next);
        public virtual string GetHeader() { return null; }
        public virtual string GetDescription() { return null; }
        /// <summary>
        /// Fallback label built from the concrete class name, used when a subclass supplies no
        /// label of its own.
        /// </summary>
        public virtual string GetLabel(Abstract.IConfiguratorToAction cc) {
          return "Parameter [" + this.GetType().Name + "]";
        }
        /// <summary>
        /// A null result is tolerated because InputStateEnter converts options with a
        /// null-conditional ToArray, so no option list is printed.
        /// </summary>
        public virtual IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) { return null; }
      }

      /// <summary>
      /// Menus supply their entries either through the Options property or by overriding GetOptions
      /// directly. When GetOptions is overridden, Options is not consulted.
      /// </summary>
      abstract class MenuInputState: InputState { // user input dialogs driven by a static menu
        protected abstract void Assess(RALVERIOConfigurator cc, string argument, out StateBase next);
        public virtual string Header { get { return null; }} // menu title
        /// <summary>
        /// Empty by default, so a menu that overrides neither member prints no options.
        /// </summary>
        public virtual IEnumerable<string> Options { get { yield break; } } // list of options
        public virtual string DefaultOption { get { return ""; }}
        public override string GetHeader() { return Header; }
        /// <summary>
        /// Shows the default in brackets. A DefaultOption of "Q" gives "Choice [Q] &gt; ", and an
        /// empty default gives "Choice &gt; ".
        /// </summary>
        public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
          string def=DefaultOption;
          string dfo=(!string.IsNullOrEmpty(def))? " [" + def + "]" : ""; 
          return "Choice" + dfo + " > "; 
        }
        public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) {
          return Options;
        }
        /// <summary>
        /// Cancel goes back to Assessment, on the main menu it quits (so the end of the input ends
        /// the setup). Blank input falls back to DefaultOption, and the
        /// text is trimmed and lowercased, so the case labels in subclasses must be lowercase. If
        /// both the input and the default are blank, subclasses get null, which several menus treat
        /// as their default choice.
        /// </summary>
        public override bool Assess(RALVERIOConfigurator cc, InputEvent e, out StateBase next) {
          // Both top-level menus, not only the main one, end in Cancelled on cancel. Every submenu
          // returns to Assessment instead.
          if(e.WasCancelled) {
            next=(this is ConfigurationNotPresent || this is ConfigurationExists)? new Cancelled() : new Assessment();
          } else {
            string text=e.Text;
            text=(string.IsNullOrWhiteSpace(text))? DefaultOption : text;
            // Example: input "  Q " becomes "q". With DefaultOption "Q", a blank line also becomes
            // "q".
            text=(!string.IsNullOrWhiteSpace(text))? text.Trim().ToLower() : null;
            Assess(cc,text,out next);
          }
          // A null next tells ProcessInput to prompt again in the same state rather than leave it.
          return next!=null;
        }
      }

      /// <summary>
      /// Edits one string property of the configuration parameters, named by PropertyName and read
      /// by reflection through Member.
      /// </summary>
      abstract class PropertyInputState: InputState { // user input dialogs to input a single property
        public abstract string PropertyName { get; }
        /// <summary>
        /// Looked up again on every access. GetLabel and Assess read the current value through it,
        /// so PropertyName must name a string data member of the parameters type for the label and
        /// the blank-input fallback to work.
        /// </summary>
        public Common.FieldOrPropertyMember Member { get { return typeof(Configuration.CUBEConfigurationParameters).GetDataMember(this.PropertyName); }} 
        protected abstract void Assess(RALVERIOConfigurator cc, string argument, out StateBase next);
        public virtual string Label { 
          get { 
            return "[" + this.PropertyName + "]";
          }
        }
        public virtual string Header { get { return null; }} // input title
        /// <summary>
        /// Appears only in the label built by GetLabel; Assess never substitutes it for missing
        /// input.
        /// </summary>
        public virtual string DefaultValue { get { return null; }}
        public override string GetHeader() { return this.Header; }
        /// <summary>
        /// Shows the current value, or DefaultValue when the value is null. An unset port with
        /// default "4712" gives "[4712] &gt; ", and with neither a value nor a default the label is
        /// just " &gt; ".
        /// </summary>
        public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
          string label=this.Member.GetValue(cc.P) as string;
          label=label??this.DefaultValue;
          string preset=(label!=null)? "[" + label + "]" : "";
          preset+=" > ";
          return preset; 
        }
        public override bool Assess(RALVERIOConfigurator cc, InputEvent e, out StateBase next) {
          if(e.WasCancelled) {
            // Cancel returns to Assessment, so the remaining wizard steps are not asked.
            next=new Assessment();
          } else {
            string text=e.Text;
            // Blank input keeps the current value, so pressing Enter accepts what is shown. The
            // subclass receives null only when the property is also unset, and it decides whether
            // null means a default, a removal or an error.
            text=(string.IsNullOrWhiteSpace(text))? null : text.Trim();
            text=text??this.Member.GetValue(cc.P) as string;          
            Assess(cc,text,out next);
          }
          return next!=null;
        }
      }
      
      // Primary states

      class Preparation: IntermediateState { } // prepare - no user dialog

      /// <summary>
      /// Entering this state reruns detection and the assessment generator. ShowResult makes
      /// ProcessAssessment print the full status even when not verbose.
      /// </summary>
      class Assessment: IntermediateState { // display assessment and enter decision
        public bool ShowResult;
        public Assessment(bool showresult=false) { ShowResult=showresult; }
      }
      
        /// <summary>
        /// Final confirmation after ConfigurationPrinting. "y" or blank input saves, "n" returns to
        /// Assessment without writing, and any other text prompts again. Blank reaches Assess as
        /// null because DefaultOption stays empty.
        /// </summary>
        class Review: MenuInputState { // configuration review dialog menu
          public override string GetHeader() { return "M5004-03: Review Configuration"; }
          public override string GetLabel(Abstract.IConfiguratorToAction cc) {
            return "[Y] > ";
          }
          public override IEnumerable<string> Options { 
            get { 
              yield return "Y) Save Configuration";
              yield return "N) Discard Changes";
            } 
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             switch(argument) {
               case "y":
               case null:
                 next=new Saving();
                 break;
               case "n":
                 next=new Assessment();
                 break;
               default:
                 next=null;
                 break;   
             }
          }
        }
            
        /// <summary>
        /// On entry the complete configuration is printed, then a GotoStateEvent moves on to
        /// Review.
        /// </summary>
        class ConfigurationPrinting: IntermediateState { } // print the complete configuration

        /// <summary>
        /// On entry the configuration is written, then a GotoStateEvent returns to Assessment.
        /// </summary>
        class Saving: IntermediateState { } // save the modified configuration

        /// <summary>
        /// Wraps one ConfiguratorAction. Entering it queues ActionRunEvent, and
        /// ProcessActionComplete then moves to Previous on failure or to Next on success.
        /// </summary>
        class ActionRunning: IntermediateState { // execute an action, then continue execution
          public ConfiguratorAction Action { get; }
          public StateBase Previous { get; }
          public StateBase Next { get; }
          public ActionRunning(StateBase previous, ConfiguratorAction action, StateBase next = null) {
            // Previous is required because it is the failure target. Next defaults to it, so an
            // action built without next returns to the same state on success and on failure.
            this.Previous=previous??throw new ArgumentNullException("previous");
            this.Action=action;
            this.Next = next??previous;
          }
        }

      /// <summary>
      /// Shown when the assessment reports an invalid configuration. "1" starts the wizard at
      /// HostName, and blank input takes DefaultOption "Q" and so quits.
      /// </summary>
      class ConfigurationNotPresent: MenuInputState { // display no configuration and enter decision
        public override string GetHeader() { return "M5003-29: Configuration Unavailable"; }
        public override string DefaultOption { get { return "Q"; }}
        /// <summary>
        /// Overrides GetOptions, so the inherited Options list is not used for this menu.
        /// </summary>
        public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) {
          return(new string[] {
            "1) Setup Configuration",
            "",
            "Q) Quit"
          });
        }
        protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
           switch(argument) {
             case "1":
             case null:
               next=new HostName();
               break;
             case "q":
               next=new Cancelled();
               break;
             default:
               cc.Warning("W5004-25: option not supported.");
               next=null;
               break;    
           }
        }
      }
      
      /// <summary>
      /// Main menu for an existing configuration. Its label is fixed at "[Q]" while DefaultOption
      /// stays empty, so blank input reaches Assess as null and quits like "q" and "x".
      /// </summary>
      class ConfigurationExists: MenuInputState { // configuration Menu (display, edit, maintenance)
        public override string Header { get { return "M5003-28: Configuration Exists"; }}
        public override string GetLabel(Abstract.IConfiguratorToAction cc) { return "Choice [Q] > "; }
        public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) {
          var selections=new List<string>();
          selections.Add("1) View Configuration");
          selections.Add("2) Edit Configuration");
          selections.Add("3) Check Configuration");
          selections.Add("4) Platform Information");
          selections.Add("5) Connection Check");
          selections.Add("");
          selections.Add("C) Certificate Configuration");
          selections.Add("S) Service Configuration");
          // Publication and public access entries are listed only when the assessed status reports
          // a working repository connection.
          if(cc.Status.IsConnectionWorking) {
            selections.Add("");
            selections.Add("M) Manifest Publication");
            selections.Add("N) Force Manifest Publication");
          }
          if(cc.Status.IsConnectionWorking) {
            selections.Add("");
            selections.Add("P) Public Access Configuration");            
          }
          selections.Add("");
          selections.Add("Q) Quit without changes");
          return(selections.ToArray());
        }
        protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
           switch(argument) {
             case "q":
             case "x":
             case null:
               next=new Cancelled();
               break;
             case "1":
               // View, check and platform entries print at once and then re-enter Assessment,
               // which reruns detection. "3" passes true so the full status is printed as well.
               cc.ConfigurationSummary();
               next=new Assessment();
               break;
             case "2":
               cc.ConsoleHelper.PrintBox("To abort parameter input, press CTRL-C.","Configuration Editing",LogSeverity.Notice);
               next=new HostName();
               break;
             case "3":
               cc.ConfigurationValidate();
               next=new Assessment(true);
               break;
             case "4":
               cc.PlatformSummary();
               next=new Assessment();
               break;
             case "5":
               // Blocks on the repository connection probe, then returns null so the same menu is
               // prompted again without a new assessment.
               cc.RepositoryConnect(true).Wait();
               next=null;
               break;
             case "c":
               next=new CertificateMenu();
               break;
             case "s":
               next=new ServiceMenu();
               break;
             case "r":
               // On failure the action returns to this menu, and on success Assessment runs again.
               // Every ActionRunning built in this menu follows that pattern.
               next=new ActionRunning(this,new DRATAVEL.Setup.Actions.ServiceRemoval(),new Assessment());
               break;
             case "m":
               next=new ActionRunning(this,new DRATAVEL.Setup.Actions.RepositoryManifestPublication(),new Assessment());
               break;
             case "n":
               // Same action as "m", with ForcePublication set.
               next=new ActionRunning(this,new DRATAVEL.Setup.Actions.RepositoryManifestPublication(){ ForcePublication=true },new Assessment());
               break;
             case "p":
               next=new PublicAccessMenu();
               break;
             default:
               cc.Warning("W5003-29: choice was not accepted.");
               next=null;
               break;    
           }
        }
      }
        /// <summary>
        /// First wizard step, reached from "1" on the setup menu and "2" on the main menu. A name
        /// rejected by ValidateHostName prints an error and prompts again.
        /// </summary>
        class HostName: PropertyInputState { // query the host name
          public override string PropertyName { get { return "HostName"; }}
          public override string Label { get { return "Host Name"; }}
          public override string Header { get { return "U4734-12: Repository DNS Network Name"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) {
            next=null;
            if(NameValidation.ValidateHostName(argument)) { 
              cc.P.HostName=argument;
              next=new RepositoryDisplayName();
            } else {
              cc.Warning("E5003-30: argument not accepted, qualified DNS required.");
            }
          }
        }
        
        /// <summary>
        /// Stores the name only if ValidateDisplayName accepts it, then continues to DataDirectory.
        /// </summary>
        class RepositoryDisplayName: PropertyInputState { // query the repository display name
          public override string PropertyName { get { return "RepositoryDisplayName"; }}
          public override string Label { get { return "Display Name"; }}
          public override string Header { get { return "U4993-11: Repository Display Name"; }}
          public override string GetDescription() { return "The display-name will be used to present the repository to users."; }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             if(NameValidation.ValidateDisplayName(argument)) {
               cc.P.RepositoryDisplayName=argument;
               next=new DataDirectory();
             } else {
               cc.Warning("W4993-12: repository display name was not accepted.");
               next=null;
             }
          }
        }
      
        /// <summary>
        /// Input is resolved to an absolute path against the process's current directory, and that
        /// full path is stored. A missing directory is created here, at input time, before Review
        /// decides whether the configuration is saved or discarded.
        /// </summary>
        class DataDirectory: PropertyInputState { // query the application data directory path
          public override string Header { get { return "U4734-09: Data Directory"; }}
          public override string PropertyName { get { return "DataDirectory"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            if(argument!=null) {
              argument=System.IO.Path.GetFullPath(argument);
              if(!System.IO.Directory.Exists(argument)) {
                System.IO.Directory.CreateDirectory(argument);
                cc.Trace(true,"M4985-17: directory " + argument.Quote() + " created.");
              }
              cc.P.DataDirectory=argument;
              next=new DatabaseProvider();
            } else {
              // Reached only when the input was blank and no directory was set before.
              cc.Warning(true,"E4985-17: data directory required.");
              next=null;
            }
          }
        }

        /// <summary>
        /// Accepts the number or the short code in any case, because MenuInputState lowercases the
        /// input, and stores the uppercase code. Blank input keeps an existing provider and prompts
        /// again silently when none is set.
        /// </summary>
        class DatabaseProvider: MenuInputState { // databbase provider selection
          public override string Header { get { return "U4831-10: Database Provider"; }}
          public override IEnumerable<string> Options { get { 
            yield return " 1) Built-In Database Library (VDB)";
            yield return " 2) Microsoft SQL Server      (MSSQL)";
            yield return " 3) PostgreSQL                (PGSQL)";
          } } 
          /// <summary>
          /// Replaces the inherited "Choice" label with the currently stored provider code.
          /// </summary>
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            string dfp=cc.P.DatabaseProvider;
            return (dfp!=null)? "[" + dfp + "] > " : " > ";
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case "1": case "vdb":
                cc.P.DatabaseProvider="VDB";
                next=new P_DatabaseCatalogName();
                break;
              case "2": case "mssql":
                cc.P.DatabaseProvider="MSSQL";
                next=new P_DatabaseCatalogName();
                break;
              case "3": case "pgsql":
                cc.P.DatabaseProvider="PGSQL";
                next=new P_DatabaseCatalogName();
                break;
              case null:
                if(cc.P.DatabaseProvider!=null) {
                  next=new P_DatabaseCatalogName();
                } else {
                  next=null;
                }
                break;
              default:
                 cc.Warning("W4985-14: database provider selection invalid.");
                 next=null;
                 break;
            }
          }
        }
        
        /// <summary>
        /// Unlike most property states, blank input with no current value falls back to the
        /// uppercased CommonName; a CommonName of "cube" would give "CUBE". The name must then pass
        /// ValidateIdentifier.
        /// </summary>
        class P_DatabaseCatalogName: PropertyInputState { // query the name of the CUBE database catalog
          public override string PropertyName { get { return "DatabaseCatalogName"; }}
          public override string Header { get { return "U4737-11: Database Catalog Name"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.P.DatabaseCatalogName??GetDefaultName(cc)) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             argument=argument??GetDefaultName(cc);
             if(NameValidation.ValidateIdentifier(argument)) {
                cc.P.DatabaseCatalogName=argument;
                // cc.State is still this state here, because ProcessInput calls Assess before
                // SetState, so GetNextState maps it to P_DatabaseBackupFileName.
                next=cc.GetNextState(cc.State);
             } else {
               cc.Warning("W4985-13: database catalog name must be an identifier.");
               next=null;
             }
          }
          private string GetDefaultName(Abstract.IConfiguratorToAction cc) {
            return cc.CommonName.ToUpper(); // default name is application name
          }
        }

        /// <summary>
        /// Defaults to the uppercased CommonName plus ".bup", so "cube" would give "CUBE.bup", and
        /// the file name must then pass ValidateFileName.
        /// </summary>
        class P_DatabaseBackupFileName: PropertyInputState { // query the name of the CUBE database backup file
          public override string Header { get { return "R4724-01: Database Backup File"; }}
          public override string PropertyName { get { return "DatabaseBackupFileName"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.P.DatabaseBackupFileName??GetDefaultFileName(cc)) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             argument=argument??GetDefaultFileName(cc);
             if(NameValidation.ValidateFileName(argument)) {
                cc.P.DatabaseBackupFileName=argument;
                next=cc.GetNextState(cc.State);
             } else {
               cc.Warning("W4985-13: database backup file name invalid.");
               next=null;
             }
          }
          private string GetDefaultFileName(Abstract.IConfiguratorToAction cc) {
            return cc.CommonName.ToUpper() + ".bup";
          }        }
        
        /// <summary>
        /// Stores a space-separated protocol list. IsProtocolSupported later tests it with a
        /// substring Contains, so "https crrp" enables both follow-up steps. Blank input keeps an
        /// existing list and otherwise warns.
        /// </summary>
        class P_CommunicationModel: MenuInputState { // query communication model menu
          public override string Header { get { return "R5264-22: Communication Model"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            string dfp=cc.P.Protocols;
            return (dfp!=null)? "[" + dfp + "] > " : " > ";
          }
          public override IEnumerable<string> Options { get { 
            yield return " 1) Web Server using HTTPS";
            yield return " 2) Network Relay using CRRP";
            yield return " 3) Support HTTPS and CRRP";
          } } 
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case "1":
                cc.P.Protocols="https";
                // GetNextState routes this state to GetNextCommunicationSetup, which picks the
                // first protocol not yet configured.
                next=cc.GetNextState(this);
                break;
              case "2":
                cc.P.Protocols="crrp";
                next=cc.GetNextState(this);
                break;
              case "3":
                cc.P.Protocols="https crrp";
                next=cc.GetNextState(this);
                break;
              case null:
                if(cc.P.Protocols!=null) {
                  next=cc.GetNextState(this);
                } else {
                  cc.Warning("E5264-24: selection required.");
                  next=null;
                }
                break;
              default:
                 cc.Warning("E5264-23: selection not accepted.");
                 next=null;
                 break;
            }
          }
        }
        
        /// <summary>
        /// A blank reply with no current value, or "-", clears the address. Otherwise the text must
        /// parse as an IPv4 or IPv6 address and is stored in IPAddress's normalised text form.
        /// </summary>
        class P_RepositoryLocalIPAddress: PropertyInputState { // query the local network interface IP address
          public override string Header { get { return "U4735-14: CUBE Repository Local IP Address"; }}
          public override string PropertyName { get { return "RepositoryLocalIPAddress"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            if(argument!=null && "-"!=argument) {
              IPAddress ipaddress;
              if(IPAddress.TryParse(argument, out ipaddress)) {
                cc.P.RepositoryLocalIPAddress=ipaddress.ToString();
                // The port step is created directly, which is also what GetNextState returns for
                // this state.
                next=new P_RepositoryLocalHttpPort();
              } else {
                cc.Warning("W4991-15: IP address malformed.");
                next=null;
              }
            } else {
              cc.P.RepositoryLocalIPAddress=null;
              next=new P_RepositoryLocalHttpPort();
            }
          }
        }
        
        class P_RepositoryLocalHttpPort: PropertyInputState { // query the local network interface HTTP listener port
          public override string Header { get { return "U4735-14: CUBE Repository Local HTTP Listener Port"; }}
          public override string PropertyName { get { return "RepositoryLocalHttpPort"; }}
          /// <summary>
          /// Shown in the label when no port is stored. A blank reply with no stored port still
          /// reaches Assess as null and clears the port.
          /// </summary>
          public override string DefaultValue { get { return "4712"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            if(argument!=null && "-"!=argument) {
              int port;
              // Accepts 1 to 65535 and stores port.ToString(), so "+8080" is saved as "8080",
              // while "0" or "70000" prints an error and prompts again.
              if(int.TryParse(argument,out port) && (0<port && port<=ushort.MaxValue)) {
                cc.P.RepositoryLocalHttpPort=port.ToString();
                next=cc.GetNextState(this);
              } else {
               cc.Error("W5004-01: invalid TCP port specification.");
               next=null;
              }
            } else {
              cc.P.RepositoryLocalHttpPort=null;
              // Passing this state to GetNextState marks https as configured, so the flow moves on
              // to relay endpoints or the manifest catalog.
              next=cc.GetNextState(this);
            }
          }
        }
      
        /// <summary>
        /// Free text stored without validation. Blank input keeps existing endpoints and warns when
        /// none exist, and GetNextState then marks crrp as configured.
        /// </summary>
        class P_RelayEndpoints: PropertyInputState {
          public override string Header { get { return "U5170-02: CUBE Network Relay Endpoints"; }}
          public override string PropertyName { get { return "CubeNetRelayEndpoints"; }}
          /// <summary>
          /// Concatenating a null value yields "[] &gt; ", so an unset value shows empty brackets.
          /// </summary>
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.P.CubeNetRelayEndpoints) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case null:
                if(cc.P.CubeNetRelayEndpoints!=null) {
                  next=cc.GetNextState(this);
                } else {
                  cc.Warning("W5264-25: endpoint required.");
                  next=null;
                }
                break;
              default:
                cc.P.CubeNetRelayEndpoints=argument;
                next=cc.GetNextState(this);
                break;
            }
          }
        }
        
        /// <summary>
        /// Blank input stores ManifestCatalogDefault only when nothing is set and otherwise keeps
        /// the current value. Any other text is stored unchecked.
        /// </summary>
        class P_ManifestCatalog: PropertyInputState { // query the URL of the manifest catalog server  
        
          public override string Header { get { return "U5264-12: Manifest Catalog Publication"; }}
          public override string PropertyName { get { return "ManifestCatalog"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.P.ManifestCatalog??ManifestCatalogDefault) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case null:
                if(cc.P.ManifestCatalog==null) {
                  cc.P.ManifestCatalog=ManifestCatalogDefault;
                }
                next=cc.GetNextState(this);
                break;
              default:
                cc.P.ManifestCatalog=argument;
                next=cc.GetNextState(this);
                break;
            }
          }
        }
        
        /// <summary>
        /// Blank input falls back to the current name or the uppercased CommonName, so in practice
        /// only "-" clears the service name.
        /// </summary>
        class P_ServiceName: PropertyInputState { // query processing service name
          public override string Header { get { return "U4980-03: Service Name"; }}
          public override string PropertyName { get { return "ServiceName"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.P.ServiceName??GetDefaultName(cc)) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, String argument, out StateBase next) { 
            argument=argument??GetDefaultName(cc);
            switch(argument) {
              case null:
              case "-":
                cc.P.ServiceName=null;
                next=cc.GetNextState(this);
                break;
              default:
                // Accepts 1 to 256 printable ASCII characters, space through tilde, and rejects
                // any text containing a slash or backslash; "My Service" passes and "a/b" fails.
                if(System.Text.RegularExpressions.Regex.IsMatch(argument,@"^(?!.*[\\\/])[\x20-\x7E]{1,256}$")) {
                  cc.P.ServiceName=argument;
                  next=cc.GetNextState(this);
                } else {
                   cc.Error("E5004-02: service-name malformed.");
                   next=null;
                }
                break;
            }
          }
          private string GetDefaultName(Abstract.IConfiguratorToAction cc) {
            return cc.CommonName.ToUpper(); // default name is application name
          }
        }
        
        /// <summary>
        /// Same rules as P_ServiceName. The default is "CUBE Repository Host " followed by the
        /// uppercased CommonName, and the label reads the configurator's ServiceDisplayName.
        /// </summary>
        class P_ServiceDisplayName: PropertyInputState { // query the processing service display name
          public override string Header { get { return "R5157-03: Service Display Name"; }}
          public override string PropertyName { get { return "ServiceDisplayName"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.ServiceDisplayName??GetDefaultName(cc)) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            argument=argument??GetDefaultName(cc);
            switch(argument) {
              case null:
              case "-":
                cc.P.ServiceDisplayName=null;
                next=cc.GetNextState(this);
                break;
              default:
                if(System.Text.RegularExpressions.Regex.IsMatch(argument,@"^(?!.*[\\\/])[\x20-\x7E]{1,256}$")) {
                  cc.P.ServiceDisplayName=argument;
                  next=cc.GetNextState(this);
                } else {
                   cc.Error("E5004-02: service-name malformed.");
                   next=null;
                }
                break;
            }
          }
          private string GetDefaultName(Abstract.IConfiguratorToAction cc) {
            return "CUBE Repository Host " + cc.CommonName.ToUpper(); // default name is "CUBE Repository Host XXX"
          }
        }
        
        /// <summary>
        /// Unlike the service names, there is no default here, so blank input with no current
        /// domain clears it, as does "-". Text is checked with the same printable-ASCII, slash-free
        /// pattern.
        /// </summary>
        class P_ManagementDomain: PropertyInputState { // query the management domain for service administration
          public override string Header { get { return "R5182-06: Management Domain"; }}
          public override string PropertyName { get { return "ManagementDomain"; }}
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { 
            return "[" + (cc.P.ManagementDomain) + "] > "; 
          }
          protected override void Assess(RALVERIOConfigurator cc, String argument, out StateBase next) { 
            switch(argument) {
              case null:
              case "-": // no domain
                cc.P.ManagementDomain=null;
                next=cc.GetNextState(this);
                break;
              default:
                if(System.Text.RegularExpressions.Regex.IsMatch(argument,@"^(?!.*[\\\/])[\x20-\x7E]{1,256}$")) {
                  cc.P.ManagementDomain=argument;
                  next=cc.GetNextState(this);
                } else {
                   cc.Error("E5004-02: management domain identifier malformed.");
                   next=null;
                }
                break;
            }
          }
        }
        
        /// <summary>
        /// Any text is stored unchecked, while blank input with no current code, or "-", clears it.
        /// This state always continues to PublicAccess.
        /// </summary>
        class VoucherCodeDefault: PropertyInputState { // query the default voucher number for public access
          public override string Header { get { return "U4993-22: Default Voucher Code"; }}
          public override string PropertyName { get { return "VoucherCodeDefault"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case null:
              case "-":
                cc.P.VoucherCodeDefault=null;
                next=new PublicAccess();
                break;
              default:
                cc.P.VoucherCodeDefault=argument;
                next=new PublicAccess();
                break;
            }
          }
        }

        /// <summary>
        /// Only the exact word "public" is accepted, and the check is case-sensitive because
        /// PropertyInputState only trims. Blank input re-offers the current value, and with none
        /// set the property is cleared.
        /// </summary>
        class PublicAccess: PropertyInputState { // query the authentication group that grants public access
          public override string PropertyName { get { return "PublicAccess"; }}
          public override string Header { get { return "P4937-05: Public Access Groups"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case "public":
                cc.P.PublicAccess="public";
                next=new LogDestination();
                break;
              case null:
                cc.P.PublicAccess=null;
                next=new LogDestination();
                break;
              default:
                cc.Warning("W5004-21: group argument was not accepted.");
                next=null;
                break;
            }
          }
        }

        /// <summary>
        /// Blank input with no current value assigns a fixed default endpoint. Other input must be
        /// an absolute URI and is stored in Uri's string form, so a bare scheme and host gains a
        /// trailing slash.
        /// </summary>
        class LogDestination: PropertyInputState { // query destination for diagnostic log data
          public override string PropertyName { get { return "LogDestination"; }}
          public override string Header { get { return "U4734-10: Diagnostic Log Destination"; }}
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            switch(argument) {
              case null: // assign default
                cc.P.LogDestination="https://logup.vendor.example:42102/";
                next=cc.GetNextState(this); ;
                break;
              default:
                Uri uri;
                if(Uri.TryCreate(argument,UriKind.Absolute,out uri)) {
                  cc.P.LogDestination=uri.ToString();
                  next=cc.GetNextState(this);
                } else {
                  cc.Warning("U4734-10: Log destination URI expected.");
                  next=null;
                }
                break;
            }
          }
        }
        
        /// <summary>
        /// Lists numbered choices although it is a property state. The argument is compared with
        /// the stored value first, so blank input, which PropertyInputState turns into that value,
        /// simply moves on to ConfigurationPrinting.
        /// </summary>
        class RepositoryServices: PropertyInputState {
          public override string PropertyName { get { return "RepositoryServices"; }}
          public override string Header { get { return "R4981-11: Repository Services"; }}
          public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) { 
            yield return "1) No Services";
            yield return "2) Enable Home Repository Service";
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
            if(argument==cc.P.RepositoryServices) {
              next=cc.GetNextState(this);
            } else {
              switch(argument) {
              case "":
              case null:  
                next=cc.GetNextState(this);
                break;
              case "1":
                // "1" clears the services and "2" stores a fixed service identifier.
                cc.P.RepositoryServices=null;
                next=cc.GetNextState(this);
                break;
              case "2":
                cc.P.RepositoryServices="cube/home-5028";
                next=cc.GetNextState(this);
                break;
              default:
                cc.Warning("E5031-03: invalid selection " + argument.Quote() + " .");
                next=null;
                break;
            }
            }
          }
        }

        /// <summary>
        /// Blank input defaults to "q" and returns to the main menu. "1" prints the certificate and
        /// "l" lists the stores synchronously, and both return null so this menu is shown again.
        /// </summary>
        class CertificateMenu: MenuInputState { // certificate configuration menu
          public override string Header { get { return "U4735-19: Certificate Configuration"; }}
          public override string DefaultOption { get { return "Q"; }}
          public override IEnumerable<string> Options { get { 
            yield return "1) Show Certificate";
            yield return "2) Request Certificate";
            yield return "3) Export Credential";
            yield return "";
            yield return "L) List Certificates in CertStores";
            yield return "R) Remove Certificate from CertStores";
            yield return "";
            yield return "Q) Exit Certificate Menu";
          } }
          
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             switch(argument) {
               case "1":
                 cc.CertificatePrint();
                 next=null;
                 break;
               case "2":
                 next=new CertificateRequestMenu();
                 break;
               case "3":
                 // Export first asks for a file name. The exporter object is carried into
                 // CertificateFileNameInput, which fills it in and runs it.
                 next=new CertificateFileNameInput(new CertificateExporter());
                 break;
               case "q":
                 next=new ConfigurationExists();
                 break;
               case "r":
                 // Removal first asks for a hash. Once the hash is accepted, the lambda copies it
                 // into a removal action that returns to a new CertificateMenu on success and on
                 // failure.
                 next=new CertificateHashInput(j => new ActionRunning(new CertificateMenu(), new CertificateStoreRemoval(){ CertHashString=j.CertHashString }));
                 break;
              case "l":
                // Wait blocks the event handler until the listing completes.
                new CertificateListing(){ Configurator=cc }.Execute().Wait();
                next=null;
                break;
              default:
                 cc.Warning("W5004-04: choice was not accepted.");
                 next=null;
                 break;    
             }
          }
        }
        
        /// <summary>
        /// Both requests run through ActionRunning, which returns to this menu on failure and
        /// reruns Assessment on success. Blank input defaults to "q" and goes back to
        /// CertificateMenu.
        /// </summary>
        class CertificateRequestMenu: MenuInputState { // certificate request menu
          public override string Header { get { return "U4735-19: Certificate Request"; }}
          public override string DefaultOption { get { return "Q"; }}
          public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) { 
            return new string[] {
              "1) Generate self-signed X.509 Certificate",
              "2) Request BRALERA Repository X.509 Certificate",
              "",
              "Q) Cancel Certificate Request",
            };
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             switch(argument) {
               case "1":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.CertificateRequestSelfSigned(),new Assessment());
                 break;
               case "2":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.CertificateRequestTrustedName(),new Assessment());
                 break;
               case "q":
                 next=new CertificateMenu();
                 break;
              default:
                 cc.Warning("W5004-06: choice was not accepted.");
                 next=null;
                 break;    
             }
          }
        }

        /// <summary>
        /// Derives from InputState directly, so only the text matters: blank text warns and returns
        /// to CertificateMenu, and any other text is stored untrimmed as the exporter's FileName.
        /// </summary>
        class CertificateFileNameInput: InputState {
          public CertificateExporter Exporter { get; }
          public CertificateFileNameInput(CertificateExporter certificateExporter) {
            this.Exporter=certificateExporter;
          }
          public override string GetHeader() { return "U5025-04: Export Credential (PKCS#12)"; }
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { return "File Name > "; }
          public override bool Assess(RALVERIOConfigurator cc, InputEvent e, out StateBase next) {
            if(!string.IsNullOrWhiteSpace(e.Text)) {
              this.Exporter.FileName=e.Text;
              // No next state is given, so the export returns to CertificateMenu whether it
              // succeeds or fails.
              next=new ActionRunning(new CertificateMenu(),this.Exporter);
            } else {
              cc.Warning("W5024-04: file name required.");
              next=new CertificateMenu();
            };
            return next!=null;
          }
        }
        
        /// <summary>
        /// Holds the accepted hash together with a factory for the following state, so the same
        /// prompt can feed different actions. Cancel returns to CertificateMenu.
        /// </summary>
        class CertificateHashInput: InputState {
          public Func<CertificateHashInput,StateBase> Next { get; }
          public string CertHashString { get; private set; }
          public CertificateHashInput(Func<CertificateHashInput,StateBase> next) {
            this.Next=next;
          }
          public override string GetHeader() { return "R5024-08: Remove Certificate from CertStores"; }
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { return "Certificate Hash (HEX) > "; }
          public override bool Assess(RALVERIOConfigurator cc, InputEvent e, out StateBase next) {
            if(e.WasCancelled) {
              next=new CertificateMenu();
            } else if(Regex.IsMatch(e.Text,@"^[0-9A-Fa-f]+$")) {
              this.CertHashString = e.Text;
              next=this.Next(this);
            } else {
              cc.Warning("W5025-01: HEX encoded certificate hash (SHA-1) expected.");
              next=null;
            }
            return next!=null;
          }
        }
        /// <summary>
        /// The first entry depends on the assessed status: install when the service is not
        /// installed, start when it is installed but stopped. Stop is listed only while the service
        /// is running.
        /// </summary>
        class ServiceMenu: MenuInputState { // service configuration menu
          public override string Header { get { return "M5023-04: Service Process Configuration"; }}
          /// <summary>
          /// DefaultOption stays empty, so blank input reaches Assess as null and returns to the
          /// main menu like "q".
          /// </summary>
          public override string GetLabel(Abstract.IConfiguratorToAction cc) { return "[Q] > "; }
          public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) { 
            if(!cc.Status.IsServiceInstalled) {
              yield return "I) Install and Start Service";
            } else if(!cc.Status.IsServiceRunning){
              yield return "S) Start Service";
            }
            if(cc.Status.IsServiceRunning) {
              yield return "T) Stop Service";
            }
            yield return "U) Remove Service";
            yield return "";
            yield return "Q) Exit Service Menu";
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             switch(argument) {
               case "i":
                 // "i" installs and starts, while "s" only starts an installed service.
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.ServiceInstallation(install:true,start:true),new Assessment());
                 break;
               case "s":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.ServiceInstallation(install:false,start:true),new Assessment());
                 break;
               case "t":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.ServiceStop(),new Assessment());
                 break;
               case "u":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.ServiceRemoval(),new Assessment());
                 break;
               case "q":
               case null:
                 next=new ConfigurationExists();
                 break;
               default:
                 cc.Warning("W5004-16: unsupported option.");
                 next=null;
                 break;      
             }
          }
        }
        
        /// <summary>
        /// "p" and "v" are listed only when the matching parameter is set. The label comes from
        /// MenuInputState as "Choice [Q] &gt; ", and blank input returns to the main menu.
        /// </summary>
        class PublicAccessMenu: MenuInputState { // public access configuration menu
          public override string DefaultOption { get { return "Q"; }}
          public override IEnumerable<string> GetOptions(Abstract.IConfiguratorToAction cc) { 
            if(cc.P.PublicAccess!=null) {
              yield return "P) Grant Public Access";
            }
            if(cc.P.VoucherCodeDefault!=null) {
              yield return "V) Setup Default Voucher Code";
            }
            yield return "Q) Exit Access Control Menu";
          }
          protected override void Assess(RALVERIOConfigurator cc, string argument, out StateBase next) { 
             switch(argument) {
               case "p":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.PublicAccessConfigurator(),new Assessment());
                 break;
               case "v":
                 next=new ActionRunning(this,new DRATAVEL.Setup.Actions.VoucherCodeConfigurator(),new Assessment());
                 break;
               case "": case "q":
                 next=new ConfigurationExists();
                 break;
               default:
                 cc.Warning("W5004-18: unsupported option.");
                 next=null;
                 break;    
             }
          }
        }

      // Secondary states - reused in multiple operations

      class Ready: ConclusiveState { }
      /// <summary>
      /// Carries the exception that ended the run, and ConclusiveEnter hands it to every queued
      /// Start caller.
      /// </summary>
      class Failed: ConclusiveState { 
        public override System.Exception Error { get; }
        public Failed(System.Exception error) {
          this.Error=error;
        }
       }
      /// <summary>
      /// Error stays null, so waiters complete without an error.
      /// </summary>
      class Cancelled: ConclusiveState { }
    
      // Auxiliary data

      class PreparationCompletedEvent: EventBase { }
      /// <summary>
      /// Carries the generator's Status and the task's exception, which is an AggregateException
      /// when the task faulted and null otherwise.
      /// </summary>
      class AssessmentResultEvent: EventBase {
        public AssessmentStatus Status { get; }
        public System.Exception Error { get; }
        public AssessmentResultEvent(AssessmentStatus status, System.Exception exception) {
          this.Status=status;
          this.Error=exception;
        }
      }
      /// <summary>
      /// Reply from the console helper, routed by ProcessInput to the current input state.
      /// </summary>
      class InputEvent: EventBase {
        public string Text;
        public bool WasCancelled;
        public InputEvent(string text, bool wascancelled) {
          this.Text=text;
          this.WasCancelled=wascancelled;
        }
      }
      /// <summary>
      /// Queued from OnEnterState, so the following transition happens when the event is processed
      /// rather than during the current entry.
      /// </summary>
      class GotoStateEvent: EventBase {
        public StateBase Next { get; }
        public GotoStateEvent(StateBase next) {
          this.Next=next;
        }
      }
      /// <summary>
      /// Carries no data; ProcessActionRun reads the action to run from the current ActionRunning
      /// state.
      /// </summary>
      class ActionRunEvent: EventBase {
      }
      /// <summary>
      /// Reports the end of an action, with a null Error on success.
      /// </summary>
      class ActionCompleteEvent: EventBase {
        public ActionRunEvent Trigger { get; }
        public System.Exception Error { get; }
        public ActionCompleteEvent(ActionRunEvent e,System.Exception exception) {
          this.Trigger=e;
          this.Error=exception;
        }
      }
      
      /// <summary>
      /// Start events waiting for a conclusive state. ProcessStart adds to it, and ConclusiveEnter
      /// takes all entries at once.
      /// </summary>
      readonly Common.WaitableEventQueue<Common.WaitableEvent> _conclusionwaiters;
      public string CertHashString { get; set; }

      /// <summary>
      /// Used by P_ManifestCatalog both for its label and as the value stored on blank input.
      /// </summary>
      public static string ManifestCatalogDefault {
        get { return "cube:people.vendor.example"; }
      }
      
			/// <summary>
			/// Constructor
			/// </summary>
			public RALVERIOConfigurator () {
        // Each handler is registered against its own event type, and every handler other than
        // ProcessStart checks the current state before acting, except ProcessGotoState.
        this._conclusionwaiters=new WaitableEventQueue<WaitableEvent>();
        
        this.AddHandler<StartEvent>(this.ProcessStart);
        this.AddHandler<AssessmentResultEvent>(this.ProcessAssessment);
        this.AddHandler<GotoStateEvent>(this.ProcessGotoState);
        this.AddHandler<ActionRunEvent>(this.ProcessActionRun);
        this.AddHandler<ActionCompleteEvent>(this.ProcessActionComplete);
        this.AddHandler<CertificateInstalledEvent>(this.ProcessCertificateInstalled);
        this.AddHandler<PreparationCompletedEvent>(this.ProcessPreparationCompleted);
        this.AddHandler<InputEvent>(this.ProcessInput);
			}
			
			/// <summary>
			/// Start this object is logically useful.
			/// </summary>
			public override System.Threading.Tasks.Task Start () {
         // The returned task is the StartEvent's own task. ProcessStart completes it at once when
         // setup is already conclusive or an error occurs, and otherwise parks it until a
         // conclusive state is entered.
         return this.QueueEvent(new StartEvent()).Task;
			}
			
			/// <summary>
			/// Method called on entering a state.
			/// </summary>
			/// <param name="snew">the state entered</param>
			/// <remarks>nested state entry</remarks>
      protected override void OnEnterState(StateBase snew) {
        // None of the cases below calls SetState directly. Each one starts asynchronous work or
        // queues an event, so every transition passes through the event queue.
        base.OnEnterState(snew);
        switch(snew) {
          case Preparation _: // queue completion event
               this.PreparationWork();
               break;
          case Assessment _:  // assessment - generate and print
               this.AssessmentEnter();
               break;
          case ConfigurationPrinting _: // review the changed configuration, ask for confirmation
               this.ConfigurationSummary();
               this.QueueEvent(new GotoStateEvent(new Review()));
               break;
          case InputState s: // configuration menu and input request
               this.InputStateEnter(s);
               break;
          case Saving _: // serialize configuration to local data directory
               this.ConfigurationWrite();
               this.QueueEvent(new GotoStateEvent(new Assessment()));
               break;
          case ActionRunning u: // run the specified action
               this.QueueEvent(new ActionRunEvent());
               break;
          case ConclusiveState s: // any conclusion - complete waiter if present
               this.ConclusiveEnter(s);
               break;
        }
      }
      
      /// <summary>
      /// ConfigurationDetect runs synchronously first, then the generator runs asynchronously, and
      /// its continuation queues the result whether the task succeeded or faulted.
      /// </summary>
      void AssessmentEnter() {
          this.ConfigurationDetect();
          var assessment=new DRATAVEL.Setup.Actions.AssessmentGenerator();
          assessment.WithConfigurator(this)
          .Execute()
          .ContinueWith(t => this.AssessmentCompleted(assessment,t));
      } 
      
      void AssessmentCompleted(DRATAVEL.Setup.Actions.AssessmentGenerator assessment, Task t) {
        this.QueueEvent(new AssessmentResultEvent(assessment.Status,t.Exception));
      } 
      
      /// <summary>
      /// Also called by ProcessInput to prompt again after a rejected reply. The console request
      /// runs asynchronously, and its continuation turns a faulted request into ErrorEvent, a null
      /// result into ErrorEvent with InvalidOperationException, and anything else into InputEvent.
      /// </summary>
      void InputStateEnter(InputState input) {
        var inputparameters = new Common.Shell.InteractiveConsoleHelper.InputParameters(){
            Options=input.GetOptions(this)?.ToArray(),
            Header=input.GetHeader(),
            Description=input.GetDescription(),
            Label=input.GetLabel(this)
        };
        ConsoleHelper.InputRequest(inputparameters).ContinueWith(t => {
          Exception e=t.Exception;
          if(e!=null) {
            this.QueueEvent(new ErrorEvent(e));
          } else {
            var r=t.Result;
            if(r!=null) {
              this.QueueEvent(new InputEvent(r.Text,r.WasCancelled));
            } else {
              this.QueueEvent(new ErrorEvent(new System.InvalidOperationException()));
            }
          }
        });
       }
     
      void ConclusiveEnter(ConclusiveState conclusive) {
              // All current waiters are taken together and completed with the state's Error
              // through the deferred worker rather than inline in this handler.
              var waiters=this._conclusionwaiters.Detach();
              var error=conclusive.Error;
              DeferredCompletionWorker.Instance.QueueWork(()=> waiters.Complete(error));
      }
      
      /// <summary>
      /// Successor table for wizard steps that do not create their successor themselves. With
      /// Protocols "https crrp" the order is CommunicationModel, LocalIPAddress, LocalHttpPort
      /// (marks https), RelayEndpoints (marks crrp), ManifestCatalog, ServiceName,
      /// ServiceDisplayName and ManagementDomain. VoucherCodeDefault and PublicAccess then chain
      /// directly to LogDestination, which leads to RepositoryServices and then
      /// ConfigurationPrinting.
      /// </summary>
      StateBase GetNextState(StateBase argument) {
          switch(argument) {
            case LogDestination _: // logging destination
              return new RepositoryServices();
            case RepositoryServices _: // repository services
              return new ConfigurationPrinting();
            case P_DatabaseCatalogName _: // database name  
              return new P_DatabaseBackupFileName();
            case P_DatabaseBackupFileName _: // database backup file
              return new P_CommunicationModel();
            case P_CommunicationModel _: // https support or not (select relay only)
              return this.GetNextCommunicationSetup(argument);
            case P_RepositoryLocalIPAddress _: // local IP address
              return new P_RepositoryLocalHttpPort();
            case P_RepositoryLocalHttpPort _:
              this.SetProtocolConfigured("https");
              return this.GetNextCommunicationSetup(argument);
            case P_RelayEndpoints _:
              this.SetProtocolConfigured("crrp");
              return this.GetNextCommunicationSetup(argument);
            case P_ManifestCatalog _: // manifest catalog
              return new P_ServiceName();
            case P_ServiceName _: // service name
              return new P_ServiceDisplayName();
            case P_ServiceDisplayName _: // service display name
              return new P_ManagementDomain();
            case P_ManagementDomain _: // management domain
              return new VoucherCodeDefault();
            default:
              // Any state not listed throws here, and ProcessInput turns the exception into an
              // ErrorEvent.
              throw new InvalidOperationException("E5031-04: no follower state for [" + argument + "] defined.");
          }
      }
      
      /// <summary>
      /// Checks https before crrp, and moves on to the manifest catalog once every supported
      /// protocol has been marked. With Protocols "crrp" alone the flow goes straight to
      /// RelayEndpoints.
      /// </summary>
      StateBase GetNextCommunicationSetup(StateBase argument) { 
             if(IsProtocolSupported("https") && !IsProtocolConfigured("https")) {
              return new P_RepositoryLocalIPAddress();
             } else if(IsProtocolSupported("crrp") && !IsProtocolConfigured("crrp")) { 
              return new P_RelayEndpoints();
             } else {
              return new P_ManifestCatalog();
             }
      }
      
      bool IsProtocolSupported(string protocol) {
              // Substring test on the space-separated list stored by P_CommunicationModel.
              return P.Protocols.Contains(protocol);
      } 
      /// <summary>
      /// Protocols whose settings step has finished, consulted by GetNextCommunicationSetup so each
      /// protocol's step runs once. Entries are only added, never removed.
      /// </summary>
      ISet<string> _wasprotocolconfigured=new System.Collections.Generic.HashSet<string>();
      
      bool IsProtocolConfigured(string protocol) {
             return this._wasprotocolconfigured.Contains(protocol);
      }
      
      void SetProtocolConfigured(string protocol) {
            this._wasprotocolconfigured.Add(protocol);
      }
      
      
      
      /// <summary>
      /// From Initial it first enters Preparation, which starts the chain. The event is then
      /// completed at once when setup is already conclusive or an exception occurred, and otherwise
      /// parked among the conclusion waiters while setup is intermediate.
      /// </summary>
      void ProcessStart(StartEvent  e) {
          bool wait=false;
          Exception error=null;
          try { 
            if(this.State is Initial) {
              this.SetState(new Preparation());
            }
            switch(this.State) {
              case ConclusiveState p:
                break;
              case IntermediateState q:
                // wait takes Enqueue's result, so when the queue reports false the event is
                // completed immediately below.
                wait=this._conclusionwaiters.Enqueue(e);
                break;
              default:
                throw new InvalidOperationException("E5003-25: cannot configure in state [" + this.State + "].");
            }
          } catch(Exception f) {
             error=f;
          }
          if(!wait) {
            e.Complete(error);
          }
      }
       
      void ProcessPreparationCompleted(PreparationCompletedEvent e) {
        if(this.State is Preparation) {
          this.SetState(new Assessment());
        } else {
          this.ReportUnhandledEvent(e);
        }
      } 
      /// <summary>
      /// A faulted generator ends the run in Failed. Otherwise the status is stored, the full
      /// status is printed when Verbose is set or the Assessment asked for it, and the indication
      /// box is printed. An invalid configuration then leads to ConfigurationNotPresent, and a
      /// valid one leads to the main menu.
      /// </summary>
      void ProcessAssessment(AssessmentResultEvent e) {
          if(this.State is IntermediateState) {
            Exception error=e.Error;
            if(error!=null) {
              this.SetState(new Failed(error));
            } else {
              this.Status=e.Status;
              if(this.Verbose || this.State is Assessment s && s.ShowResult) {
                this.AssessmentStatusPrint(this.Status);
              }
              this.PrintAssessmentIndication();
              if(!this.Status.IsConfigurationValid) {
                  this.SetState(new ConfigurationNotPresent());
              } else {              
              AssessmentIndication indication;
              switch((indication=this.Status.Indication)) {
              default:
								this.SetState(new ConfigurationExists());
                break;
              }

              }
            }
          } else {
            this.ReportUnhandledEvent(e);
          }
      }
      /// <summary>
      /// Maps the indication to a message and severity. An indication without a case prints its
      /// enum name at Information severity, and Wait blocks until the box is printed.
      /// </summary>
      void PrintAssessmentIndication() {
          string report;
          string box="M5023-03: Assessment Indication";
          Common.LogSeverity severity=LogSeverity.Information;
          switch(this.Status.Indication) {
            case AssessmentIndication.ElevationRequired:
              report="Elevation required, run as administrator.";
              severity=LogSeverity.Error;
              break;
            case AssessmentIndication.ConfigurationRequired:
              report="Configuration NOT present, please configure.";
              severity=LogSeverity.Warning;
              break;  
            case AssessmentIndication.DnsConfiguration:
              // Uses the HostName stored in the parameters, which is the name that failed to
              // resolve.
              report="DNS hostname " + this.P.HostName.Quote() + " does NOT resolve, please\ncheck your name-server.";
              severity=LogSeverity.Warning;
              break;  
            case AssessmentIndication.CertificateRequired:
              report="Repository certificate is NOT available.";
              severity=LogSeverity.Warning;
              break;  
            case AssessmentIndication.ServiceInstall:
              report="Repository service is NOT installed.";
              severity=LogSeverity.Warning;
              break;  
            case AssessmentIndication.ServiceStart:
              report="Repository service is NOT running.";
              severity=LogSeverity.Warning;
              break;  
            case AssessmentIndication.ConnectionFails:
              report="Repository connection does NOT work.";
              severity=LogSeverity.Warning;
              break;   
            case AssessmentIndication.ReadyToRun:
              report="Repository service is running.";
              severity=LogSeverity.Success;
              break;   
            default:
              report=this.Status.Indication.ToString();
              break;  
          } 
          this.ConsoleHelper.PrintBox(report,box,severity).Wait();
      }

      /// <summary>
      /// Only input states accept InputEvent. A rejected reply prompts again with the same state
      /// object, so data it holds, such as an exporter or hash factory, is kept. Exceptions from
      /// Assess, such as GetNextState's or a failed directory creation, become an ErrorEvent.
      /// </summary>
      void ProcessInput(InputEvent e) {
        try {
              switch(this.State) {
                case InputState s: // configuration menu and input request
                  StateBase next;
                  if(s.Assess(this,e,out next)) {
                    this.SetState(next);
                  } else { // reentry
                    this.InputStateEnter(s);
                  }
                  break;
                default:
                  this.ReportUnhandledEvent(e);
                  break;
              }
        } catch(Exception x) {
            this.QueueEvent(new ErrorEvent(x));
        }
      }
      
      /// <summary>
      /// Applies the target state without checking the current one.
      /// </summary>
      void ProcessGotoState(GotoStateEvent e) {
        this.SetState(e.Next);
      }
      
      /// <summary>
      /// Exceptions thrown while starting the action are reported the same way as a faulted task,
      /// so ProcessActionComplete handles both.
      /// </summary>
      void ProcessActionRun(ActionRunEvent e) {
          switch(this.State) {
            case ActionRunning s:
              try {
                s.Action.WithConfigurator(this)
                .Execute()
                .ContinueWith(t=>this.QueueEvent(new ActionCompleteEvent(e,t.Exception)));
              } catch(Exception x) { // action startup exception
                this.QueueEvent(new ActionCompleteEvent(e,x));
              }
            break;
            default:
              this.ReportUnhandledEvent(e);
              break;
          }
      } 

      /// <summary>
      /// On failure it logs the error and returns to Previous. On success it writes the
      /// configuration when parameters were modified, then moves to Next; for "t" in ServiceMenu
      /// those are the menu itself and a new Assessment.
      /// </summary>
      void ProcessActionComplete(ActionCompleteEvent e) {
          switch(this.State) {
            case ActionRunning s:
              {
                Exception error=e.Error;
                if(error!=null) {
                  this.Error("E5004-05: CUBE repository setup action [" + s.Action + "] failed:\n" + error.ToSummaryString(),error);
                  this.SetState(s.Previous);
                } else {
                  if(this.ParametersAreModified()) {
                    this.ConfigurationWrite();
                  }
                  this.SetState(s.Next);
                }
              }
              break;
            default:
              this.ReportUnhandledEvent(e);
              break;
          }
      }     

      /// <summary>
      /// The credential is applied in every state, but the RepositoryCertificate parameter is
      /// updated only while an action runs, so the modification check after that action can pick it
      /// up. During Assessment the event is accepted without that update, and any other state
      /// reports it as unhandled after the credential is set.
      /// </summary>
      void ProcessCertificateInstalled(CertificateInstalledEvent e) {
        this.CredentialSet(e.Credential);
        switch(this.State) {
          case ActionRunning _: 
            this.P.RepositoryCertificate=this.GetRepositoryCertificateParameter();
            break;
          case Assessment _:
            break;
          default:
            this.ReportUnhandledEvent(e);
            break;
        } 
      }      

      /// <summary>
      /// Preparation has no work of its own, so queuing the completion event moves straight on to
      /// Assessment through ProcessPreparationCompleted.
      /// </summary>
      void PreparationWork() {
        this.QueueEvent(new PreparationCompletedEvent());
      }

		}
}
