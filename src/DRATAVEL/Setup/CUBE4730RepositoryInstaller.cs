/*
 * Drives an interactive CUBE repository setup as an event-driven state machine. Run queues a
 * RunEvent, which moves the machine from Initial to S_CheckExisting and parks the request in
 * _rqueue; entering Failed later completes that queue with the error. Entering each screen state
 * queues a ShowEvent. The STK executive then shows the form, and its outcome comes back as a
 * ResultEvent or ErrorEvent that ProcessResult turns into the next state. Along the way it
 * collects the installation type, a DNS name and a key algorithm, then creates a self-signed
 * certificate and adds it to the local machine's personal store. Background and asynchronous work
 * only queues events, so every state change made here happens inside an event handler.
 */
using System;
using System.IO;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Xml;

using System.Threading.Tasks;

using Common;
using Common.Stateful;

using DRATAVEL.UI.STK;
using DRATAVEL.UI.STK.Devices;

namespace DRATAVEL.Setup
{
   public partial class CUBE4730RepositoryInstaller : StatefulObject
   {
      /// <summary>
      /// Holds the RunEvent accepted by ProcessRun; entering Failed calls Complete on this queue
      /// with that state's error.
      /// </summary>
      private readonly WaitableEventQueue<RunEvent> _rqueue;
      /// <summary>
      /// The device and the executive are created on first use; ValidateStk reads Device, so the
      /// device is always built before the executive that wraps it.
      /// </summary>
      private readonly Lazy<IStkDevice> _device;
      private readonly Lazy<StkExecutive> _stk;

      public IStkDevice Device => _device.Value;

      //- assume system wide deployment, not service/user specific

      public string InstallationStatusFileName => "cube-installation-status.xml";

      /// <summary>
      /// Verified to exist in the constructor; the installation status file is looked up in this
      /// directory.
      /// </summary>
      public string WorkingDirectory { get; }

      protected StkExecutive STK => _stk.Value;

      /// <summary>
      /// Set from the install-choice screen: selection 1 gives Distributed, and selection 0 or any
      /// other value gives Standalone.
      /// </summary>
      public DRATAVELInstallationType InstallationType { get; private set; }

      /// <summary>
      /// Name of the screen most recently handed to the STK executive, recorded when a ShowEvent is
      /// processed.
      /// </summary>
      protected string CurrentScreen { get; private set; }

      public string RepositoryDnsName { get; private set; }

      /// <summary>
      /// Raw text from the algorithm screen; it is only checked later, when CreateKeyPair accepts
      /// nothing but "RSA2048".
      /// </summary>
      public string KeyAlgorithm { get; private set; }

      /// <summary>
      /// Set when CertificateCreatedEvent arrives in S_CertificateSelfSigned, and read by
      /// ExportToStore.
      /// </summary>
      public X509Certificate2 CertificateJustCreated { get; private set; }

      /// <summary>
      /// Hex thumbprint of the certificate added to the store, as returned by GetCertHashString.
      /// </summary>
      public string CertificateReference { get; private set; }

      //- ---------------------------------------------------------------------

      public CUBE4730RepositoryInstaller(
         string directory
      )
      {
         // A missing directory makes construction fail at once, rather than later when the status
         // file is read.
         WorkingDirectory = Directory.Exists(directory)
                                     ? directory
                                     : throw new DirectoryNotFoundException("E4731-07: working directory not found.");

         // Neither the flow resource nor the console device is touched until the first screen is
         // shown.
         _stk = new Lazy<StkExecutive>(ValidateStk);
         _device = new Lazy<IStkDevice>(ValidateDevice);

         _rqueue = new WaitableEventQueue<RunEvent>();

         // Only RunEvent starts the machine; the handlers below react to events queued while it
         // runs.
         AddHandler<RunEvent>(ProcessRun);

         //- stages

         AddHandler<InstallationFoundEvent>(ProcessInstallationFound);
         AddHandler<InstallationNotPresentEvent>(ProcessInstallationNotPresent);

         AddHandler<CertificateCreatedEvent>(ProcessCertificateCreated);
         AddHandler<CertificateToStoreEvent>(ProcessCertificateToStore);

         //- results

         AddHandler<ResultEvent>(ProcessResult);

         //- error        

         AddHandler<ErrorEvent>(ProcessError);

         //- stk forms etc

         AddHandler<ShowEvent>(ProcessShow);
      }

