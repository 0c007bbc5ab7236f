using System.Collections.Generic;
using System.Linq;

namespace SelsaRen.Common.Cli
{
    /// <summary>
    /// A titled group of switches, listed together in the usage text.
    /// </summary>
    public class CliCategory
    {
        private readonly List<CliSwitch> m_switches = new List<CliSwitch>();

        internal CliCategory(string name, string title)
        {
            Name = name;
            Title = title;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        internal IList<CliSwitch> Switches
        {
            get { return m_switches; }
        }

        public void Add(CliSwitch cliSwitch)
        {
            m_switches.Add(cliSwitch);
        }
    }

    /// <summary>
    /// The switches a program accepts, by category. Only switches added to a category are
    /// recognised on the command line.
    /// </summary>
    public class CliSwitchCollection
    {
        private readonly List<CliCategory> m_categories = new List<CliCategory>();

        internal IList<CliCategory> Categories
        {
            get { return m_categories; }
        }

        protected CliCategory AddCategory(string name, string title)
        {
            var category = new CliCategory(name, title);
            m_categories.Add(category);
            return category;
        }

        /// <summary>
        /// Applies the command line: a token "-name" or "/name" naming a switch starts it, and the
        /// tokens after it, up to the next switch, are its values.
        /// </summary>
        internal void Parse(string[] args)
        {
            var values = new Dictionary<CliSwitch, List<string>>();
            List<string> current = null;
            foreach (string arg in args)
            {
                CliSwitch cliSwitch = FindSwitch(arg);
                if (cliSwitch != null)
                {
                    if (!values.TryGetValue(cliSwitch, out current))
                    {
                        current = new List<string>();
                        values.Add(cliSwitch, current);
                    }
                }
                else if (current == null)
                {
                    throw new CliException((int)CliErrorCode.Unknown, string.Format("Unknown switch: {0}", arg));
                }
                else
                {
                    current.Add(arg);
                }
            }

            foreach (var pair in values)
            {
                pair.Key.Apply(pair.Value);
            }
        }

        private CliSwitch FindSwitch(string arg)
        {
            if (arg.Length < 2 || (arg[0] != '-' && arg[0] != '/'))
                return null;

            string name = arg.Substring(1);
            return m_categories.SelectMany(category => category.Switches).FirstOrDefault(item => item.HasName(name));
        }
    }
}
