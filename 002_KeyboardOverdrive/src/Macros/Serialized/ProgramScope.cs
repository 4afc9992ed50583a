/*
 * Holds a serializable program scope as a name, a title and two flags; every value is set through
 * the constructors because the property setters are private.
 */
using System;
namespace KeyboardOverdrive.Macros.Serialized
{
    [Serializable]
    public class ProgramScope
    {
        public ProgramScope(string name, string title, bool matchName, bool useWildcard)
        {
            Name = name;
            Title = title;
            IsMatchName = matchName;
            UseWildcardMatch = useWildcard;
        }

        /// <summary>
        /// Passes false for the wildcard flag, so scopes built through this constructor have
        /// UseWildcardMatch off.
        /// </summary>
        public ProgramScope(string name, string title, bool matchName)
            : this(name, title, matchName, false)
        {
        }

        public string Title { get; private set; }

        public string Name { get; private set; }

        public bool IsMatchName { get; private set; }

        public bool UseWildcardMatch { get; private set; }
    }
}
