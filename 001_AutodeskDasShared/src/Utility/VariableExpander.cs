/*
 * Expands references of the form $(category[index].action) in strings, replacing each with text
 * from an IContext. The constructor builds a table of four categories: args, settings, appbundles
 * and engine. Each category looks up its indexed item through the context and hands it to the
 * first typed Implementation that accepts the item's type; that implementation runs the named
 * action. Expand finds every reference with a regular expression, checks its shape, evaluates it,
 * and records each failure as a line of error text instead of stopping. ExpandVariables throws all
 * collected errors at once, and ValidateCommandLine runs the same checks over an activity's
 * command line through ActivityContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Das.Shared.Models;
using static Autodesk.Das.Shared.Models.Job;
using System.Text.RegularExpressions;
using System.IO;

namespace Autodesk.Das.Shared.Utility
{
    #region Interfaces

    public class VariableExpander
    {
        /// <summary>
        /// Action names that may follow the dot, as in $(args[Input].path) or
        /// $(settings[Name].value).
        /// </summary>
        const string Path = "path";
        const string Value = "value";
        /// <summary>
        /// Supplies the items and paths that expansion reads. A null from any Get...At method is
        /// reported as an unknown index. Each GetPathFor overload serves the path action for one
        /// item type.
        /// </summary>
        public interface IContext
        {
            IBoundArgument GetArgumentAt(string name);
            BoundDownloadable GetAppBundleAt(string name);
            ISetting GetSettingAt(string name);

            string GetPathFor(string name, StringArgument arg);
            string GetPathFor(string name, BoundXrefTreeArgument arg);
            string GetPathFor(string name, StringSetting setting);
            string GetPathFor(string name, UrlSetting setting);

            string GetPathFor(string name, BoundDownloadable code);
            string GetPathFor(string name, BoundDownloadableEngine code);
        }

        /// <summary>
        /// Returns false when the input is not its type, so that Category tries the next
        /// implementation.
        /// </summary>
        interface IVariable
        {
            bool TryEvaluate(object input, string index, string action, out string result);
        }

        class Implementation<T> : IVariable where T : class
        {
            /// <summary>
            /// A null input is accepted by every implementation; this is how the engine category,
            /// which has no lookup, reaches its path action with a null item. Once the type
            /// matches, an unknown action throws ArgumentOutOfRangeException for action rather than
            /// falling through. So $(args[Out].value) on a URL argument is reported as an action
            /// not found.
            /// </summary>
            public bool TryEvaluate(object input, string index, string action, out string result)
            {
                result = null;
                var specificInput = input as T;
                if (input != null && specificInput == null)
                    return false;
                Func<string, T, string> value;
                if (!Actions.TryGetValue(action, out value))
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
                result = value(index, specificInput);
                return true;
            }

            /// <summary>
            /// Maps each action name to a function that takes the index and the typed item.
            /// </summary>
            public Dictionary<string, Func<string, T, string>> Actions { get; } = new Dictionary<string, Func<string, T, string>>();
        }

        /// <summary>
        /// One category of references: an optional lookup from index to item, and the
        /// implementations tried in order against that item.
        /// </summary>
        class Category
        {
            public Func<string, object> GetAt { get; set; }
            public List<IVariable> Implementations { get; } = new List<IVariable>();

            public bool TryEvaluate(string index, string action, out string result)
            {
                result = null;
                object input = null;
                // With no lookup, the category takes no index and its implementations receive
                // null.
                if (GetAt != null)
                {
                    input = GetAt(index);
                    // The exception's parameter name and value feed Expand's message, for example:
                    // The index 'Foo' in '$(args[Foo].path)' is not found.
                    if (input == null)
                        throw new ArgumentOutOfRangeException(nameof(index), index, null);
                }

                foreach (var impl in Implementations)
                {
                    if (impl.TryEvaluate(input, index, action, out result))
                        return true;
                }
                // No implementation accepted the item's type, so Expand reports the reference as
                // one that cannot be evaluated.
                return false;
            }
        }

        /// <summary>
        /// Answers lookups from an Activity definition alone, so a command line can be checked
        /// against the activity's own parameters, settings and app bundles. The typed values it
        /// returns serve only to steer the type-specific actions.
        /// </summary>
        class ActivityContext : IContext
        {
            Activity activity;

            public ActivityContext(Activity activity)
            {
                this.activity = activity;
            }

            public BoundDownloadable GetAppBundleAt(string name)
            {
                // The name is parsed as a CompositeId. A bundle matches on name, and on owner only
                // when the parsed name has one.
                var cid = CompositeId.Parse(name);
                try
                {
                    var bundle = activity.AppBundles.First(id => (id.Name == cid.Name) &&
                        (cid.Owner == null || (cid.Owner == id.Owner)));
                    // Whichever bundle matched, the same fixed BoundDownloadable is returned; only
                    // its type matters, since it selects Implementation<BoundDownloadable>.
                    return new BoundDownloadable(VersionId.Parse("Dummy.Dummy!1"), new Uri("http://example.com"), null);
                }
                catch (System.InvalidOperationException)
                {
                    // First found no bundle; null makes Category report the index as not found.
                    return null;
                }
            }

            /// <summary>
            /// A read parameter yields a StringArgument, so both path and value are allowed. Any
            /// other verb yields a BoundXrefTreeArgument, which allows only path. When no parameter
            /// has that name, the result is null and is reported as index not found.
            /// </summary>
            public IBoundArgument GetArgumentAt(string name)
            {
                try
                {
                    var arg = activity.Parameters.First(kv => kv.Key == name);
                    if (arg.Value.Verb == Verb.Read)
                        return new StringArgument("Dummy");
                    return new BoundXrefTreeArgument();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }

            /// <summary>
            /// The path actions here give no path text; validation only needs the reference to
            /// resolve.
            /// </summary>
            public string GetPathFor(string name, StringArgument arg)
            {
                return "";
            }

            public string GetPathFor(string name, BoundXrefTreeArgument arg)
            {
                return "";
            }

            public string GetPathFor(string name, StringSetting setting)
            {
                return "";
            }

            public string GetPathFor(string name, UrlSetting setting)
            {
                return "";
            }

            public string GetPathFor(string name, BoundDownloadable code)
            {
                return "";
            }

            public string GetPathFor(string name, BoundDownloadableEngine code)
            {
                return "";
            }

            /// <summary>
            /// An unknown setting yields null, which is reported as index not found.
            /// </summary>
            public ISetting GetSettingAt(string name)
            {
                ISetting setting;
                if (activity.Settings.TryGetValue(name, out setting))
                    return setting;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Builds the category table against the given context. Each Implementation's Actions map
        /// action names to functions. context.GetPathFor, given as a method group, binds to the
        /// overload whose second parameter matches that implementation's type.
        /// </summary>
        public VariableExpander(IContext context)
        {
            categories = new Dictionary<string, Category>()
            {
                {
                    "args",
                    new Category
                    {
                        GetAt = index => context.GetArgumentAt(index),
                        Implementations =
                        {
                            new Implementation<BoundXrefTreeArgument>
                            {
                                // Within args, a BoundXrefTreeArgument item allows only path,
                                // while a StringArgument item allows path and value.
                                Actions = { { Path, context.GetPathFor } }
                            },
                            new Implementation<StringArgument>
                            {
                                Actions = { { Path, context.GetPathFor }, { Value, (index, arg)=>arg.Value }}
                            }
                        }
                    }

                },
                {
                    "settings",
                    new Category
                    {
                        GetAt = index => context.GetSettingAt(index),
                        Implementations =
                        {
                            new Implementation<StringSetting>
                            {
                                // Settings work the same way: a StringSetting allows path and
                                // value, a UrlSetting only path.
                                Actions = { { Path, context.GetPathFor }, { Value, (index, arg)=>arg.Value }}
                            },
                            new Implementation<UrlSetting>
                            {
                                Actions = { { Path, context.GetPathFor }}
                            }
                        }
                    }
                },
                {
                    "appbundles",
                    new Category
                    {
                        GetAt = index => context.GetAppBundleAt(index),
                        Implementations =
                        {
                            new Implementation<BoundDownloadable>
                            {
                                Actions = { { Path, context.GetPathFor } }
                            }
                        }
                    }
                },
                {
                    "engine",
                    new Category
                    {
                        Implementations =
                        {
                            new Implementation<BoundDownloadableEngine>
                            {
                                // The engine category has no GetAt, so it is written
                                // $(engine.path) with no index, and its implementation receives a
                                // null item.
                                Actions = { { Path, context.GetPathFor } }
                            }
                        }
                    }
                }

            };
        }

        /// <summary>
        /// Expands given string based variables defined in the given context
        /// </summary>
        /// <returns>modified input string</returns>
        /// <param name="context">the context to evaluate the variables in</param>
        /// <param name="content">the string to expand</param>
        public static string ExpandVariables(IContext context, string content)
        {
            // A new expander and category table are built on each call.
            return new VariableExpander(context).ExpandVariables(content);
        }

        /// <summary>
        /// Expands given string based variables defined in this expander's context
        /// </summary>
        /// <returns>modified input string</returns>
        /// <param name="content">the string to expand</param>
        public string ExpandVariables(string content)
        {
            // Errors from all references in content collect here, one line each.
            var sb = new StringBuilder();
            var newContent = Expand(content, sb);

            // If any reference failed, the partly expanded text is dropped and all messages are
            // thrown together in one ArgumentException.
            if (sb.Length > 0)
                throw new ArgumentException(sb.ToString());

            return newContent;
        }

        public static void ValidateCommandLine(Activity a)
        {
            // The expanded text is discarded; only the collected errors matter.
            var expander = new VariableExpander(new ActivityContext(a));
            var errors = new StringBuilder();

            // Errors from every command-line entry go into one builder. A single exception then
            // lists all bad references, with commandLine as the parameter name.
            foreach (var str in a.CommandLine)
                expander.Expand(str, errors);

            if (errors.Length > 0)
                throw new ArgumentException(errors.ToString(), "commandLine");
        }

        string Expand(string content, StringBuilder errors)
        {
            // The pattern splits a reference into a category, an optional bracketed index and an
            // optional dotted action. $(args[Input].path) gives category args, index Input and
            // action path. $(engine.path) gives category engine, no index and action path. Text
            // not closed by a parenthesis is not matched and stays as it is.
            return Regex.Replace(content,
                @"\$\((?<category>[^\[.)]*)(\[(?<index>[^\])]*)\])?(\.(?<action>[^\)]*))?\)",
                m =>
                {
                    try
                    {
                        var categoryName = m.Groups["category"].Value;
                        var input = m.Value;
                        Category category;
                        // The lookup uses the dictionary's default case-sensitive comparison; an
                        // unknown category's message lists the valid names.
                        if (!categories.TryGetValue(categoryName, out category))
                            throw new ArgumentException($"The category '{categoryName}' in '{input}' is unrecognized. Valid values are {string.Join(", ", categories.Keys)}.");
                        var index = m.Groups["index"].Value;
                        // A category with a lookup needs an index, and one without a lookup must
                        // not have one.
                        if (string.IsNullOrEmpty(index))
                        {
                            if (category.GetAt != null)
                                throw new ArgumentException($"The category '{categoryName}' in '{input}' requires an indexer.");
                        }
                        else
                        {
                            if (category.GetAt == null)
                                throw new ArgumentException($"The category '{categoryName}' in {input} should not have an indexer.");
                        }
                        var action = m.Groups["action"].Value;
                        // The action is optional in the pattern but required here.
                        if (string.IsNullOrEmpty(action))
                            throw new ArgumentException($"'{input}' requires an action.");
                        // ArgumentOutOfRangeException derives from ArgumentException, so it must
                        // be caught here first and turned into a not-found message before the
                        // outer handler records it.
                        try
                        {
                            string result;
                            if (!category.TryEvaluate(index, action, out result))
                                throw new ArgumentException(input + " cannot be evaluated.");
                            return result;
                        }
                        catch (ArgumentOutOfRangeException x)
                        {
                            throw new ArgumentException($"The {x.ParamName} '{x.ActualValue}' in '{input}' is not found.");
                        }
                    }
                    catch (ArgumentException x)
                    {
                        // The error is recorded and scanning continues with the next reference.
                        errors.AppendLine(x.Message);
                    }
                    // A failed reference is replaced by ERROR in the returned text.
                    return "ERROR";
                });
        }

        /// <summary>
        /// Maps category names to categories; the constructor fills it once.
        /// </summary>
        readonly Dictionary<string, Category> categories;
    }
}
