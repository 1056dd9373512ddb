/*
 * Disposable console front end that is configured through delegate properties for option parsing,
 * output and progress, and is driven by Start and WaitForExit.
 */
using System;

namespace QUASADEX.Interfaces
{
    public interface IConsoleAdapter : IDisposable
    {
        #region Members

        bool ShowPrompt { get; set; }

        Func<string, string> ParseOptions { get; set; }

        Action<object> WriteOutput { get; set; }

        Action<string> WriteProgress { get; set; }

        /// <summary>
        /// Takes no arguments and returns nothing.
        /// </summary>
        void EnableNotifications();

        void Start();

        void WaitForExit();

        #endregion
    }
}
