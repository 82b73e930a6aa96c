using System.Collections.Generic;
namespace Dalratra.IO
{
    /// <summary>
    /// Represents a transfer operation options.
    /// </summary>
    public class TransferOptions
    {
        /// <summary>
        /// Represents a flag indicating whether to build directory tree before beginning transfer.
        /// </summary>
        public bool BuildDirectoryTreeBeforeTransfer;
        /// <summary>
        /// Represents a flag indicationg whether to process sub directories.
        /// </summary>
        public bool Recursive;
        /// <summary>
        /// Represents a flag indicating whether to create empty directories.
        /// </summary>
        public bool CreateEmptyDirectory;
        /// <summary>
        /// The action taken on a symbolic link when a transfer takes place.
        /// </summary>
        public SymlinksResolveAction SymlinksResolveAction;
        /// <summary>
        /// The action to take when a destination file already exists.
        /// </summary>
        public FileExistsResolveAction FileExistsResolveAction;
        /// <summary>
        /// A <see cref="SearchCondition"/> object which specifies the condition files should meet to be processed during a transfer.
        /// </summary>
        public SearchCondition SearchCondition;
        /// <summary>
        /// <see cref="IComparer{T}"/> comparer instance which can be used to take as a parameter in a sorting method.
        /// </summary>
        public IComparer<IFileInfo> Comparer;
        /// <summary>
        /// Represents a flag indicating whether to set modified date time of the destination file same as the source file.
        /// </summary>
        public bool SetFileDateTime;
        /// <summary>
        /// Source file system connection parameters.
        /// </summary>
        public object[] SrcConnectionParameters;
        /// <summary>
        /// Source file system authentication parameters.
        /// </summary>
        public object[] SrcAuthenticationParameters;
        /// <summary>
        /// Destination file system connection parameters.
        /// </summary>
        public object[] DestConnectionParameters;
        /// <summary>
        /// Destination file system authentication parameters.
        /// </summary>
        public object[] DestAuthenticationParameters;
        /// <summary>
        /// Move files instead of copying.
        /// </summary>
        public bool MoveFiles;
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        /// <param name="buildTree">A value indicating whether to build directory tree before beginning transfer.</param>
        /// <param name="recursive">A value indicating whether to process sub directories.</param>
        /// <param name="createEmptyDirectory">A value indicating whether to create empty directories.</param>
        /// <param name="searchCondition">A <see cref="SearchCondition"/> object which specifies the condition files should meet to be processed during a transfer.</param>
        /// <param name="fileExistsResolveAction">The action to take when a destination file already exists.</param>
        /// <param name="symlinksResolveAction">The action taken on a symbolic link when a transfer takes place.</param>
        /// <param name="comparer">A comparer to sort files before transfer may take place.</param>
        /// <param name="setFileDateTime">A value indicating whether to set destination files modify date same as source file.</param>
        public TransferOptions(bool buildTree, bool recursive, bool createEmptyDirectory, SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, IComparer<IFileInfo> comparer, bool setFileDateTime)
        {
            // All other constructors funnel through this one, so this is the only place fields are
            // assigned at construction. SrcConnectionParameters, SrcAuthenticationParameters,
            // DestConnectionParameters, DestAuthenticationParameters and MoveFiles are never set
            // here and stay null or false until assigned directly.
            BuildDirectoryTreeBeforeTransfer = buildTree;
            Recursive = recursive;
            CreateEmptyDirectory = createEmptyDirectory;
            // Stored as given with no null check; the parameterless constructor passes null here,
            // so a null SearchCondition must be tolerated wherever these options are read.
            SearchCondition = searchCondition;
            FileExistsResolveAction = fileExistsResolveAction;
            SymlinksResolveAction = symlinksResolveAction;
            // May be null: every overload without a comparer parameter passes null.
            Comparer = comparer;
            SetFileDateTime = setFileDateTime;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        /// <param name="buildTree">A value indicating whether to build directory tree before beginning transfer.</param>
        /// <param name="recursive">A value indicating whether to process sub directories.</param>
        /// <param name="createEmptyDirectory">A value indicating whether to create empty directories.</param>
        /// <param name="searchCondition">A <see cref="SearchCondition"/> object which specifies the condition files should meet to be processed during a transfer.</param>
        /// <param name="fileExistsResolveAction">The action to take when a destination file already exists.</param>
        /// <param name="symlinksResolveAction">The action taken on a symbolic link when a transfer takes place.</param>
        /// <param name="setFileDateTime">A value indicating whether to set destination files modify date same as source file.</param>
        public TransferOptions(bool buildTree, bool recursive, bool createEmptyDirectory, SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, bool setFileDateTime)
            : this(buildTree, recursive, createEmptyDirectory, searchCondition, fileExistsResolveAction, symlinksResolveAction, null, setFileDateTime)
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        /// <param name="buildTree">A value indicating whether to build directory tree before beginning transfer.</param>
        /// <param name="recursive">A value indicating whether to process sub directories.</param>
        /// <param name="createEmptyDirectory">A value indicating whether to create empty directories.</param>
        /// <param name="searchPattern">File search pattern.</param>
        /// <param name="fileExistsResolveAction">The action to take when a destination file already exists.</param>
        /// <param name="symlinksResolveAction">The action taken on a symbolic link when a transfer takes place.</param>
        /// <param name="comparer">A comparer to sort files before transfer may take place.</param>
        /// <param name="setFileDateTime">A value indicating whether to set destination files modify date same as source file.</param>
        public TransferOptions(bool buildTree, bool recursive, bool createEmptyDirectory, string searchPattern, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, IComparer<IFileInfo> comparer, bool setFileDateTime)
            : this(buildTree, recursive, createEmptyDirectory, new NameSearchCondition(searchPattern), fileExistsResolveAction, symlinksResolveAction, comparer, setFileDateTime)
        { /* EMPTY */ }
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        /// <param name="buildTree">A value indicating whether to build directory tree before beginning transfer.</param>
        /// <param name="recursive">A value indicating whether to process sub directories.</param>
        /// <param name="createEmptyDirectory">A value indicating whether to create empty directories.</param>
        /// <param name="searchPattern">File search pattern.</param>
        /// <param name="fileExistsResolveAction">The action to take when a destination file already exists.</param>
        /// <param name="symlinksResolveAction">The action taken on a symbolic link when a transfer takes place.</param>
        /// <param name="setFileDateTime">A value indicating whether to set destination files modify date same as source file.</param>
        public TransferOptions(bool buildTree, bool recursive, bool createEmptyDirectory, string searchPattern, FileExistsResolveAction fileExistsResolveAction, SymlinksResolveAction symlinksResolveAction, bool setFileDateTime)
            : this(buildTree, recursive, createEmptyDirectory, new NameSearchCondition(searchPattern), fileExistsResolveAction, symlinksResolveAction, null, setFileDateTime)
        { /* EMPTY */ }
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        /// <param name="searchCondition">A <see cref="SearchCondition"/> object which specifies the condition files should meet to be processed during a transfer.</param>
        /// <param name="fileExistsResolveAction">The action to take when a destination file already exists.</param>
        /// <param name="setFileDateTime">A value indicating whether to set destination files modify date same as source file.</param>
        public TransferOptions(SearchCondition searchCondition, FileExistsResolveAction fileExistsResolveAction, bool setFileDateTime)
            : this(true, true, true, searchCondition, fileExistsResolveAction, SymlinksResolveAction.Skip, null, setFileDateTime)
        { /* EMPTY */ }
        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        /// <param name="searchPattern">File search pattern.</param>
        /// <param name="fileExistsResolveAction">The action to take when a destination file already exists.</param>
        /// <param name="setFileDateTime">A value indicating whether to set destination files modify date same as source file.</param>
        public TransferOptions(string searchPattern, FileExistsResolveAction fileExistsResolveAction, bool setFileDateTime)
            : this(true, true, true, new NameSearchCondition(searchPattern), fileExistsResolveAction, SymlinksResolveAction.Skip, null, setFileDateTime)
        { /* EMPTY */ }

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferOptions"/> class.
        /// </summary>
        public TransferOptions()
            : this(true, true, true, (SearchCondition)null, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, null, false)
        { /* EMPTY */ }
    }
}