      protected override bool ShowEvents => true;

      protected override bool ShowState => true;

      //- ---------------------------------------------------------------------

      protected void Check(bool condition, string message)
      {
         // Any false condition becomes an ApplicationException carrying the given message.
         if(!condition)
         {
            throw new ApplicationException(message);
         }
      }

      //- ---------------------------------------------------------------------

      private IStkDevice ValidateDevice()
      {
         return new StkConsoleDevice();
      }

      private StkExecutive ValidateStk()
      {
         var flow = StkFactory.LoadFromResource("CubeRepositorySetupFlow.xml");
         var executive = new StkExecutive(Device, flow);        

         return executive;
      }

      //- ---------------------------------------------------------------------

      protected override void OnEnterState(StateBase snew)
      {
         base.OnEnterState(snew);

         switch(snew)
         {
            // S_CheckExisting has no screen; reading the status file queues
            // InstallationFoundEvent, InstallationNotPresentEvent or ErrorEvent.
            case S_CheckExisting found:
               {
                  //- file path is fixed, no need to query user

                  ReadInstallationStatus();

                  return;
               }

            // Every state derived from StateWithScreen gets a screen named after its class.
            case StateWithScreen:
               {
                  //- STK executive shows form ...

                  EnterScreen(snew);

                  if(snew is S_CertificateSelfSigned)
                  {
                     //- self-signed is quick, create in background
                     
                     Task.Factory.StartNew(ValidateSelfSignedCertificate);
                  }

                  return;
               }

            case Failed fail:
               {
                  // Hands the failure's error to the queue holding the parked run request.
                  _rqueue.Complete(fail.Error);

                  return;
               }
         }
      }

      private void EnterScreen(StateBase snew)
      {
         // The screen name is the state's class name without its "S_" prefix, so S_InstallChoice
         // is shown as "InstallChoice".
         EnterScreen(snew.GetType().Name.TrimPrefix("S_"));
      }

      private void EnterScreen(string screen)
      {
         Trace("M4731-11: enter screen " + screen.Quote() + " ...");

         //- slightly async to let state system to initialize

         QueueEvent(new ShowEvent(screen));
      }

      private void LeaveScreen()
      {
         CurrentScreen = null;
      }

      /// <summary>
      /// Continuation of STK.Show. A faulted task becomes an ErrorEvent carrying its
      /// AggregateException; otherwise its result becomes a ResultEvent. Either way, the outcome is
      /// handled on the event queue and not on the continuation's thread.
      /// </summary>
      private void QueueResult(Task<StkResult> task)
      {
         if(task.Exception is Exception error)
         {
            QueueEvent(new ErrorEvent(error));
         }
         else
         {
            QueueEvent(new ResultEvent(task.Result));
         }

         return;
      }

      //- ---------------------------------------------------------------------

      /// <summary>
      ///   Wait till installation is done and return the result.
      /// </summary>

      public Task<int> Run() => QueueEvent(new RunEvent()).Task;

      /// <summary>
      /// Only a run from Initial is accepted: it enters S_CheckExisting and parks the event instead
      /// of completing it. In any other state, or if starting fails, the event is left unqueued and
      /// is completed at once with the caught exception.
      /// </summary>
      private void ProcessRun(RunEvent e)
      {
         var enqueued = false;

         Exception failed = null;

         try
         {
            if(State is Initial)
            {
               SetState(new S_CheckExisting());

               //-
               //- schedule it afterwards for successive runs NOT to run immediately,
               //- the queue makes sure that run request gets handled ONLY after the
               //- state machine is fully initialized ...
               //-

               enqueued = _rqueue.Enqueue(e);
            }
            else
            {
               throw new InvalidOperationException("E4731-10: CUBE cannot run in state [" + State + "].");
            }
         }
         catch(Exception error)
         {
            failed = error;
         }

         //- if something went wrong, let caller know ...
         //- the completion triggers the assigned Action<T> in the event
            
         if (!enqueued)
         {
            // Completing here ends the caller's Run task immediately.
            e.Complete(failed);
         }
      }

