/*
 * Applies component configuration to a network adapter. Apply hands a file to ConfigurationLoader,
 * using brivotec.xml when no name is given, and logs any error instead of throwing it. The XML
 * path builds one component per child element of the document root by reflection. It fills
 * constructor parameters from same-named attributes or with the adapter, and defers each
 * component's Start until every element has been built.
 */
namespace BRIVOTEC.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;

    using BRIVOTEC.Network;

    using Common;

    class Configuration4052
    {
        public static void Apply(INetworkAdapter adapter, string filename = null)
        {
            try
            {
                new ConfigurationLoader()
                    .WithFile(filename ?? "brivotec.xml")
                    .Apply(adapter);
            }
            catch (Exception e1)
            {
                Log.CreateError()
                    .WithHeader("E4052-16: configuration application error: " + e1.Message)
                    .WithExceptionData(e1)
                    .Submit();
            }
        }

        private static void ApplyDocument(INetworkAdapter adapter, XmlDocument dom)
        {
            // Start calls are collected during construction and run afterwards in document order.
            // An exception while building any element stops the loop before any Start runs.
            List<Action> postactions = new List<Action>();
            foreach (XmlElement element in dom.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                ApplyElement(postactions, adapter, element);
            }
            foreach (Action action in postactions) action();
        }

        private static void ApplyElement(List<Action> actions, INetworkAdapter adapter, XmlElement e)
        {
            // The element name is used as the type name, and names that resolve to no type are
            // skipped without a message.
            string typename = e.LocalName;
            Type componenttype
                = PartialTypeResolver.Resolve(typename, null);
            if (componenttype != null)
            {
                Log.Highlight($"M4052-15: component [{componenttype.Name}] ...");
                ConstructorInfo componentconstructor
                    = componenttype.GetConstructors().FirstOrDefault();
                if (componentconstructor != null)
                {
                    var componentinitial = new List<object>();
                    foreach (var p in componentconstructor.GetParameters())
                    {
                        Log.Highlight($"M4052-15: parameter [{p.Name}] ...");
                        // GetAttribute returns an empty string for a missing attribute, so missing
                        // and whitespace-only values take the same branch.
                        string attributevalue = e.GetAttribute(p.Name);
                        if (!string.IsNullOrWhiteSpace(attributevalue))
                        {
                            if (typeof(string).IsAssignableFrom(p.ParameterType))
                            {
                                componentinitial.Add(attributevalue);
                            }
                            else if (typeof(System.Net.IPEndPoint).IsAssignableFrom(p.ParameterType))
                            {
                                componentinitial.Add(ParseIPEndPoint(attributevalue));
                            }
                            else
                            {
                                throw new NotSupportedException("E4052-13: parameter type [" + p.ParameterType + "] was not supported.");
                            }
                        }
                        else
                        {
                            // Without an attribute, only an INetworkAdapter parameter can be
                            // filled, using the given adapter; anything else aborts the whole
                            // document.
                            if (p.ParameterType == typeof(INetworkAdapter))
                            {
                                componentinitial.Add(adapter);
                            }
                            else
                            {
                                throw new NotSupportedException("E4052-17: parameter type [" + p.ParameterType + "] was not supported.");
                            }
                        }
                    }
                    var component = componentconstructor.Invoke(componentinitial.ToArray());
                    var method = componenttype.GetMethod("Start", BindingFlags.Public | BindingFlags.Instance);
                    if (method != null)
                    {
                        // The closure captures the constructed component, which keeps it alive
                        // until its deferred Start runs.
                        actions.Add(() => method.Invoke(component, new object[] { }));
                    }
                }
                else
                {
                    throw new NotSupportedException($"E4052-14: constructor not found in type [{componenttype.Name}].");
                }
            }
        }

        public static System.Net.IPEndPoint ParseIPEndPoint(string svalue)
        {
            System.Net.IPEndPoint result;
            string[] rawendpoint = svalue.Split(new[] { ':' });
            System.Net.IPAddress ipa = System.Net.IPAddress.Parse(rawendpoint[0]);
            int portvalue = int.Parse(rawendpoint[1]);
            result = new System.Net.IPEndPoint(ipa, portvalue);
            return result;
        }
    }
}
