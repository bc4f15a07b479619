/*
 * Describes one expected parameter: its name, whether it may be omitted, and its minimum and
 * maximum value counts.
 */
namespace homegrown.app
{
    public class AppParameterRule
    {
        public string Name { get; set; }
        public bool Optional { get; set; }
        public int MinimumArgumentCount { get; set; }
        public int MaximumArgumentCount { get; set; }

        public AppParameterRule(string name, bool optional, int minArgs, int maxArgs)
        {
            this.Name = name;
            this.Optional = optional;
            this.MinimumArgumentCount = minArgs;
            this.MaximumArgumentCount = maxArgs;
        }
    }
}
