/*
 * Matches a job's arguments to an activity's parameters and produces the bound arguments keyed by
 * name. Each parameter is paired with the argument of the same name, checked for type and verb,
 * and bound. Arguments left over are accepted only if their name is in ReservedWords.Arguments and
 * they are URL arguments. Any mismatch stops the whole call with an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Das.Shared.Models;

namespace Autodesk.Das.Shared.Utility
{
    public static class JobHelper
    {
        /// <summary>
        /// Returns an empty dictionary when both inputs are null. A missing optional parameter is
        /// simply left out of the result.
        /// </summary>
        public static IDictionary<string, IBoundArgument> CreateBoundArguments(
            IReadOnlyDictionary<Name, Parameter> paramz, IReadOnlyDictionary<string, IArgument> args)
        {
            var result = new Dictionary<string, IBoundArgument>();

            // The guard passes when only one side is non-null. With args null every parameter
            // is missing its argument.
            if (paramz != null || args != null)
            {
                // Starts as the set of all argument names. Each name matched to a parameter is
                // removed, and whatever remains is checked at the end.
                var extraArgs = new HashSet<string>(args?.Select(a => a.Key) ?? Enumerable.Empty<string>());

                // associate parameters with matching arguments
                if (paramz != null)
                {
                    foreach (var param in paramz)
                    {
                        var name = param.Key;
                        var parameter = param.Value;
                        IArgument arg;
                        if (args == null || !args.TryGetValue(name, out arg))
                        {
                            if (param.Value.Required)
                                throw new ArgumentException(
                                    string.Format("Required parameter '{0}' has no matching argument.", name), name);
                            continue;
                        }

                        // removal from the set indicates the argument is not extraneous
                        extraArgs.Remove(name);
                        // A read parameter needs a StringArgument, which is bound as the same
                        // instance.
                        if (parameter.Verb == Verb.Read)
                        {
                            // read arguments are a string
                            var sa = arg as StringArgument;
                            if (sa == null)
                                throw new ArgumentException(
                                    string.Format(
                                        "Invalid argument type. Parameter '{0}' specifies verb 'read' so it must be matched by a string argument.",
                                        name), name);
                            result.Add(name, sa);
                        }
                        else
                        {
                            // for other verbs argument is an URL
                            var xref = arg as XrefTreeArgument;

                            if (xref == null)
                                throw new ArgumentException(
                                    string.Format(
                                        "Invalid argument type. Parameter '{0}' specifies verb '{1}' so it must be matched by an url argument.",
                                        name, parameter.Verb), name);

                            // process verb
                            var verb = parameter.Verb;
                            // The verb groups: a parameter verb in one group lets the argument
                            // choose any verb from that same group, and the argument's verb is the
                            // one bound. For example, parameter Put with argument Post binds Post,
                            // while parameter Get with argument Put throws. A parameter verb in
                            // neither group keeps the parameter's verb.
                            var getOrHead = new[] {Verb.Get, Verb.Head};
                            var patchOrPostOrPut = new[] {Verb.Patch, Verb.Post, Verb.Put};
                            var verbAllowList = new[] {getOrHead, patchOrPostOrPut};

                            foreach (var allowed in verbAllowList)
                            {
                                if (allowed.Contains(verb))
                                {
                                    if (allowed.Contains(xref.Verb))
                                        verb = xref.Verb;
                                    else
                                        throw new ArgumentException(
                                            string.Format(
                                                "Invalid verb. Parameter {0} specifies {1} but the argument has {2}",
                                                name, verb, xref.Verb), name);
                                    break;
                                }
                            }

                            // Checked on the verb after the group step. Parameter Put with a Post
                            // argument that has multiparts passes, but Put with a Put argument
                            // does not.
                            if ((xref.Multiparts != null) && (verb != Verb.Post))
                                throw new ArgumentException(
                                    string.Format(
                                        "Invalid verb. Multiparts is only supported for POST request, {0} is not allowed.",
                                        verb), name);

                            // The argument's local name wins; the parameter's local name is used
                            // when the argument gives none or an empty one.
                            var localName = string.IsNullOrEmpty(xref.LocalName) ? parameter.LocalName : xref.LocalName;
                            // OnDemand and Zip come from the parameter. URL, headers, verb-group
                            // result, optional flag, path in zip and multiparts come from the
                            // argument.
                            result.Add(name,
                                new BoundXrefTreeArgument(xref.Url, xref.Headers, verb, localName,
                                    Job.GetBoundReferences(xref.References), xref.PathInZip, xref.Optional,
                                    parameter.OnDemand, parameter.Zip, xref.Multiparts));
                        }
                    }
                }

                // Iterates over a copy because entries are removed from extraArgs inside the loop.
                // Reserved arguments are bound with the argument's own verb and with no local
                // name, references or path in zip. Optional and on-demand are set and zip is
                // cleared.
                foreach (var arg in extraArgs.ToList())
                    if (ReservedWords.Arguments.Contains(arg))
                    {
                        // reserved arguments must be url arguments
                        var xrefArg = args[arg] as XrefTreeArgument;
                        if (xrefArg == null)
                            throw new ArgumentException(string.Format("Invalid argument type. Parameter '{0}' has the wrong format", arg));
                        result.Add(arg, new BoundXrefTreeArgument(
                            xrefArg.Url, xrefArg.Headers, xrefArg.Verb, null, null, null, true, true, false
                        ));
                        extraArgs.Remove(arg);
                    }


                // Names that are neither parameters nor reserved are all listed in one message,
                // separated by commas.
                if (extraArgs.Count > 0)
                    throw new ArgumentException(
                        string.Format(
                            "Unused arguments. The following arguments matched no parameters: {0}",
                            string.Join(",", extraArgs)), nameof(args));
            }

            return result;
        }
    }
}
