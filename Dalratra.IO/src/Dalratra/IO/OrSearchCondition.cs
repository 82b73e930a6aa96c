using System;
using System.Collections;
namespace Dalratra.IO
{
    /// <summary>
    /// Defines a search condition in which at least one of the inner conditions must be met in order to a file pass this search condition.
    /// </summary>
    public class OrSearchCondition : SearchCondition
    {
        private readonly SearchCondition[] conditions;

        /// <summary>
        /// Initializes a new instance of <see cref="OrSearchCondition"/> class.
        /// </summary>
        /// <param name="conditions">A collection of <see cref="SearchCondition"/> instances, or <see cref="string"/> instances to be parsed.</param>
        public OrSearchCondition(params object[] conditions)
            : base(SearchConditionFileTypes.Any)
        {
            // Strings are turned into conditions before the count check, so the minimum of two is
            // counted after conversion, not on the raw arguments.
            this.conditions = _CreateSearchConditionsFromParameters(conditions);
            if (this.conditions.Length < 2)
            {
                // A single condition would make Or pointless, and zero would match nothing useful,
                // so fewer than two is rejected outright.
                throw new ArgumentOutOfRangeException("conditions", this.conditions.Length, "An OrSearchCondition requires at least two conditions.");
            }
        }

        /// <summary>
        /// Determines whether a file meets the condition specified.
        /// </summary>
        /// <param name="file">File to match.</param>
        /// <returns><c>True</c> file matches the condition.</returns>
        public override bool Matches(IFileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            // Anything but an explicit No counts as a match, so a result that is neither Yes nor
            // No lets the file through.
            return MatchesOneCondition(file, this.conditions, FileTypes) != SearchConditionResult.No;
        }
        /// <summary>
        /// Gets a collection of search conditions to match.
        /// </summary>
        public IEnumerable Conditions
        {
            get
            {
                return this.conditions;
            }
        }
        /// <summary>
        /// Gets or sets the file types this condition is applicable to.
        /// </summary>
        public override SearchConditionFileTypes FileTypes
        {
            get
            {
                // The union of the inner types: with one condition for File and one for Directory
                // the result carries both flags.
                SearchConditionFileTypes types = SearchConditionFileTypes.None;
                foreach (SearchCondition condition in this.conditions)
                {
                    types |= condition.FileTypes;
                }
                return types;
            }
            set
            {
                // Setting broadcasts the same value to every inner condition, so after a set the
                // getter returns exactly that value again.
                foreach (SearchCondition condition in this.conditions)
                {
                    condition.FileTypes = value;
                }
            }
        }
    }
}
