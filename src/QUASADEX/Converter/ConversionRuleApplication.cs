/*
 * Wraps one application of a ConversionRule. The constructor records the argument and its runtime
 * type. CastEffect then checks the rule's result, runs the rule's OnApplied hook, writes a trace
 * entry when tracing is enabled for the rule's own type, and casts the result to the requested
 * type.
 */
using System;
using System.Diagnostics;


using Common;

namespace QUASADEX.Converter
{
    public sealed class ConversionRuleApplication : IDisposable
    {
        private object _argument;
        private ConversionRule _rule;
        private Type _intype;
        private Type _outype;

        public ConversionRuleApplication(object argument, ConversionRule rule = null)
        {
            // A null argument is recorded as type object, so the trace header always has a type
            // name to print.
            if (argument == null)
            {
                _intype = typeof(object);
            }

            else
            {
                _intype = argument.GetType();
            }
            
            _argument = argument;
            _rule = rule;
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless the VERBOSE symbol is defined.
        /// </summary>
        [Conditional("VERBOSE")]
        private void Trace(string format, params object[] args)
        {
            Log.Debug("[" + this + "] " + format, args);
        }


        public T Effect<T>(T result)
        {
            return CastEffect<T>(result);
        }

        public T CastEffect<T>(object result)
        {
            // A null result is accepted only when a rule is attached and its AllowNullResult is
            // true, and then default(T) is returned. A rule that disallows nulls raises
            // ArgumentException, and with no rule an ArgumentNullException is raised.
            if (result == null)
            {
                if (_rule != null)
                {
                    if (_rule.AllowNullResult)
                    {
                        return default(T);
                    }

                    throw new ArgumentException("E2060-06: conversion rule [" + _rule + "] does not allow null results.");
                }

                throw new ArgumentNullException("result");
            }

            _outype = result.GetType();

            // The hook runs before the type check, so it also sees results that the cast below
            // then rejects.
            result = OnRuleApplied(result);

            if (_rule != null && ClassTrace.IsTraceEnabled(_rule.GetType()))
            {
                Log.CreateDebug()
                    .WithEventCode(_rule, "Applied")
                        .WithHeader("converted [{0}] -> [{1}]", _intype.Name, _outype.Name)
                            .Submit();
            }

            if (result is T)
            {
                return (T)result;
            }

            throw new Exception("[ConversionRuleApplication] the resulting object is not of specified type.");
        }

        private object OnRuleApplied(object result)
        {
            if (_rule != null)
            {
                _rule.OnApplied(_argument, result);
            }

            return result;
        }

        public void Dispose()
        {
            if (null == _outype)
            {
            }
        }
    }
}
