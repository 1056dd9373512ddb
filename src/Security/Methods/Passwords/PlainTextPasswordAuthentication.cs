/*
 * Collects a username and a password as two raw messages, with no locking. The first Process call
 * stores the username, the second stores the password and makes the context ready, and any later
 * call throws InvalidOperationException. Process always returns null, so there is no reply to
 * send. The username is decoded as UTF-8 on request, while the password is handed out only through
 * a key handle that reads the stored bytes when asked. Key derivation is not supported, and
 * GetService always returns null.
 */
using Common;
using Security.Handles;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using System;
using System.Diagnostics;
using System.Text;

namespace Security.Methods.Passwords
{

    public class PlainTextPasswordAuthentication : IAuthenticationContextWithPassword
    {
        private State _state;
        private byte[] _username;
        private byte[] _password;

        private IServiceProvider _sp;
        private readonly object _requestor;

        public bool IsReady => _state == State.ready;

        public object Requestor => _requestor;

        public PlainTextPasswordAuthentication(IServiceProvider sp, object requestor)
        {
            _sp = sp;
            _requestor = requestor;
        }

        public override string ToString()
        {
            return GetType().Name + "(" + _sp + ", " + _requestor + ")";
        }

        #region TEMP -- Temporary Debug Tracing
        /// <summary>
        /// Because of the Conditional attribute, calls are removed unless the VERBOSE symbol is
        /// defined.
        /// </summary>
        [Conditional("VERBOSE")] private void Trace(string format, params object[] args)
        {
            Log.Debug("[" + GetType().Name + "] " + format, args);
        }
        #endregion

        public byte[] Process(byte[] m)
        {
            if (_state == State.initial)
            {
                // Stored as given, even if null; GetUserName then throws, because
                // Encoding.GetString rejects null.
                _username = m;
                SetState(State.password);
            }
            else if (_state == State.password)
            {
                _password = m;
                SetState(State.ready);
            }
            else throw new InvalidOperationException();

            return null;
        }

        public byte[] DeriveKey(byte[] arbitrator)
        {
            throw new NotSupportedException();
        }

        public string GetUserName()
        {
            return Encoding.UTF8.GetString(_username);
        }

        public IKeyHandle GetPassword()
        {
            // The lambda reads _password when the handle asks for it, not when GetPassword is
            // called.
            return new PlainTextPasswordKeyHandle(() => GetPasswordSafe());
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        private void SetState(State snew)
        {
            _state = snew;

            if (_state == State.ready)
            {
            }
        }

        private byte[] GetPasswordSafe()
        {
            return _password;
        }

        private enum State
        {
            initial = 0,
            password,
            ready,
        }

    }

}
