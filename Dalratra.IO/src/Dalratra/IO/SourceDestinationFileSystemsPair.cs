namespace Dalratra.IO
{
    /// <summary>
    /// Contains two file systems which are used in a transfer operation.
    /// </summary>
    public class SourceDestinationFileSystemsPair
    {
        /// <summary>
        /// Source file system.
        /// </summary>
        public IFileSystem Source;
        /// <summary>
        /// Destination file system.
        /// </summary>
        public IFileSystem Destination;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceDestinationFileSystemsPair"/> class.
        /// </summary>
        /// <param name="source">Source file system.</param>
        /// <param name="destination">Destination file system.</param>
        internal SourceDestinationFileSystemsPair(IFileSystem source, IFileSystem destination)
        {
            // Neither file system is checked for null; the constructor is internal, so callers
            // inside the assembly are responsible for passing valid instances.
            this.Source = source;
            this.Destination = destination;
        }
    }
}