      private void ProcessInstallationNotPresent(InstallationNotPresentEvent e)
      {
         // Outside S_CheckExisting the event does not fit the flow, so it is reported instead of
         // changing state.
         if(State is S_CheckExisting)
         {
            SetState(new S_InstallChoice());
         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      private void ProcessCertificateCreated(CertificateCreatedEvent e)
      {
         if(State is S_CertificateSelfSigned)
         {                                       
            // Stored before the state change so that the save step and the later export can read
            // it.
            CertificateJustCreated = e.Certificate;
            
            SetState(new S_SaveCertificate());
         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      private void ProcessCertificateToStore(CertificateToStoreEvent e)
      {
         if(State is S_SaveCertificate)
         {
            // The store is written from the event handler, and only the thumbprint is kept as the
            // reference.
            CertificateReference = ExportToStore();
            
            SetState(new S_InstallPathConfirm());
         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      private void ProcessShow(ShowEvent e)
      {
         try
         {
            // Recorded before Show is called, so CurrentScreen names the requested form even if
            // Show throws.
            CurrentScreen = e.Screen;

            //- just to wire task callback pump ...

            STK.Show(e.Screen).ContinueWith(QueueResult);
         }
         catch(Exception exception)
         {
            // A synchronous failure, whether creating the executive or calling Show, ends in
            // Failed through an ErrorEvent.
            QueueError(exception);
         }
      }
      
      private void ProcessResult(ResultEvent e)
      {
         // Rejecting the certificate-choice screen steps back to S_InstallChoice; rejecting any
         // other screen queues an abort error, which leads to Failed.
         if (!e.Result.Accepted)
         {
            if(State is S_InstallCertificate)
            {
               //- nothing created yet, so just step back to beginning ...
               
               SetState(new S_InstallChoice());
            }
            else
            {
               QueueError(new ApplicationException("E4731-08: CUBE installation aborted."));
            }
         }
         else if (State is S_InstallChoice)
         {
            InstallationType = e.Result.Selection switch
            {
               0 => DRATAVELInstallationType.Standalone,
               1 => DRATAVELInstallationType.Distributed,
               _ => DRATAVELInstallationType.Standalone
            };

            SetState(new S_InstallCertificate());
         }
         else if (State is S_InstallCertificate)
         {
            // Selection 0 requests a new certificate by name; 1 and every other value go to
            // selecting an existing one.
            switch(e.Result.Selection)
            {
               case 0:
                  {
                     SetState(new S_CertificateRequestName());

                     break;
                  }

               case 1:
               default:
                  {
                     SetState(new S_CertificateSelect());

                     break;
                  }
            }
         }
         else if (State is S_CertificateRequestName)
         {
            // A valid host name is kept and the flow moves on. Empty text returns to the
            // certificate choice. Anything else logs a warning and shows the same screen again,
            // because EnterScreen(State) re-shows the current state without changing it.
            if(IsValidRepositoryDnsName(e.Result.Text))
            {
               RepositoryDnsName = e.Result.Text;

               SetState(new S_CertificateRequestAlgorithm());
            }
            else if (string.IsNullOrEmpty(e.Result.Text))
            {
               SetState(new S_InstallCertificate());
            }
            else
            {
               Warning("W4731-12: repository DNS name was not accepted.");

               EnterScreen(State);
            }
         }        
         else if (State is S_CertificateRequestAlgorithm)
         {
            // Only selection 0 proceeds, and the screen's text is taken as the algorithm name
            // without being checked here.
            switch(e.Result.Selection)
            {
               case 0:
                  {
                     KeyAlgorithm = e.Result.Text;
                     
                     SetState(new S_CertificateAuthorityChoice());
                     
                     break;
                  }

               default:
                  {
                     Warning("W4731-14: algorithm was not supported.");

                     EnterScreen(State);

                     break;
                  }
            }
         }
         else if (State is S_CertificateAuthorityChoice)
         {
            // Only selection 0 (self-signed) proceeds; selection 1 warns and shows the same screen
            // again.
            switch(e.Result.Selection)
            {
               case 0:
                  {
                     SetState(new S_CertificateSelfSigned());

                     break;
                  }

               case 1:
                  {
                     Warning("E4731-13: authority choice was not supported.");

                     EnterScreen(State);

                     break;
                  }
            }
         }
         else if(State is S_SaveCertificate)
         {
            //- *.pfx save to file or to certificate store ...

            switch(e.Result.Selection)
            {
               // The export goes through its own event, so ProcessCertificateToStore checks that
               // the machine is still in S_SaveCertificate before writing.
               case 0:
                  {
                     QueueEvent(new CertificateToStoreEvent());
                     
                     break;
                  }

               default:
                  {
                     Warning("E4734-04: key store selection was not supported.");

                     EnterScreen(State);

                     break;
                  }
            }
         }
         else
         {
            ReportUnhandledEvent(e);
         }
      }

      private void ProcessError(ErrorEvent e)
      {
         // An error arriving while already Failed is reported and not turned into another Failed
         // state, so the first error is the one passed to the run queue.
         if(State is Failed)
         {
            //- let outer handler catch exception ...

            ReportUnhandledEvent(e);
         }
         else
         {
            SetState(new Failed(e.Error));
         }
      }

      //- ---------------------------------------------------------------------

      private AsymmetricAlgorithm CreateKeyPair()
      {
         AsymmetricAlgorithm keypair;

         // Only the exact text "RSA2048", which yields a 2048-bit RSA key, is supported; any other
         // value, including null, throws NotSupportedException.
         switch (KeyAlgorithm)
         {
            case "RSA2048":               
               {
                  keypair = System.Security.Cryptography.RSA.Create(2048);

                  break;
               }

            default:
               {
                  throw new NotSupportedException(
                     $"E4732-03: algorithm " + KeyAlgorithm.Quote() + " was not supported."
                     );
               }
         }

         Trace($"M4734-03: created key-pair [{keypair}] ...");

         return keypair;
      }

      /// <summary>
      /// Builds a request whose subject is CN set to RepositoryDnsName, encoded as UTF-8, signed
      /// with SHA-256 and, for RSA keys, PKCS#1 padding.
      /// </summary>
      private CertificateRequest CreateCertificateRequest()
      {
         //- https://developers.yubico.com/PIV/Introduction/YubiKey_and_OpenSSL.html

         var x = new X500DistinguishedName(
            $"CN=" + RepositoryDnsName, X500DistinguishedNameFlags.ForceUTF8Encoding
            );

         var keypair = CreateKeyPair();

         //- here we are actually doing allocation ...

         var hash = System.Security.Cryptography.HashAlgorithmName.SHA256;

         CertificateRequest csr;

         switch(keypair)
         {
            case System.Security.Cryptography.RSA prime:
               {
                  csr = new CertificateRequest(
                     x, prime, hash, System.Security.Cryptography.RSASignaturePadding.Pkcs1
                     );

                  break;
               }

            default:
               {
                  throw new NotSupportedException(
                     $"E4732-04: asymmetric key [{keypair}] was not supported."
                     );
               }
         }

         Trace($"M4734-03: created certificate request [{csr}] ...");

         return csr;
      }

      /// <summary>
      /// Runs on a background task; success and exceptions alike are turned into queued events, so
      /// nothing escapes the task.
      /// </summary>
      private void ValidateSelfSignedCertificate()
      {
         try
         {
            var request = CreateCertificateRequest();

            //- ok, do here first

            var now = DateTime.UtcNow;

            // Truncates to midnight UTC: a call at 14:30 UTC gives a start of 00:00 that day and
            // an end 100 days later, also at 00:00.
            now = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
            // The DateTime built above has Utc kind, so ToUniversalTime leaves it unchanged.
            now = now.ToUniversalTime();

            //- scheduled to be valid from ...

            var notbefore = new DateTimeOffset(now);

            //- suprising ... this one is also UTC, so manual adjustment is necessary ...

            var notafter = new DateTimeOffset(now).AddDays(100);

            // CreateSelfSigned signs with the request's own key, and the returned certificate
            // carries that private key.
            var newbie = request.CreateSelfSigned(notbefore, notafter);

            QueueEvent(new CertificateCreatedEvent(newbie));
         }
         catch(Exception error)
         {
            QueueEvent(new ErrorEvent(error));
         }
      }

      private string ExportToStore()
      {
         // Writes to the local machine's personal store, which normally needs administrative
         // rights.
         using(var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
         {
            store.Open(OpenFlags.ReadWrite);

            // Re-importing the PFX bytes with MachineKeySet and PersistKeySet keeps the stored
            // certificate's private key in the machine key set after this process ends.
            store.Add(new X509Certificate2(CertificateJustCreated.Export(X509ContentType.Pfx), (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet));
            
            // The original and the re-imported copy are the same certificate, so their thumbprints
            // match.
            return CertificateJustCreated.GetCertHashString();
         }
      }

      private void ReadInstallationStatus()
      {
         try
         {
            var status = LoadInstallationStatusFile();

            // A file with a root element counts as installed. A missing file yields an empty
            // document and counts as not installed. A load failure is queued as an ErrorEvent.
            if(status.IsInstalled)
            {
               QueueEvent(new InstallationFoundEvent(status));
            }
            else
            {
               QueueEvent(new InstallationNotPresentEvent());
            }
         }
         catch(Exception error)
         {
            QueueEvent(new ErrorEvent(error));
         }

         return;
      }

      private InstallationStatus LoadInstallationStatusFile()
      {
         string status = string.Empty;

         var doc = new InstallationStatus();

         status = Path.Combine(WorkingDirectory, InstallationStatusFileName);

         // A missing file is not an error; the unloaded document returned makes IsInstalled false.
         if(File.Exists(status))
         {
            doc.Load(status);
         }

         return doc;
      }

      private void QueueError(Exception error) => QueueEvent(new ErrorEvent(error));

      private bool IsValidRepositoryDnsName(string qname)
      {
         return NameValidation.ValidateHostName(qname);
      }

      /// <summary>
      /// Marker base class: entering any subclass shows a screen named after that class.
      /// </summary>
      private abstract class StateWithScreen : StateBase
      {
         protected StateWithScreen()
         { }
      }

      /// <summary>
      /// Has no screen; entering it reads the installation status file instead.
      /// </summary>
      private class S_CheckExisting : StateBase
      {
         public S_CheckExisting()
         { }
      }

      private class S_InstallChoice : StateWithScreen
      {
         public S_InstallChoice()
         { }
      }

      private class S_InstallCertificate : StateWithScreen
      {
         public S_InstallCertificate()
         { }
      }

      //-

      private class S_CertificateRequestName : StateWithScreen
      {
         public S_CertificateRequestName()
         { }
      }

      private class S_CertificateRequestAlgorithm : StateWithScreen
      {
         public S_CertificateRequestAlgorithm()
         { }
      }

      //-

      private class S_CertificateAuthorityChoice : StateWithScreen
      {
         public S_CertificateAuthorityChoice()
         { }
      }

      private class S_CertificateSelfSigned : StateWithScreen
      {
         public S_CertificateSelfSigned()
         { }
      }

      //-

      private class S_CertificateSelect : StateWithScreen
      {
         public S_CertificateSelect()
         { }
      }

      //-

      private class S_SaveCertificate : StateWithScreen
      {
         public S_SaveCertificate()
         { }
      }

      private class S_InstallPathConfirm : StateWithScreen
      {
         public S_InstallPathConfirm()
         { }
      }

      private class Failed : StateBase
      {
         public Failed(Exception error)
         {
            // The error stays with the state so that OnEnterState can pass it to the run queue.
            Error = error;
         }

         public Exception Error { get; }
      }

      //- ---------------------------------------------------------------------

      private class RunEvent : WaitableEventTaskBase<int>
      {
         public RunEvent()
         { }
      }

      private class ShowEvent : EventBase
      {
         public ShowEvent(string screen)
         {
            Screen = screen;
         }

         public string Screen { get; }
      }

      private class ResultEvent : EventBase
      {
         public ResultEvent(StkResult result)
         {
            Result = result;
         }

         public StkResult Result { get; }
      }

      private class InstallationFoundEvent : EventBase
      {
         public InstallationFoundEvent(InstallationStatus status)
         {
            Status = status;
         }

         public InstallationStatus Status { get; }
      }

      private class InstallationNotPresentEvent : EventBase
      {
         public InstallationNotPresentEvent()
         { }
      }

      private class CertificateCreatedEvent : EventBase
      {
         public CertificateCreatedEvent(X509Certificate2 result)
         {
            Certificate = result;
         }

         public X509Certificate2 Certificate { get; }
      }

      private class CertificateToStoreEvent : EventBase
      {
         public CertificateToStoreEvent()
         { }
      }

      //- ---------------------------------------------------------------------

      private class ErrorEvent : EventBase
      {
         public ErrorEvent(Exception error)
         {
            Error = error;
         }

         public Exception Error { get; }
      }

      //- ---------------------------------------------------------------------

      private class InstallationStatus : XmlDocument
      {
         /// <summary>
         /// True only once a document with a root element has been loaded; a fresh, unloaded
         /// instance has no DocumentElement.
         /// </summary>
         public bool IsInstalled => DocumentElement != null;

         public InstallationStatus()
         { }
      }
   }
}
