using System;

namespace Dalratra.IO
{
    /// <summary>
    /// Contains event data for the confirm transfer event.
    /// </summary>
    [Serializable]
    public class TransferConfirmEventArgs : EventArgs
    {
        private TransferConfirmNextActions action;
        private readonly Exception exception;
        private readonly TransferConfirmReason reason;
        private readonly TransferConfirmNextActions availableActions;
        private string newName;

        private readonly string message;
        private readonly FileSystem sourceFileSystem;
        private readonly IFileInfo sourceFile;
        private readonly FileSystem destinationFileSystem;
        private readonly IFileInfo destinationFile;

        internal TransferConfirmEventArgs(string message, FileSystem sourceFileSystem, IFileInfo sourceFile, FileSystem destinationFileSystem, IFileInfo destinationFile, TransferConfirmNextActions defaultAction, TransferConfirmNextActions possibleActions, Exception exception, TransferConfirmReason reason)
        {
            this.message = message;
            this.exception = exception;
            // The default action is stored without the CanPerform check the NextAction setter
            // applies, so it may lie outside the possible actions.
            this.action = defaultAction;
            this.availableActions = possibleActions;
            this.sourceFileSystem = sourceFileSystem;
            this.sourceFile = sourceFile;
            this.destinationFileSystem = destinationFileSystem;
            this.destinationFile = destinationFile;
            this.reason = reason;
        }
        /// <summary>
        /// Determines whether the selected action can be performed.
        /// </summary>
        /// <param name="action">An action id to check.</param>
        /// <returns><c>True</c> if the action can be performed.</returns>
        public bool CanPerform(TransferConfirmNextActions action)
        {
            // Actions are flags: any shared bit counts, so a combined value passes if just one of
            // its flags is allowed.
            return ((action & this.availableActions) != 0);
        }
        /// <summary>
        /// Gets the exception that reason transfer is being stopped.
        /// </summary>
        /// <remarks>
        /// The exception itself can be rethrown with <c>throw;</c> in user event handler to be handled by FileSystem object.
        /// <note>
        /// Exception is raised if and only if the exception can handled by FileSystem automatically. Otherwise, the method throws associated exception.
        /// </note>
        /// </remarks>
        public Exception Exception
        {
            get
            {
                return this.exception;
            }
        }

        /// <summary>
        /// Gets or sets a new name for renaming if <see cref="NextAction"/> property equals to <see cref="TransferConfirmNextActions.Rename"/>.
        /// </summary>
        public string NewName
        {
            get
            {
                return this.newName;
            }
            set
            {
                // Null and empty are rejected before the file system lookups below, which would
                // otherwise run on a null value.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Path cannot be null.");
                }
                if (value.Length == 0)
                {
                    throw new ArgumentException("Path cannot be empty.", "value");
                }
                // Validation uses the destination file system's own character sets, since the new
                // name is created there; a null destination file system throws here.
                if (value.IndexOfAny(this.destinationFileSystem.InvalidPathChars) >= 0)
                {
                    throw new ArgumentException(string.Format("NewName '{0}' contains one or more invalid characters. File name cannot be change to the specified name.", value), "value");
                }
                // Only a bare name is accepted; the rename may not move the file into another
                // directory.
                if (value.IndexOfAny(this.destinationFileSystem.DirectorySeparators) >= 0)
                {
                    throw new ArgumentException(string.Format("NewName '{0}' contains one or more directory separators which are not allowed.", value), "value");
                }
                this.newName = value;
            }
        }
        /// <summary>
        /// Gets the possible options to use in the current state.
        /// </summary>
        public TransferConfirmNextActions PossibleNextActions
        {
            get
            {
                return availableActions;
            }
        }
        /// <summary>
        /// Gets or sets a next action.
        /// </summary>
        public TransferConfirmNextActions NextAction
        {
            get
            {
                return this.action;
            }
            set
            {
                // Every assigned action is checked against the possible actions, so a handler
                // cannot pick an action the current state does not offer.
                if (!CanPerform(value))
                {
                    throw new ArgumentException(string.Format("The specified action ({0}) cannot be selected in the current state. Use Actions property or CanPerform method to determine whether an action is possible.", value), "value");
                }
                this.action = value;
            }
        }
        /// <summary>
        /// Gets the message to be sent to user.
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }
        }
        /// <summary>
        /// Gets the reason the confirmation is raised.
        /// </summary>
        public TransferConfirmReason ConfirmReason
        {
            get
            {
                return this.reason;
            }
        }
        /// <summary>
        /// Gets the source file system.
        /// </summary>
        public FileSystem SourceFileSystem
        {
            get
            {
                return this.sourceFileSystem;
            }
        }
        /// <summary>
        /// Gets the source file,
        /// </summary>
        public IFileInfo SourceFileInfo
        {
            get
            {
                return this.sourceFile;
            }
        }
        /// <summary>
        /// Gets the destination file system.
        /// </summary>
        public FileSystem DestinationFileSystem
        {
            get
            {
                return this.destinationFileSystem;
            }
        }
        /// <summary>
        /// Gets the destination file.
        /// </summary>
        public IFileInfo DestinationFileInfo
        {
            get
            {
                return this.destinationFile;
            }
        }
    }
}
