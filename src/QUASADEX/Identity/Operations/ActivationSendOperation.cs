namespace QUASADEX.Identity.Operations
{
    using Abstract;
    using QUASADEX.Commands.Content;
    using QUASADEX.Commands.Content.Specifiers;
    using QUASADEX.Commands.Identity;
    using QUASADEX.Commands.Identity.Parameters;
    using QUASADEX.Commands.Identity.Results;
    using QUASADEX.Commands.Mail;
    using QUASADEX.Commands.Mail.Specifiers;
    using QUASADEX.Operations;
    using Common;
    using ContentTypes.Text;
    using Exceptions;
    using Extensions;
    using Interfaces.Converter;
    using Serialization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;


    /// <summary>
    /// Provide support for the sending of activation message(s).
    /// </summary>
    class ActivationSendOperation : StandardOperation
    {
        /// <summary>
        /// The default duration for an activation.
        /// </summary>
        public const double DefaultDuration = 300;


        /// <summary>
        /// The host activation manager.
        /// </summary>
        private IHostActivationManager _manager;

        /// <summary>
        /// The lazy sender.
        /// </summary>
        private readonly Lazy<object> _sender;

        /// <summary>
        /// The lazy subscriber name.
        /// </summary>
        private readonly Lazy<string> _subscribername;

        /// <summary>
        /// The lazy activation code.
        /// </summary>
        private readonly Lazy<string> _activationcode;

        /// <summary>
        /// The recipient address(es).
        /// </summary>
        private readonly Lazy<NetworkMailRecipientSpecifier[]> _recipients;

        /// <summary>
        /// The lazy send command.
        /// </summary>
        private readonly Lazy<MailMessageSendCommand> _sendcommand;

        /// <summary>
        /// The lazy send result.
        /// </summary>
        private readonly Lazy<QUASADEX.Commands.Mail.Results.MailMessageSendResult> _sendresult;

        /// <summary>
        /// The lazy result.
        /// </summary>
        private readonly Lazy<ActivationSendResult> _result;

        /// <summary>
        /// The lazy(ified) duration.
        /// </summary>
        private readonly Lazy<double> _duration;


        /// <summary>
        /// Gets the activation code.
        /// </summary>
        /// 
        /// <value>
        /// The code.
        /// </value>
        protected string ActivationCode => _activationcode.Value;


        /// <summary>
        /// Gets the context.
        /// </summary>
        /// 
        /// <value>
        /// The context.
        /// </value>
        protected object Context { get; }


        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// 
        /// <value>
        /// The duration.
        /// </value>
        protected double Duration => _duration.Value;


        /// <summary>
        /// Gets the send command.
        /// </summary>
        /// 
        /// <value>
        /// The command.
        /// </value>
        protected MailMessageSendCommand SendCommand => _sendcommand.Value;


        /// <summary>
        /// Gets the activation manager.
        /// </summary>
        /// 
        /// <value>
        /// The manager.
        /// </value>
        /// 
        /// <exception cref="ArgumentNullException">
        /// Manager has not been established.
        /// </exception>
        protected IHostActivationManager Manager => _manager ?? throw new ArgumentNullException();


        /// <summary>
        /// Gets the node.
        /// </summary>
        /// 
        /// <value>
        /// The node.
        /// </value>
        protected ActivationSendCommand Node { get; private set; }


        /// <summary>
        /// Gets the recipients.
        /// </summary>
        /// 
        /// <value>
        /// The recipient(s).
        /// </value>
        protected QUASADEX.Commands.Mail.Specifiers.NetworkMailRecipientSpecifier[] Recipients => _recipients.Value;

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// 
        /// <value>
        /// The result.
        /// </value>
        protected ActivationSendResult Result => _result.Value;


        /// <summary>
        /// Gets the sender.
        /// </summary>
        /// 
        /// <value>
        /// The sender.
        /// </value>
        protected object Sender => _sender.Value;


        /// <summary>
        /// Gets the send result.
        /// </summary>
        /// 
        /// <value>
        /// The result.
        /// </value>
        protected QUASADEX.Commands.Mail.Results.MailMessageSendResult SendResult => _sendresult.Value;


        /// <summary>
        /// Gets the subscriber name.
        /// </summary>
        /// 
        /// <value>
        /// The name.
        /// </value>
        protected string SubscriberName => _subscribername.Value;


        /// <summary>
        /// Initializes a new instance of the object.
        /// </summary>
        /// 
        /// <param name="ec">
        /// The execution context.
        /// </param>
        /// 
        /// <param name="context">
        /// The registration context.
        /// </param>
        public ActivationSendOperation(IExecutionContext ec, object context)
            : base(ec, null)
        {
            // A default command exists at once so the With methods can set fields before or
            // without a WithNode call.
            Node = new ActivationSendCommand();
            Context = context ?? throw new ArgumentNullException(nameof(context));

            // Each value is computed once, on first access, and then kept; later changes to Node
            // are ignored once a value has been read.
            _sender = new Lazy<object>(this.ValidateSender);
            _subscribername = new Lazy<string>(this.ValidateSubscriberName);
            _activationcode = new Lazy<string>(this.ValidateActivationCode);
            // ToArray materialises the iterator once, so the subscriber-name check and its
            // exception run only on first access.
            _recipients = new Lazy<Commands.Mail.Specifiers.NetworkMailRecipientSpecifier[]>(() => this.ValidateRecipients().ToArray());
            _sendcommand = new Lazy<MailMessageSendCommand>(this.ValidateSendCommand);
            // Reading SendResult sends the mail; because it is lazy, a second read of Result never
            // sends a second message.
            _sendresult = new Lazy<Commands.Mail.Results.MailMessageSendResult>(this.SubmitMessage);
            _result = new Lazy<ActivationSendResult>(this.ValidateResult);
            _duration = new Lazy<double>(this.ValidateDuration);
        }


        /// <summary>
        /// Write a verbose message to the log.
        /// </summary>
        /// 
        /// <param name="condition">
        /// The condition in which the message is applicable.
        /// </param>
        /// 
        /// <param name="message">
        /// The message.
        /// </param>
        /// 
        /// <param name="data">
        /// The message data.
        /// </param>
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                // The -30 alignment pads the operation's string form to a fixed width so log
                // headers line up.
                Common.Log.CreateDebug().WithHeader($"[{this,-30}] {message}").WithData(data).Submit();
            }

        } //Trace()


        /// <summary>
        /// Configure the activation-send operation to utilize a manager.
        /// </summary>
        /// 
        /// <param name="manager">
        /// The manager.
        /// </param>
        /// 
        /// <returns>
        /// The operation.
        /// </returns>
        public ActivationSendOperation WithActivationManager(IHostActivationManager manager)
        {
            _manager = manager;
            return this;

        } //WithActivationManager()


        /// <summary>
        /// Perform operations using the specified node.
        /// </summary>
        /// 
        /// <param name="node">
        /// The node.
        /// </param>
        /// 
        /// <returns>
        /// The operation.
        /// </returns>
        public ActivationSendOperation WithNode(ActivationSendCommand node)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            return this;
        }


        /// <summary>
        /// Configure an activation send operation as to who is creating the
        /// activation code(s).
        /// </summary>
        /// 
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        public ActivationSendOperation WithSender(object sender)
        {
            Node.Sender = sender;
            return this;
        }


        /// <summary>
        /// Configure an activation send operation as to who is receiving the
        /// activation code(s).
        /// </summary>
        /// 
        /// <param name="name">
        /// The subscriber name.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        /// 
        /// <remarks>
        /// The name may be an e-mail address, phone number, or a host name. This determines
        /// how the activation code will be communicated.
        /// </remarks>
        public ActivationSendOperation WithSubscriberName(string name)
        {
            Node.SubscriberName = name;
            return this;
        }


        /// <summary>
        /// Configure an activation send operation as to the original activation code to use.
        /// </summary>
        /// 
        /// <param name="ac">
        /// The activation code.
        /// </param>
        /// 
        /// <returns>
        /// This object.
        /// </returns>
        public ActivationSendOperation WithActivationCode(string ac)
        {
            Node.ActivationCode = ac;
            return this;
        }


        /// <summary>
        /// Validate the sender as the name of the activation code creator.
        /// </summary>
        /// 
        /// <returns>
        /// The sender.
        /// </returns>
        /// 
        /// <exception cref="QUASADEX.Exceptions.ConfigurationMissingException">
        /// E2242-07: activation mail sender is not specified and no [DefaultMailSender] is configured.
        /// </exception>
        private object ValidateSender()
        {
            // An explicit sender wins; otherwise the DefaultMailSender app setting is used, and if
            // neither exists configuration is reported as missing.
            var sender = Node.Sender ?? EC.Target.GetAppSetting("DefaultMailSender", true) ?? throw new ConfigurationMissingException("E2242-07: activation mail sender is not specified and no [DefaultMailSender] is configured.");

            Trace(ShowVerbose, $"M4087-05: using [Sender]: {sender}");
            Journal.Write("Sender", sender);

            return sender;
        }


        /// <summary>
        /// Validate the subscriber name.
        /// </summary>
        /// 
        /// <returns>
        /// The subscriber name.
        /// </returns>
        /// 
        /// <exception cref="ArgumentException">
        /// E2250-06: activation subscriber name required.
        /// </exception>
        /// 
        /// <exception cref="ArgumentException">
        /// E2250-08: activation subscriber name [???] was not accepted.
        /// </exception>
        private string ValidateSubscriberName()
        {
            // The subscriber name may be an expression, so it is converted to a string before any
            // format check.
            var name = ExpressionConverter.ConvertToString(EC, Node.SubscriberName);

            // Null, empty and whitespace-only names are all rejected.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"E2250-06: activation subscriber name required.");
            }

            var message = default(string);

            // if name is an email address, return it.
            if (name.ValidateEmailName())
            {
                message = name;
            }

            // if name is a phone number, return it.
            else if (this.ValidateMobilePhoneNumber(ref name))
            {
                message = name;
            }

            // if name is a host name.
            else if (name.ValidateHostName())
            {
                // A host name is accepted here with only a warning, but ValidateRecipients still
                // rejects it when recipients are built.
                Warning(true, $"W2250-07: unable to inform subscriber {name.Quote()}, skip sending.");
                message = name;
            }

            else
            {
                throw new ArgumentException($"E2250-08: activation subscriber name {name.Quote()} was not accepted.");
            }

            Trace(ShowVerbose, $"M4087-06: using [SubscriberName]: {message}");
            Journal.Write("SubscriberName", message);

            // The value returned is the name after the mobile-number step, which receives it by
            // reference.
            return name;

        } //ValidateSubscriberName()


        /// <summary>
        /// Validate the recipient(s).
        /// </summary>
        /// 
        /// <returns>
        /// The recipient(s).
        /// </returns>
        /// 
        /// <exception cref="System.NotSupportedException">
        /// E2250-08: activation subscriber name [???] was not accepted.
        /// </exception>
        private IEnumerable<NetworkMailRecipientSpecifier> ValidateRecipients()
        {
            string name = SubscriberName;

            // if name is an email address, return it.
            if (name.ValidateEmailName())
            {
                // The e-mail test goes first, matching the order in ValidateSubscriberName, so
                // both methods classify a name the same way.
                yield return new SmtpMailRecipientSpecifier { Address = name };
                
            }

            // if name is a phone number, return it.
            else if (this.ValidateMobilePhoneNumber(ref name))
            {
                yield return new MtnsMailRecipientSpecifier { Address = name };
            }

            else
            {
                // This branch is reached for host names, which ValidateSubscriberName lets
                // through.
                throw new NotSupportedException($"E2250-08: activation subscriber name {name.Quote()} was not accepted.");
            }

        } //ValidateRecipients()


        /// <summary>
        /// Validate the activation code.
        /// </summary>
        /// 
        /// <returns>
        /// The code.
        /// </returns>
        private string ValidateActivationCode()
        {
            var ac = Node.ActivationCode;

            // A whitespace-only code counts as no code; a supplied code is trimmed before use.
            ac = string.IsNullOrWhiteSpace(ac) ? null : ac.Trim();

            if (ac == null)
            {
                // A code is generated only when none was supplied, and this needs a manager, so
                // Manager throws if none is set.
                ac = Manager.CreateActivationCode(SubscriberName);
            }

            Trace(ShowVerbose, "M4087-07: using [ActivationCode]: (hidden)");
            // The trace hides the code, but the journal records it in plain form.
            Journal.Write("ActivationCode", ac);

            return ac;

        } //ValidateActivationCode()


        /// <summary>
        /// Validate the duration.
        /// </summary>
        /// 
        /// <returns>
        /// The duration.
        /// </returns>
        private double ValidateDuration()
        {
            // The result is always the default of 300; no value from the command is used.
            return DefaultDuration;
        }


        /// <summary>
        /// Validate the send command.
        /// </summary>
        /// 
        /// <returns>
        /// The command.
        /// </returns>
        private MailMessageSendCommand ValidateSendCommand()
        {
            // Building the body reads ActivationCode first, so any generation of the code happens
            // before recipients are checked.
            var content = new TextContentSpecifier(GenerateContentHtml(), new HtmlContentType());
            var send = new MailMessageSendCommand()
            {
                Header = $"Activation Code {ActivationCode}",
            };

            // Reading Recipients here runs the subscriber checks, so an unsupported name fails
            // before anything is sent.
            send.Recipients.AddRange(Recipients);
            send.Body.Add(content);
            send.Sender = Sender;

            return send;
        }


        /// <summary>
        /// Validate that the given string argument is a mobile phone number.
        /// </summary>
        /// 
        /// <param name="name">
        /// The name, updated with possibly converted mobile phone number.
        /// </param>
        /// 
        /// <returns>
        /// <c>true</c> if a mobile phone number, <c>false</c> otherwise.
        /// </returns>
        private bool ValidateMobilePhoneNumber(ref string name)
        {
            // Matches 6 to 16 characters made only of digits, spaces and hyphens, for example "555
            // 123-4567"; the name is passed by reference but not changed.
            return new Regex("^[0-9 \\-]{6,16}$").IsMatch(name);
        }


        /// <summary>
        /// Validate the result.
        /// </summary>
        /// 
        /// <returns>
        /// The result.
        /// </returns>
        private ActivationSendResult ValidateResult()
        {
            var result = new ActivationSendResult()
            {
                MessageIdentifier = SendResult.Identifiers.FirstOrDefault()
            };

            result.ActivationCode = ActivationCode;

            // register the activation-code with contextual data, for identity determination.
            Manager.RegisterContext(SubscriberName, ActivationCode, Context, Duration);

            return result;
        }


        /// <summary>
        /// Execute the operation to send an activation code message.
        /// </summary>
        /// 
        /// <returns>
        /// The result.
        /// </returns>
        /// 
        /// <exception cref="HostActivationException">
        /// Failed to delivery activation code..
        /// </exception>
        public ActivationSendResult Execute()
        {
            var verbose = ShowVerbose;
            var result = default(ActivationSendResult);
            var message = default(ILogMessageTemplate);

            // The journal is opened before any lazy value is read, because the Validate steps
            // write to it.
            CreateJournal();

            message = Common.Log.CreateDebug().WithHeader("M2384-16: activation-send ...").WithEventCode(this, nameof(Execute)).WithData(Node.ToDebugString());

            try
            {
                // Reading Result runs the whole lazy chain: checks, code, mail build, send and
                // registration.
                result = Result;
                message = message.WithHeader($"M2384-16: activation-send message to {SubscriberName.Quote()} submitted.").WithData(result.ToDebugString());
            }
            catch (Exception e)
            {
                // On failure, warnings also make the closing journal entry visible.
                verbose |= this.ShowWarnings;
                message = message.WithSeverity(LogSeverity.Warning).WithHeader($"E2127-15: activation-send message submission to [{Node.Sender}] failed:").WithExceptionData(e);
                Journal.Write("Error", e);

                throw new HostActivationException($"E2127-15: activation-send failed to deliver activation-code.", e);
            }
            finally
            {
                // The journal closes on both paths with the message as it was last updated.
                EndJournal(message, verbose);
            }

            return result;

        } //Execute()


        /// <summary>
        /// Submit the message.
        /// </summary>
        /// 
        /// <returns>
        /// The result.
        /// </returns>
        private QUASADEX.Commands.Mail.Results.MailMessageSendResult SubmitMessage()
        {
            // Whatever the execution places in result is returned as is; this method does not
            // check it.
            Target.ExecuteExtract<QUASADEX.Commands.Mail.Results.MailMessageSendResult>(this.SendCommand, out var result);
            return result;
        }


        /// <summary>
        /// Generate the content as plain text.
        /// </summary>
        /// 
        /// <returns>
        /// The content.
        /// </returns>
        private TextContentSpecifier GenerateContentPlain()
        {
            return new TextContentSpecifier($"Your activation code is {this.ActivationCode}.", null);
        }


        /// <summary>
        /// Generate the content as HTML.
        /// </summary>
        /// 
        /// <returns>
        /// The body.
        /// </returns>
        private string GenerateContentHtml()
        {
            var parameters = new ActivationMessageParameters() { ActivationCode = ActivationCode };
            var converter = ObjectFactory.CreateInstance<IResultToHtmlConverter>();

            var html = converter.ResultToHtmlString(parameters, true);

            Log.CreateDebug().WithSeverity(LogSeverity.Verbose).WithHeader("M2126-16: activation message HTML content generated.").Submit();

            return html;
            
        } //GenerateContentHtml()

    } //class
} //ns
