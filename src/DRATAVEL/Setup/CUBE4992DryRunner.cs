/*
 * Runs a CUBE host process with its standard input redirected so that text commands can be written
 * to it. It stops the process by sending "exit" and kills it if it keeps running.
 */
using System.Diagnostics;
using System.Threading.Tasks;

using Common;

namespace DRATAVEL.Setup
{
   //- ---------------------------------------------------------------------

   class CUBE4992DryRunner : ProcessRunner
   {
      private void Trace(string message)
      {
         Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
      }

      protected override void SetupProcessInfo(ProcessStartInfo info)
      {
         base.SetupProcessInfo(info);

         info.RedirectStandardInput = true;
      }

      public void SendCommand(string text)
      {
         Process.StandardInput.WriteLine(text);
         Process.StandardInput.Flush();

         return;
      }

      public async Task Stop()
      {
         var retry = 0;

         Trace("M4993-16: sending stop signal to CUBE host ...");

         SendCommand("exit");

         while (!Process.HasExited)
         {
            await Task.Delay(500);

            // Checks after each 500 ms wait; the fourth check that still finds it running, about
            // two seconds after "exit", terminates the process.
            if(3 < ++retry)
            {
               Trace("M4993-16: CUBE host did not exit, kill ...");

               Terminate();

               break;
            }
         }
      }
   }
}
