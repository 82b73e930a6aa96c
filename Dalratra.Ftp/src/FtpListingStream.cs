using System.Collections;
using System.IO;
using System.Text;

/// <summary>
/// A memory stream that splits the listing data written to it into lines and collects the accepted entries.
/// </summary>
internal class FtpListingStream : System.IO.MemoryStream
{
    internal readonly Dalratra.Net.FtpFileSystem fileSystem;

    private bool cancelled;

    private readonly System.Text.Encoding encoding;
    private readonly Dalratra.Net.FtpListingEventHandler listingHandler;
    private readonly System.Collections.ArrayList entries;
    protected readonly string basePath;
    private readonly Dalratra.Net.FtpListingCommand command;
    private readonly Dalratra.IO.SearchCondition condition;
    private readonly bool includeDirectories;

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    /// 
    /// <param name="fileSystem">The file system that runs the listing.</param>
    /// <param name="condition">The condition that entries must match, or null.</param>
    /// <param name="includeDirectories">Whether directories are kept when they do not match the condition.</param>
    /// <param name="basePath">The listed path.</param>
    /// <param name="handler">The handler raised for each entry.</param>
    /// <param name="command">The listing command.</param>
    /// <param name="entries">The list that receives the accepted entries.</param>
    public FtpListingStream(Dalratra.Net.FtpFileSystem fileSystem, Dalratra.IO.SearchCondition condition, bool includeDirectories, string basePath, Dalratra.Net.FtpListingEventHandler handler, Dalratra.Net.FtpListingCommand command, System.Collections.ArrayList entries)
    {
        this.fileSystem = fileSystem;
        this.condition = condition;
        this.includeDirectories = includeDirectories;
        this.basePath = basePath;

        if (this.fileSystem != null)
        {
            encoding = this.fileSystem.GetEncoding();
        }

        // The handler is stored as the only subscriber. A null handler leaves listingHandler null,
        // and then no events are raised.
        listingHandler += handler;
        this.command = command;
        this.entries = entries;
    }

    /// <summary>
    /// Processes the remaining buffered line and closes the stream.
    /// </summary>
    /// <remarks>
    /// Nothing is done once the listing has been cancelled.
    /// </remarks>
    public override void Close()
    {
        if (cancelled)
        {
            return;
        }

        // The buffer holds the last line when it was not ended by a line break. It may be empty.
        // An empty line adds no entry, but it ends the listing, so an entry a subclass still
        // holds is added too.
        ProcessLine(GetBuffer(), 0, (int)Length);
        AddEntry(string.Empty);

        base.Close();
    }

    private static int IndexOfNewLine(byte[] buffer, int offset, int count)
    {
        // Only LF marks the end of a line. A CR before it is stripped later by ProcessLine.
        for (int i = 0; i < count; i++)
        {
            int index = offset + i;

            if (buffer[index] == 10)
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Applies the search condition and raises the listing event for an entry.
    /// </summary>
    /// <returns><b>false</b> when the entry is rejected or the listing was cancelled.</returns>
    protected bool FilterEntry(ref string line, ref Dalratra.Net.FtpFileInfo info)
    {
        // A non-matching entry is rejected unless it is a directory and includeDirectories is set.
        if (info != null && condition != null && !info.Matches(condition))
        {
            if (!info.IsDirectory || !includeDirectories)
            {
                return false;
            }
        }

        if (cancelled)
        {
            return false;
        }

        if (listingHandler != null)
        {
            Dalratra.Net.FtpListingEventArgs args = new Dalratra.Net.FtpListingEventArgs(command, line, info);

            listingHandler.Invoke(fileSystem, args);

            // Once a handler sets Cancel, later writes, lines and Close are ignored.
            cancelled = args.Cancel;

            // Skip still returns true but clears line, so AddEntry stores nothing for that entry.
            if (args.Skip)
            {
                line = null;
                info = null;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds a listing line to the entries when it is not empty and is accepted.
    /// </summary>
    public virtual void AddEntry(string line)
    {
        if (line.Length == 0)
        {
            return;
        }

        Dalratra.Net.FtpFileInfo info = null;

        if (!FilterEntry(ref line, ref info))
        {
            return;
        }

        // A null line here means the handler asked to skip this entry.
        if (line == null)
        {
            return;
        }

        entries.Add(line);
    }

    /// <summary>
    /// Decodes a line without its trailing line breaks and adds it.
    /// </summary>
    private void ProcessLine(byte[] buffer, int offset, int count)
    {
        if (cancelled)
        {
            return;
        }

        bool done = false;

        // Trailing CR and LF bytes are trimmed in any order and number. For example, "a\r\n\r"
        // becomes "a".
        while (count > 0 && !done)
        {
            byte last = buffer[offset + count - 1];

            if (last == 10 || last == 13)
            {
                count--;
            }
            else
            {
                done = true;
            }
        }

        string @string = encoding.GetString(buffer, offset, count);

        AddEntry(@string);
    }

    /// <summary>
    /// Splits the supplied bytes into lines and keeps an incomplete last line buffered.
    /// </summary>
    /// 
    /// <param name="buffer">An array of bytes. This method copies <i>count</i> bytes from <i>buffer</i> to the current stream.</param>
    /// <param name="offset">The byte offset in buffer at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    public override void Write(byte[] buffer, int offset, int count)
    {
        if (cancelled)
        {
            return;
        }

        int index;

        // A non-empty buffer holds a partial line left over from an earlier write. The first LF in
        // the new data completes that line.
        if (Length > 0)
        {
            index = IndexOfNewLine(buffer, offset, count);

            if (index < 0)
            {
                base.Write(buffer, offset, count);

                return;
            }

            // For example, with "ab" buffered and a write of "c\nde", "c" is appended, "abc" is
            // processed, and then "de" remains to be scanned.
            int length = index - offset;

            base.Write(buffer, offset, length);

            count -= length + 1;
            offset = index + 1;

            ProcessLine(GetBuffer(), 0, (int)Length);

            // Clear the buffered line so that it is not processed a second time.
            SetLength(0);
        }

        while ((index = IndexOfNewLine(buffer, offset, count)) >= 0)
        {
            int length = index - offset;

            // Complete lines are decoded straight from the caller's array without being copied
            // into the stream.
            ProcessLine(buffer, offset, length);

            count -= length + 1;
            offset = index + 1;
        }

        // Any remainder without an LF is kept for the next write or for Close.
        base.Write(buffer, offset, count);
    }

    /// <summary>
    /// Gets a value indicating whether the listing was cancelled.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool IsCancelled()
    {
        return cancelled;
    }
}
