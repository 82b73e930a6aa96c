using System;

namespace Dalratra.IO
{
    /// <summary>
    /// Defines file search condition by file size. Supports only a file type.
    /// </summary>
    public class SizeSearchCondition : SearchCondition
    {
        private readonly long maxSize;
        private readonly long minSize;
        /// <summary>
        /// Initializes a new instance of <see cref="SizeSearchCondition"/> class.
        /// </summary>
        /// <param name="minSize">A value specifying minimum file size in bytes.</param>
        /// <param name="maxSize">A value specifying maximum file size in bytes.</param>
        public SizeSearchCondition(long minSize, long maxSize)
            : base(SearchConditionFileTypes.File)
        {
            // The bounds are not checked against each other; if minSize exceeds maxSize no file
            // ever matches.
            this.minSize = minSize;
            this.maxSize = maxSize;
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
            // Both bounds are inclusive: with 10 and 20, files of 10 and 20 bytes match, 21 does
            // not.
            return ((file.Length >= MinSize) && (file.Length <= MaxSize));
        }
        /// <summary>
        /// Gets a maximum file size allowed.
        /// </summary>
        public long MaxSize
        {
            get
            {
                return this.maxSize;
            }
        }
        /// <summary>
        /// Gets a minimum file size allowed.
        /// </summary>
        public long MinSize
        {
            get
            {
                return this.minSize;
            }
        }
    }
}
