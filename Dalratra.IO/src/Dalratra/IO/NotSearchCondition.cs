using System;
namespace Dalratra.IO
{
    /// <summary>
    /// Defines a search condition which contains inner search condition the inverse result of which is being returned.
    /// </summary>
    public class NotSearchCondition : SearchCondition
    {
        /// <summary>
        /// Set once in the constructor and never checked for null, so a null inner condition only
        /// fails later, when Matches or FileTypes is first used.
        /// </summary>
        private readonly SearchCondition condition;
        /// <summary>
        /// Initializes a new instance of <see cref="NotSearchCondition"/> class.
        /// </summary>
        /// <param name="condition">A <see cref="SearchCondition"/> object which this search condition contains.</param>
        public NotSearchCondition(SearchCondition condition)
            : base(SearchConditionFileTypes.Any)
        {
            this.condition = condition;
        }
        /// <summary>
        /// Determines whether a file meets the condition specified.
        /// </summary>
        /// <param name="file">File to match.</param>
        /// <returns><c>True</c> file matches the condition.</returns>
        public override bool Matches(IFileInfo file)
        {
            // Checked here even though the inner condition checks too, so the exception names this
            // method's argument before any delegation.
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            // Plain negation of the inner result: FileTypes is not applied here, so a file of a
            // type the inner condition ignores is still inverted.
            return !this.condition.Matches(file);
        }
        /// <summary>
        /// Gets a <see cref="SearchCondition"/> object this object contains.
        /// </summary>
        public SearchCondition Condition
        {
            get
            {
                return this.condition;
            }
        }
        /// <summary>
        /// Gets the file types this condition is applicable to.
        /// </summary>
        public override SearchConditionFileTypes FileTypes
        {
            get
            {
                // Passes straight through to the inner condition, so the Any value given to the
                // base constructor is never what this property reports.
                return this.condition.FileTypes;
            }
            set
            {
                this.condition.FileTypes = value;
            }
        }
    }
}
