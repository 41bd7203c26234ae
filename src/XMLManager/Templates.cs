/*
 * Builds the classification rule tree: templates hold tags, and tags hold patterns. Each level
 * wraps its items in a list object, so nested collections start empty rather than null.
 */
using System.Collections.Generic;

namespace XMLManager
{
    public class Templates
    {
        public List<Template> TemplateList { get; set; } = new List<Template>();
    }

    public class Template
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Defaults to an empty Tags, so a template built without tags still has a list to add to.
        /// </summary>
        public Tags Tags { get; set; } = new Tags();
    }

    public class Tags
    {
        public List<Tag> TagList { get; set; } = new List<Tag>();
    }

    public class Tag
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public Patterns Patterns { get; set; } = new Patterns();
    }

    public class Patterns
    {
        public List<Pattern> PatternList { get; set; } = new List<Pattern>();
    }

    public class Pattern
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string SearchType { get; set; }

        public string SearchFor { get; set; }

        /// <summary>
        /// Kept as text, such as "3", not as a number.
        /// </summary>
        public string RiskLevel { get; set; }
    }
}
