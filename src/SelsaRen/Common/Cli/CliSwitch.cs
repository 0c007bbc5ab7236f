using System;
using System.Collections.Generic;

namespace SelsaRen.Common.Cli
{
    /// <summary>
    /// A command line switch: "-short" or "/long", followed by its values.
    /// </summary>
    public abstract class CliSwitch
    {
        protected CliSwitch(string shortName, string longName, string helpText)
        {
            ShortName = shortName;
            LongName = longName;
            HelpText = helpText;
        }

        public string ShortName { get; private set; }

        public string LongName { get; private set; }

        public string HelpText { get; private set; }

        /// <summary>
        /// True when the switch was given on the command line.
        /// </summary>
        public bool IsApplied { get; private set; }

        internal bool HasName(string name)
        {
            return string.Equals(name, ShortName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(name, LongName, StringComparison.OrdinalIgnoreCase);
        }

        internal void Apply(List<string> values)
        {
            SetValues(values);
            IsApplied = true;
        }

        /// <summary>
        /// Parses the values that followed the switch; throws a <see cref="CliException"/> for a
        /// bad value.
        /// </summary>
        protected abstract void SetValues(List<string> values);

        /// <summary>
        /// Returns the only value of a single value switch.
        /// </summary>
        protected string SingleValue(List<string> values)
        {
            if (values.Count != 1)
                throw Error("takes one value");

            return values[0];
        }

        protected CliException Error(string problem)
        {
            return new CliException((int)CliErrorCode.Unknown, string.Format("Switch -{0}: {1}", ShortName, problem));
        }
    }

    /// <summary>
    /// A switch with one text value.
    /// </summary>
    public class CliStringSwitch : CliSwitch
    {
        public CliStringSwitch(string shortName, string longName, string helpText, string defaultValue = "")
            : base(shortName, longName, helpText)
        {
            StringValue = defaultValue;
        }

        public string StringValue { get; private set; }

        protected override void SetValues(List<string> values)
        {
            StringValue = SingleValue(values);
        }
    }

    /// <summary>
    /// A switch that takes every value up to the next switch.
    /// </summary>
    public class CliMultiStringSwitch : CliSwitch
    {
        public CliMultiStringSwitch(string shortName, string longName, string helpText)
            : base(shortName, longName, helpText)
        {
        }

        /// <summary>
        /// The values, or null when the switch was not given.
        /// </summary>
        public string[] StringArray { get; private set; }

        /// <summary>
        /// The values joined with a space.
        /// </summary>
        public object Value
        {
            get { return StringArray == null ? null : string.Join(" ", StringArray); }
        }

        protected override void SetValues(List<string> values)
        {
            StringArray = values.ToArray();
        }
    }

    /// <summary>
    /// A switch that is true when given alone, or takes "true" or "false".
    /// </summary>
    public class CliBooleanSwitch : CliSwitch
    {
        public CliBooleanSwitch(string shortName, string longName, string helpText, bool defaultValue)
            : base(shortName, longName, helpText)
        {
            BooleanValue = defaultValue;
        }

        public bool BooleanValue { get; private set; }

        protected override void SetValues(List<string> values)
        {
            bool value = true;
            if (values.Count > 0 && !bool.TryParse(SingleValue(values), out value))
                throw Error("takes true or false");

            BooleanValue = value;
        }
    }

    /// <summary>
    /// A switch with one whole number.
    /// </summary>
    public class CliIntegerSwitch : CliSwitch
    {
        public CliIntegerSwitch(string shortName, string longName, string helpText, int defaultValue)
            : base(shortName, longName, helpText)
        {
            IntegerValue = defaultValue;
        }

        public int IntegerValue { get; private set; }

        protected override void SetValues(List<string> values)
        {
            int value;
            if (!int.TryParse(SingleValue(values), out value))
                throw Error("takes a whole number");

            IntegerValue = value;
        }
    }
}
